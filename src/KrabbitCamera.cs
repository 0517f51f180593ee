/*
 * Holds the transform the camera follows, set through setTarget.
 */
using UnityEngine;

public class KrabbitCamera : MonoBehaviour {
	public Transform target;

	public void setTarget(Transform inTarget) { target = inTarget; }
}
