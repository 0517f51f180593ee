/*
 * Holds only a target transform, set through setTarget.
 */
using UnityEngine;

public class FadeoutLineOfSight : MonoBehaviour {
	public Transform target;

	public void setTarget(Transform inTarget) { target = inTarget; }
}
