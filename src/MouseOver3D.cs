/*
 * A behaviour with no members, added to the camera rig by Scenes.
 */
using UnityEngine;

public class MouseOver3D : MonoBehaviour {
}
