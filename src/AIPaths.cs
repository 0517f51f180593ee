/*
 * A behaviour with no fields or methods, so only its presence counts.
 */
using UnityEngine;

public class AIPaths : MonoBehaviour {
}
