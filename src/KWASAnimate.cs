/*
 * Names a krabbit's model and clip folder and, when asked, loads both through the engine on
 * "_KWAS_GameObj" and starts the root clip. The mesh type, mesh and clip indices the engine
 * returns are kept, and stay -1 until then.
 */
using UnityEngine;

public class KWASAnimate : MonoBehaviour {
	public string kmfName = "";
	public string kafPath = "";	// ends with its separator
	public bool shieldFX = false;
	public int meshType = -1;
	public int meshIndex = -1;
	public int kafIndex = -1;

	public void magicShieldFX(bool show) { shieldFX = show; }

	// Plays the root clip on this krabbit's mesh
	public void setUpSelectRootAni() {
		KWASEngine ke = (KWASEngine)GameObject.Find("_KWAS_GameObj").GetComponent(typeof(KWASEngine));
		meshType = ke.loadKMF(kmfName);
		meshIndex = ke.getMeshIndex(meshType);
		kafIndex = ke.LoadAnimation(meshType, kafPath, "root");
		ke.setAnimation(meshIndex, kafIndex, KWASEngine.KE_ANIMATIONINDEX.KE_root, 0, false, 0);
	}
}
