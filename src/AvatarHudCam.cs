/*
 * A behaviour with no members; setTempSpawn looks it up on a krabbit.
 */
using UnityEngine;

public class AvatarHudCam : MonoBehaviour {
}
