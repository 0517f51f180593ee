/*
 * Holds one team flag; without one its position reads zero and destroying does nothing.
 */
using UnityEngine;

public class slots : MonoBehaviour {
	public GameObject flag;

	public Vector3 getFlagPos() {
		if (flag) { return flag.transform.position; }
		return Vector3.zero;
	}

	public void destroyFlag() {
		if (flag) { Destroy(flag); }
		flag = null;
	}
}
