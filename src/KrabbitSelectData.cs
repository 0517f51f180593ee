/*
 * Holds the select object's inspector values, its private state for the companion, registration
 * and player slots, and the calls into the native UnityKWAS library that keeps the save store, the
 * serial and the XP values. Start runs init and then reads the info for slot ID. A krabbit that
 * registers through setTempSpawn also runs init first, so the slots exist whichever Start comes
 * first. setTempSpawn fills the mainPlayer slots and getCurrentKrabbit reads them back; the head
 * camera made by spawnHeadCam is kept for getHenchmanCam.
 */
using UnityEngine;
using System;
using System.Runtime.InteropServices;
using System.Text;

// KrabbitSelect: inspector values, state, player slots and the native save store
public partial class KrabbitSelect : MonoBehaviour {

	public bool isDemoMode = false;
	public bool isIntro = false;
	public bool isTutorial = false;
	public bool inBattleZone = false;
	public bool inBattleGrounds = false;
	public bool subMenuNewKrabbit = false;
	public bool newKrabbit = false;
	public GameObject henchMan;		// the companion prefab
	public GameObject demoKrabbit;	// its name is a model type
	public Font numberFont;
	public Texture2D healthBar;
	public Texture2D healthBarBG;
	public float demoStoryModeTimer = 0;	// a demo level sets when it ends
	public GameObject spawnerInTheatre;
	public httpMulti httpM;
	public string globalLevelToLoad = "";
	public string globalSpawnPoint = "";
	public float saveGameTimer = 0;
	public bool webQuestIsDemoStoryMode = false;

	/// <summary>
	/// One player slot: the krabbit and the components setTempSpawn caches from it, its name, and
	/// currentHealth, currentStam and currentMana.
	/// </summary>
	public struct player_s {
		public int ID;
		public int idx;
		public GameObject krabbit;
		public KWASAnimate kwas;
		public KrabbitAttack ka;
		public KrabbitControls kc;
		public Camera avatarCam;
		public AvatarHudCam ahc;
		public string name;
		public float currentHealth;
		public float currentStam;
		public float currentMana;
	}

	/// <summary>
	/// Members take 0 to 7 in order, KRIA 0 through KREI 7, so reordering changes every later
	/// value.
	/// </summary>
	public enum MeshType { KRIA, TEELLA, KRIAKID, TEELLAKID, TEELLALIVE, CLERIA, OGRE, KREI }

	private int ID = 0;
	private float lastHenchCommand = 0;
	private bool henchieIsControlled = false;
	private bool lastHenchieControlled = false;
	private GameObject henchManClone;
	private KrabbitAttack henchmanKA;
	private KrabbitControls henchmanKC;
	private PlayerTracker pt;
	private slots Slots;
	private float outOfRangeTimer = 0;
	private float changeTargetsTimer = 0;
	private bool henchieAttack = false;
	private float lastCheck = 0;
	private bool registerSent = false;
	private bool keyRequestSent = false;
	private bool registerKrabbit = true;	// not registered
	private bool connected = false;
	private string reg_serial = "";
	private string reg_error = "";
	private bool hasUID = false;
	private bool kmfFirstTime = true;
	private int lastID = -1;
	private bool Inited = false;
	private _aInit AInit;
	private GameObject _httpObject;
	private httpQuest httpQ;
	private Color alight;
	private bool getPlayersName = true;
	private int maxID = 0;
	private int tutorialID = 0;
	private MouseOver3D mo;
	private Inventory inv;
	private TextureTracker tt;
	private int[] InventoryAVID;
	private string modelType = "";
	private float yRot = 0;
	private bool loadTheLevel = false;
	private Camera henchmanCam;
	/// <summary>
	/// Indexed by the KrabbitSelect_ID a krabbit carries; an ID past its end throws in
	/// setTempSpawn.
	/// </summary>
	private player_s[] mainPlayer;

	/// <summary>
	/// Calls into the native UnityKWAS library: each string goes out as a C string, and each
	/// StringBuilder is a buffer the library writes into, so it needs room for the reply, like the
	/// 1024 given in sendKeyRequest.
	/// </summary>
	[DllImport ("UnityKWAS")] private static extern void openSaveDB(string name);
	[DllImport ("UnityKWAS")] private static extern void openCacheDB(string name);
	[DllImport ("UnityKWAS")] private static extern int getMaxID();
	[DllImport ("UnityKWAS")] private static extern void deleteKrabbit(int id);
	[DllImport ("UnityKWAS")] private static extern void saveKrabbit(int id, string modelType);
	[DllImport ("UnityKWAS")] private static extern void saveCurrentID(int id);
	[DllImport ("UnityKWAS")] private static extern int getCurrentID();
	[DllImport ("UnityKWAS")] private static extern void getMType(int id, StringBuilder outStr);
	[DllImport ("UnityKWAS")] private static extern bool getKrabbitName(int id, StringBuilder outStr);
	[DllImport ("UnityKWAS")] private static extern int getMaxSurfaces(int id);
	/// <summary>
	/// IntPtr arguments are raw unmanaged pointers, so the caller owns and sizes those buffers.
	/// </summary>
	[DllImport ("UnityKWAS")] private static extern void getSurfaces(int id, IntPtr surfaces, IntPtr colours);
	[DllImport ("UnityKWAS")] private static extern int getMaxSizes(int id);
	[DllImport ("UnityKWAS")] private static extern void getSizes(int id, IntPtr surfaces, IntPtr sizes);
	[DllImport ("UnityKWAS")] private static extern void saveCurrentGame(string spawn, string level);
	[DllImport ("UnityKWAS")] private static extern bool getSerial(StringBuilder outStr);
	[DllImport ("UnityKWAS")] private static extern void saveSerial(string serial);
	[DllImport ("UnityKWAS")] private static extern bool hasKMFKey();
	[DllImport ("UnityKWAS")] private static extern bool khttpHasRecievedKMFKey();
	[DllImport ("UnityKWAS")] private static extern void RemoveLockedKrabbit(string modelType);
	[DllImport ("UnityKWAS")] private static extern void closeXP();
	[DllImport ("UnityKWAS")] private static extern int initXP(int id, int meshType);
	[DllImport ("UnityKWAS")] private static extern float getFullHeal(int idx);
	[DllImport ("UnityKWAS")] private static extern float getFullStam(int idx);
	[DllImport ("UnityKWAS")] private static extern float getFullMana(int idx);
	[DllImport ("UnityKWAS")] private static extern void setXP(int idx);

	void Start() {
		init();
		getKrabbitInfo(ID);
	}

	/// <summary>
	/// init must have run so mainPlayer exists, and id must lie inside it.
	/// </summary>
	GameObject getCurrentKrabbit(int id) { return mainPlayer[id].krabbit; }

	// The counterpart of clearTempSpawn: a krabbit takes the player slot
	public void setTempSpawn(int id, GameObject krabbit) {
		// the slots are made in init
		init();
		mainPlayer[id].krabbit = krabbit;
		mainPlayer[id].kwas = (KWASAnimate)krabbit.GetComponent(typeof(KWASAnimate));
		mainPlayer[id].ka = (KrabbitAttack)krabbit.GetComponent(typeof(KrabbitAttack));
		mainPlayer[id].kc = (KrabbitControls)krabbit.GetComponent(typeof(KrabbitControls));
		// A missing component leaves null: a krabbit from Scenes has no Camera or AvatarHudCam, so
		// avatarCam and ahc stay null for it.
		mainPlayer[id].avatarCam = (Camera)krabbit.GetComponent(typeof(Camera));
		mainPlayer[id].ahc = (AvatarHudCam)krabbit.GetComponent(typeof(AvatarHudCam));
		mainPlayer[id].name = krabbit.name;
	}

	Camera getHenchmanCam() { return henchmanCam; }

	void spawnHeadCam(Transform head) {
		GameObject go = new GameObject("HenchmanCam");
		go.transform.parent = head;
		go.transform.position = head.position;
		henchmanCam = (Camera)go.AddComponent(typeof(Camera));
		// only layer 15, the companion's, drawn over the main view
		henchmanCam.cullingMask = 32768;
		// Depth clears only the depth buffer, so this camera draws over the main view instead of
		// wiping it.
		henchmanCam.clearFlags = CameraClearFlags.Depth;
	}

	public void setHenchieAttack(bool inBool) { henchieAttack = inBool; }

	// The team flag rides two units above the krabbit
	void mountFlags(GameObject krabbit) {
		GameObject flag = new GameObject("flag");
		flag.transform.parent = krabbit.transform;
		flag.transform.position = krabbit.transform.position + (Vector3.up * 2);
	}

	// A UID first, then the KMF key for the stored serial
	void sendKeyRequest() {
		if (!hasUID) {
			GameSpy.net.send("getUID|");
		} else {
			StringBuilder inSerial = new StringBuilder(1024);
			getSerial(inSerial);
			GameSpy.net.send("getKMFKey|" + inSerial.ToString());
		}
		// Both flags are set on either branch, so they record that a request went out, not that a
		// UID or key came back.
		keyRequestSent = true;
		connected = true;
	}

	/// <summary>
	/// Turns a registration error code into text: "1" and "2" have their own messages, any other
	/// code such as "7" gives "Registration failed (7).", and null throws at Equals.
	/// </summary>
	string getTxtRegError(string code) {
		if (code.Equals("1")) { return "This serial is not valid."; }
		if (code.Equals("2")) { return "This serial is already registered."; }
		return "Registration failed (" + code + ").";
	}
}
