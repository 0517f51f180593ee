/*
 * Its Enabled field is separate from the behaviour's own enabled switch.
 */
using UnityEngine;

public class loadingScreen : MonoBehaviour {
	public bool Enabled = false;
	public GameObject HTTPPlayObj;
}
