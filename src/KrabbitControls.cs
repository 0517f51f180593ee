/*
 * Control flags read by others; controllable and blockKey also have setters.
 */
using UnityEngine;

public class KrabbitControls : MonoBehaviour {
	public bool monsterMount = false;
	public bool controllable = true;
	public bool blockKey = false;

	public void setControllable(bool inBool) { controllable = inBool; }
	public void setBlockKey(bool inBool) { blockKey = inBool; }
}
