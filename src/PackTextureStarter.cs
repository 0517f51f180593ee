/*
 * A behaviour with no fields or methods.
 */
using UnityEngine;

public class PackTextureStarter : MonoBehaviour {
}
