/*
 * Builds every scene the same way: a blank Kria prefab, a select object, the animation engine with
 * its player tracker, a camera rig, an inventory and a loading screen, and only "battleZone" adds
 * fighters. The scene name sets up the select object: a name ending in "_demo" turns on demo mode,
 * "intro" the intro, and "forest_demo" gets a demo timer three seconds past the current time.
 */
using UnityEngine;

// The scene builder: each scene's objects as the editor placed them, with their inspector values
public class Scenes {

	public static void build(string name) {
		// blank placeholder model of the select screen
		EngineLoop.prefab("_selectKrabbit/Kria", "Kria");

		GameObject go = new GameObject("_PlayerSelect");
		KrabbitSelect ks = (KrabbitSelect)go.AddComponent(typeof(KrabbitSelect));
		go.AddComponent(typeof(TextureTracker));
		ks.isDemoMode = (name.EndsWith("_demo"));
		ks.isIntro = (name.Equals("intro"));
		if (name.Equals("forest_demo")) { ks.demoStoryModeTimer = Time.time + 3; }

		go = new GameObject("_KWAS_GameObj");
		go.AddComponent(typeof(KWASEngine));
		go.AddComponent(typeof(PlayerTracker));

		go = new GameObject("Player_Camera");
		go.AddComponent(typeof(Camera));
		go.AddComponent(typeof(KrabbitCamera));
		go.AddComponent(typeof(FadeoutLineOfSight));
		go.AddComponent(typeof(MouseOver3D));
		go.AddComponent(typeof(slots));

		new GameObject("InventoryCam").AddComponent(typeof(Inventory));
		new GameObject("_stuff").AddComponent(typeof(loadingScreen));

		if (name.Equals("battleZone")) { battleZone(ks); }
	}

	// The player's krabbit facing +x, an enemy of another team 10 units ahead, and the companion prefab
	static void battleZone(KrabbitSelect ks) {
		ks.inBattleZone = true;
		ks.henchMan = krabbit(EngineLoop.prefab("_henchMan/Kria", "Kria"), 0);
		ks.henchMan.AddComponent(typeof(AudioListener));
		((KrabbitAttack)ks.henchMan.GetComponent(typeof(KrabbitAttack))).isRangeFighter = true;

		GameObject player = krabbit(new GameObject("Player"), 0);
		player.AddComponent(typeof(AudioListener));
		// This quaternion is a 90 degree turn about y: it maps forward (0, 0, 1) to (1, 0, 0), so
		// the player faces the enemy at (10, 0, 0).
		player.transform.rotation = new Quaternion(0, 0.7071068f, 0, 0.7071068f);
		((KrabbitAttack)player.GetComponent(typeof(KrabbitAttack))).KrabbitSelect_ID = 0;

		GameObject enemy = krabbit(new GameObject("Enemy"), 1);
		enemy.transform.position = new Vector3(10, 0, 0);
	}

	/// <summary>
	/// Gives an object the fight, control and animation parts each krabbit here needs, on the given
	/// team, with the kria model and clip folder.
	/// </summary>
	static GameObject krabbit(GameObject go, int teamID) {
		KrabbitAttack ka = (KrabbitAttack)go.AddComponent(typeof(KrabbitAttack));
		ka.teamID = teamID;
		go.AddComponent(typeof(KrabbitControls));
		KWASAnimate kwas = (KWASAnimate)go.AddComponent(typeof(KWASAnimate));
		kwas.kmfName = "chars/kria/kria.kmf";
		kwas.kafPath = "chars/kria/";
		return go;
	}
}
