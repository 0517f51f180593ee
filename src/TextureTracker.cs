/*
 * Destroys the main textures of a krabbit's ColourEngine materials, leaving the materials; a
 * krabbit without the engine or materials is untouched.
 */
using UnityEngine;

public class TextureTracker : MonoBehaviour {
	// Destroys the textures of that krabbit's materials
	public void removeTexture(GameObject krabbit, bool inBool) {
		ColourEngine ce = (ColourEngine)krabbit.GetComponent(typeof(ColourEngine));
		if ((!ce) || (ce.materials == null)) { return; }
		foreach (Material m in ce.materials) {
			if (m.mainTexture) { Destroy(m.mainTexture); }
		}
	}
}
