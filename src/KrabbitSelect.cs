/*
 * Manages the player's character session: it opens the save and cache databases and picks the
 * current character ID on first use, then shows the chosen model with its stored colours and
 * sizes. On each physics step it also runs a companion character. The companion is spawned behind
 * the player and can take over control, the camera and the audio listener. Otherwise it follows,
 * attacks or teleports. While a registration or key request is outstanding, each physics step also
 * polls the network for replies, and Update lets the intro scene be skipped. init must run before
 * any model is loaded, and LoadResource guarantees this.
 */
using UnityEngine;
using System;
using System.Runtime.InteropServices;
using System.Text;

//KrabbitSelect v50

public partial class KrabbitSelect : MonoBehaviour {

	/// <summary>
	/// Called from FixedUpdate each physics step. It first settles who is in control, then either
	/// spawns the companion or steers it.
	/// </summary>
	void DealWithHenchman() {

		// Throttles the work to once per 0.4 s. For example, a pass at Time.time 10.0 blocks every
		// call until 10.4.
		if (lastHenchCommand > Time.time) { return; }
		lastHenchCommand = Time.time + 0.4f;
		if (isDemoMode) { henchieIsControlled = false; }
		
		//check of the henchieis dead
		if ((henchManClone) && (henchieIsControlled) && (henchmanKA.IsDead())) {
			// A dead companion that is being driven hands control back to the player.
			henchieIsControlled = false;
		} else if ((inBattleGrounds || inBattleZone) && (mainPlayer[0].ka.IsDead()) && (!henchieIsControlled) && (henchManClone) && (!henchmanKA.IsDead())) {
			// In battle areas, control passes to a living companion automatically once the main
			// player is dead.
			henchieIsControlled = true;
		}
		
		
		// lastHenchieControlled holds the state applied on the last pass, so the switch code runs
		// only on a change and not on every tick.
		if ((henchManClone) && (henchieIsControlled) && (!lastHenchieControlled)) {
			henchmanKC.setControllable(true);
			
			KrabbitControls playerkc = (KrabbitControls)getCurrentKrabbit(0).GetComponent(typeof(KrabbitControls));
			playerkc.setControllable(false);
			
			KrabbitCamera playerCam = (KrabbitCamera)GameObject.Find("Player_Camera").GetComponent(typeof(KrabbitCamera));
			// The camera and the line-of-sight fade both follow the companion while it is driven.
			playerCam.setTarget(henchManClone.transform);
			FadeoutLineOfSight fol = (FadeoutLineOfSight)playerCam.gameObject.GetComponent(typeof(FadeoutLineOfSight));
			fol.setTarget(henchManClone.transform);
			
			lastHenchieControlled = true;
			
			AIKrabbitShade sk = (AIKrabbitShade)henchManClone.GetComponent(typeof(AIKrabbitShade));
			// The companion's AI is switched off so it does not steer against player input.
			sk.enabled = false;
			
			henchmanKA.setIsControlledHenchie(true);
		
			//find the original player's nuall tech component and enabke it
			KWASAnimate kwas = (KWASAnimate)getCurrentKrabbit(0).GetComponent(typeof(KWASAnimate));
			// The player's own body shows the shield effect and is ignored by the tracker until
			// control returns.
			kwas.magicShieldFX(true);
			
			pt.setActorIgnore(getCurrentKrabbit(0), true);
			
			//fix the audio
			AudioListener al = (AudioListener)getCurrentKrabbit(0).GetComponent(typeof(AudioListener));
			// Only one listener stays active: the player's is disabled and a fresh one is added to
			// the companion.
			al.enabled = false;
			al = (AudioListener)henchManClone.AddComponent(typeof(AudioListener));
			al.enabled = true;
			
		} else if ((henchManClone) && (!henchieIsControlled) && (lastHenchieControlled)) {
			// Mirrors the takeover branch above, restoring input, camera, AI, effect and tracker
			// state to the player.
			henchmanKC.setControllable(false);
			
			KrabbitControls playerkc = (KrabbitControls)getCurrentKrabbit(0).GetComponent(typeof(KrabbitControls));
			playerkc.setControllable(true);
			
			KrabbitCamera playerCam = (KrabbitCamera)GameObject.Find("Player_Camera").GetComponent(typeof(KrabbitCamera));
			playerCam.setTarget(getCurrentKrabbit(0).transform);
			FadeoutLineOfSight fol = (FadeoutLineOfSight)playerCam.gameObject.GetComponent(typeof(FadeoutLineOfSight));
			fol.setTarget(getCurrentKrabbit(0).transform);
			
			lastHenchieControlled = false;
			
			AIKrabbitShade sk = (AIKrabbitShade)henchManClone.GetComponent(typeof(AIKrabbitShade));
			sk.enabled = true;
			henchmanKA.setIsControlledHenchie(false);
			
			//find the original player's nuall tech component and disable it
			KWASAnimate kwas = (KWASAnimate)getCurrentKrabbit(0).GetComponent(typeof(KWASAnimate));
			kwas.magicShieldFX(false);
			
			pt.setActorIgnore(getCurrentKrabbit(0), false);
			
			henchmanKC.setBlockKey(false);
			
			//fix the audio
			AudioListener al = (AudioListener)getCurrentKrabbit(0).GetComponent(typeof(AudioListener));
			al.enabled = true;
			AudioListener al2 = (AudioListener)henchManClone.GetComponent(typeof(AudioListener));
			al2.enabled = false;
			// The added listener is destroyed so the next takeover can add one without stacking
			// duplicates.
			Destroy(al2);
		}
		
		// A dead companion is neither respawned nor steered, because henchManClone stays set.
		if ((henchmanKA) && (henchmanKA.IsDead())) { return; }
		
		
		// Spawning happens only when a prefab is assigned, no clone exists and player 0 has a
		// model.
		if ((getCurrentKrabbit(0)) && (henchMan != null) && (henchManClone == null)) {
			
			if (pt == null) {
				pt = (PlayerTracker)GameObject.Find("_KWAS_GameObj").GetComponent(typeof(PlayerTracker));
			}
			
			// Spawn point is 2 units behind the player in the player's local space.
			Vector3 spawnLoc = getCurrentKrabbit(0).transform.TransformPoint(Vector3.forward * -2);
			
			// Bits 0, 1, 9, 10, 11, 13, 14, 18 and 19 give a mask of 814595.
			int mask = 1;
			mask = mask | (1 << 1);
			mask = mask | (1 << 9);  			// Added for reducing rays cast later on
			mask = mask | (1 << 10); 			// Added for reducing rays cast later on
			mask = mask | (1 << 11); 			// Added for reducing rays cast later on
			mask = mask | (1 << 13); 			// Added for reducing rays cast later on
			mask = mask | (1 << 14); 			// Added for reducing rays cast later on
			mask = mask | (1 << 18); 			// The Player Mask
			mask = mask | (1 << 19); 			// The Enemy Mask
		
			RaycastHit hit = new RaycastHit();
			
			Vector3 downVec = spawnLoc - (Vector3.up * 10);
			Vector3 upVec = spawnLoc + (Vector3.up * 4);
			
			// The line runs from 4 units above to 10 below the spawn point. On a hit the spawn
			// snaps to the ground plus 0.01. For example, a hit at y 3.2 gives 3.21. A miss keeps
			// the player's height.
			if (Physics.Linecast(upVec, downVec, out hit, mask)) {
				spawnLoc.y = hit.point.y;
				spawnLoc.y = spawnLoc.y + 0.01f;
			}
			
			
			henchManClone = (GameObject)Instantiate(henchMan, spawnLoc, getCurrentKrabbit(0).transform.rotation);
			
			AIKrabbitShade sk = (AIKrabbitShade)henchManClone.GetComponent(typeof(AIKrabbitShade));
			
			// Prefabs without AI get the AI, path and mouse-over components added, along with the
			// HUD art. All 12 mouse-over entries are set to the prefab name.
			if (!sk) {
				sk = (AIKrabbitShade)henchManClone.AddComponent(typeof(AIKrabbitShade));
				henchManClone.AddComponent(typeof(AIPaths));
				
				sk.numberFont = numberFont;
				sk.healthBar = healthBar;
				sk.healthBarBG = healthBarBG;
				
				MouseOverObj moo = (MouseOverObj)henchManClone.AddComponent(typeof(MouseOverObj));
				
				moo.mouseOverText = new string[12];
				for (int i=0; i<moo.mouseOverText.Length; i++) { 
					moo.mouseOverText[i] = henchMan.name;
				}
			}
			
			AudioListener al = (AudioListener)henchManClone.GetComponent(typeof(AudioListener));
			// Any listener carried by the prefab is removed so the player's stays the only active
			// one.
			if (al) { Destroy(al); }
			
			// This check must run before the tag is overwritten with aiPlayer further down.
			if (henchManClone.tag.Equals("Player")) {
				ColourEngine ce = (ColourEngine)henchManClone.GetComponent(typeof(ColourEngine));
				if (ce) {
					ce.enabled = false;
					Destroy(ce);
				}
				
				henchManClone.AddComponent(typeof(PackTextureStarter));
			}
			
			mountFlags(henchManClone);
			
			// Path following is off, because the steering below drives the companion through
			// setDest.
			sk.useAIPaths = false;
			
			henchmanKA = (KrabbitAttack)henchManClone.GetComponent(typeof(KrabbitAttack));
			henchmanKC = (KrabbitControls)henchManClone.GetComponent(typeof(KrabbitControls));
			
			henchmanKC.monsterMount = true;
			
			KrabbitAttack KA = (KrabbitAttack)getCurrentKrabbit(0).GetComponent(typeof(KrabbitAttack));
			// The companion takes the player's team ID, which the closest-actor searches below
			// receive.
			henchmanKA.setTeamID(KA.getTeamID());
			
			henchmanKA.KrabbitSelect_ID = -5;
			
			henchmanKA.setIsHenchie(true);
			
			henchmanKA.setIsMainPlayer(false);
			
			// Range fighters get a range of 25, the same radius used for following and target
			// searches.
			if (henchmanKA.isRangeFighter) { henchmanKA.rangeAttackDist = 25; }
			
			sk.setHenchMan(true);
			
			sk.setOutOfRange();
			
			KWASAnimate KWAS = (KWASAnimate)henchManClone.GetComponent(typeof(KWASAnimate));
			KWAS.setUpSelectRootAni();
			
			henchManClone.tag = "aiPlayer";	
			henchManClone.layer = 15;
			
			if (!getHenchmanCam()) {
				spawnHeadCam(henchManClone.transform);
			} else {
				// 32768 is 1 << 15, the layer the clone was just put on, so an existing head
				// camera draws only that layer over what is already rendered.
				getHenchmanCam().cullingMask = 32768;
				getHenchmanCam().clearFlags = CameraClearFlags.Depth;
			}
			
			if (inBattleZone) { setHenchieAttack(true); }

		} else if (henchManClone != null) {
			
			// While the player drives the companion, AI steering is skipped.
			if (henchieIsControlled) { return; }
			
			AIKrabbitShade sk = (AIKrabbitShade)henchManClone.GetComponent(typeof(AIKrabbitShade));
			
			Vector3 monsterPos = getCurrentKrabbit(0).transform.position;
			// The follow point is one unit behind the player, and monsterPos is the anchor that
			// distance is measured from.
			Vector3 henchPos = monsterPos - getCurrentKrabbit(0).transform.TransformDirection(Vector3.forward);
			
			//check to see if there is a battle ground
			if ((Slots) && (Slots.getFlagPos() != Vector3.zero)) {
				
				// When a flag exists, both the follow point and the anchor move to it. A flag more
				// than 1000 units away is destroyed, and this pass keeps the normal follow.
				Vector3 posC = Slots.getFlagPos() - monsterPos;
								
				//if the flag gets too far away, we need to drop it..
				if (posC.magnitude > 1000) {
					Slots.destroyFlag();
				} else {
					henchPos = Slots.getFlagPos();
					monsterPos = henchPos;
				}
			}
			
			Vector3 targetDir = henchManClone.transform.position - monsterPos;
			
			float dist = targetDir.magnitude;
			
			//too far away from the player - get closer
			if (dist > 25) {
				
				// outOfRangeTimer 0 means no deadline. Beyond 25 units the companion first walks
				// back and gets 5 s. For example, leaving range at t=20 sets 25, and if it is
				// still far after 25 it is teleported to the follow point.
				if (outOfRangeTimer == 0) {
					outOfRangeTimer = Time.time + 5;
					sk.setOutOfRange();
					sk.setTarget(gameObject.transform, false);
					sk.setDest(henchPos);
				} else if (outOfRangeTimer < Time.time) {
					sk.setOutOfRange();
					sk.setDest(Vector3.zero);
					henchManClone.transform.position = henchPos;
				}
			} else {

				// Coming back within range clears the deadline.
				outOfRangeTimer = 0;
				
				// Targets are re-chosen only after changeTargetsTimer has passed. A chosen target
				// holds for 6 s unless the timer is reset to 0, which forces a re-check next pass.
				if (changeTargetsTimer < Time.time) {
					if ((henchieAttack) && (dist <= 25)) {
						
						// The search looks near the companion first, then near the anchor, both
						// within 25 units.
						Transform target = pt.getClosetsActor(henchManClone.transform.position, henchmanKA.getTeamID(), false, 25);
						
						if (target == null) {
							target = pt.getClosetsActor(monsterPos, henchmanKA.getTeamID(), false, 25);
						}
						
												
						if (target) {
							sk.setTarget(target, true);
							sk.setDest(Vector3.zero);
							
							changeTargetsTimer = Time.time + 6;
							
							//if the henchie can't see target - maybe there is a wall in the way - go back close to the player for a bit
							if (!sk.canSeeTarget()) {
								sk.setOutOfRange();
								sk.setTarget(gameObject.transform, false);
								sk.setDest(henchPos);
								changeTargetsTimer = 0;
								
								if (!sk.canSeeTarget()) {
									sk.setOutOfRange();
									sk.setDest(Vector3.zero);
									henchManClone.transform.position = henchPos;
								}
								
							} else if (!sk.IsTargetInRange()) {
								sk.setOutOfRange();
								sk.setTarget(target, false);
								sk.setDest(target.position);
								changeTargetsTimer = 0;
							}
							
						} else {
							// With no enemy, the companion only follows when farther than 4 units
							// and is left alone nearer than that.
							if (dist > 4) {
								
								sk.setOutOfRange();
								sk.setTarget(gameObject.transform, false);
								sk.setDest(henchPos);
								
								//if we can't see them
								if (!sk.canSeeTarget()) {
									sk.setOutOfRange();
									sk.setDest(Vector3.zero);
									henchManClone.transform.position = henchPos;
								}
								
							}
						}					
					} else if (dist > 4) {
						
						// With attacking off, the same follow-or-teleport rule applies.
						changeTargetsTimer = 0;
						sk.setOutOfRange();
						sk.setTarget(gameObject.transform, false);
						sk.setDest(henchPos);
						
						//if we can't see them
						if (!sk.canSeeTarget()) {
							sk.setOutOfRange();
							sk.setDest(Vector3.zero);
							henchManClone.transform.position = henchPos;
						}
					}
				}
			}
		}
	}
	
	void Update() {
		if (!isDemoMode) {
			// In the intro, the first frame sets a half-second grace period, and any key pressed
			// after that loads StartScreen.
			if ((isIntro) && (lastCheck == 0)) {
				lastCheck = Time.time + 0.5f;
			}
		
			if ((isIntro) && (lastCheck < Time.time) && (Input.anyKey)) {
				Application.LoadLevel ("StartScreen");
			}
		}
	}
	
	void FixedUpdate() {
		
		// Passes the theatre spawner to httpM each step while both are set.
		if ((httpM) && (spawnerInTheatre)) { httpM.goToTheatre(spawnerInTheatre); }
		
		DealWithHenchman();
		
		if (isDemoMode) {
			// A demoStoryModeTimer of 0 means off. Once a positive deadline passes, this object is
			// destroyed and the demo start screen is loaded.
			if ((demoStoryModeTimer > 0) && (demoStoryModeTimer < Time.time)) {
				Destroy(gameObject);
				Application.LoadLevel("StartScreen_demo");
			}
		} else {
		
			//see if we get any data now
			if ((registerSent) || (keyRequestSent)) {
				// Replies are polled only while a request is outstanding and no httpM exists.
				if (!httpM) {
					if (khttpHasRecievedKMFKey())
					{
						keyRequestSent = false;
					}
					
					int gsIdx = GameSpy.net.hasData ();
					// It also enters with index -1 once both flags are false, so the cleanup at
					// the end still runs.
					if ((gsIdx > -1) || ((!keyRequestSent) && (!registerSent))) {
						
						string gsData = GameSpy.net.getData (gsIdx);
						
						if (registerSent) {
							// A "None" reply during registration ends it, hides the loading screen
							// and reopens the registration prompt.
							if (gsData.IndexOf ("None") > -1) { 
								registerSent = false;
								loadingScreen ls = (loadingScreen)GameObject.Find("_stuff").GetComponent(typeof(loadingScreen));
								ls.Enabled = false;
								registerKrabbit = true;
								if (!httpM) { connected = false; }
							}
						}
						
						// Replies are pipe-separated markers. Newlines are stripped first, and the
						// field after the first pipe carries the message.
						gsData = gsData.Replace("\n", "");
						if (gsData.IndexOf("regSuccess|") > -1) {
							// The serial is saved before the key request.
							saveSerial(reg_serial);
							registerSent = false;
							sendKeyRequest();
						} else if (gsData.IndexOf("regError|") > -1) {
							string[] splT = gsData.Split(new char[]{'|'});
							reg_error = getTxtRegError(splT[1]);
							registerSent = false;
							loadingScreen ls = (loadingScreen)GameObject.Find("_stuff").GetComponent(typeof(loadingScreen));
							ls.Enabled = false;
							registerKrabbit = true;
							if (!httpM) { connected = false; }
						} else if (gsData.IndexOf("myUID|") > -1) {
							hasUID = true;
							sendKeyRequest();
						} else if (gsData.IndexOf("serverMsg|") > -1) {
							string[] splT = gsData.Split(new char[]{'|'});
							Debug.Log ("serverMsg: " + splT[1]);
							registerSent = false;
							connected = false;
							keyRequestSent = false;
						}
						
						// Once nothing is outstanding, connected and lastID are reset on the first
						// pass or when there is no httpM, and kmfFirstTime is cleared.
						if ((!keyRequestSent) && (!registerSent)) {
							if ((kmfFirstTime) || (!httpM)) {
								connected = false;
								lastID = -1;
							}
							kmfFirstTime = false;
						}
					}
				}
			}
		}
	}
	
	
	/// <summary>
	/// Ensures init has run, then loads from "type/name". For example, ("_selectKrabbit", "Kria")
	/// loads "_selectKrabbit/Kria".
	/// </summary>
	public UnityEngine.Object LoadResource (string inType, string inName, Type objType) {
		init ();
		
		return Resources.Load(inType + "/" + inName, objType);
	}

	void init () {	
		// Runs once. Inited is set before the databases open, so a later call returns at once.
		if (Inited) { return; }
		
		// An _aInit loader found in the scene is stopped and cleared.
		if (AInit == null) {
			if (GameObject.Find("_aInit")) {
				AInit = (_aInit)GameObject.Find("_aInit").GetComponent(typeof(_aInit));
				AInit.tmpImage = null;
				AInit.isLoading = false;
				AInit.enabled = false;
			}
		}
		
		if (_httpObject == null) {
			GameObject goLS = GameObject.Find ("_stuff");
			if (goLS) {
				loadingScreen ls = (loadingScreen)goLS.GetComponent (typeof(loadingScreen));
				if (ls) { _httpObject = ls.HTTPPlayObj; }
			}
		}
		
		httpQ = (httpQuest)this.gameObject.GetComponent(typeof(httpQuest));
		
		alight = RenderSettings.ambientLight;
		
		Inited = true;
		
		// Demo mode uses its own pair of database files.
		if (isDemoMode) {
			openSaveDB("krabbits_demo.kdf");
			openCacheDB("textureCache_demo.kdf");
		} else {
			openSaveDB("krabbits.kdf");
			openCacheDB("textureCache.kdf");
		}
				
		if (isDemoMode) {
			registerKrabbit = false;
			getPlayersName = false;
				
			RemoveLockedKrabbit ("kria");
			
			// Each of the Max+1 passes re-reads the highest ID and deletes it if its type is
			// KriaKid, peeling KriaKid records off the top.
			int Max = getMaxID();
			for (int i=0; i<Max+1; i++) {
				maxID = getMaxID();
				StringBuilder inStr = new StringBuilder(256);
				getMType(maxID, inStr);
				string tmpStr = inStr.ToString();
				if (tmpStr.Equals("KriaKid")) {
					deleteKrabbit(maxID);
				}
			}
			
			ID = maxID;
			saveCurrentID(ID);
			
			
			//if we are in the forest, remove all krabbits made previously..
			if ((Application.loadedLevelName.Equals("forest_demo")) || (Application.loadedLevelName.Equals("forest_tutorial"))) {

				//this all has to happen because when select is loaded, maxID is set to the original
				//maxID number
				
				maxID = getMaxID();
				
				//increment
				maxID = maxID + 1;
				
				//remove this krabbit
				deleteKrabbit(maxID);
				
				//set ID, save current ID
				ID = maxID;
				// The slot just above the highest ID is cleared and gets a fresh KriaKid. For
				// example, a highest ID of 3 gives slot 4.
				saveKrabbit(ID, "KriaKid");
				saveCurrentID(ID);
			}
			
			// On the demo start screen, a KriaKid at the top is removed and story mode is armed
			// with its timer off.
			if (Application.loadedLevelName.Equals("StartScreen_demo")) {
				StringBuilder inStr = new StringBuilder(256);
				maxID = getMaxID();
				getMType(maxID, inStr);
			
				string tmpStr = inStr.ToString();
				if (tmpStr.Equals("KriaKid")) {
					deleteKrabbit(maxID);
				}
				
				webQuestIsDemoStoryMode = true;
				demoStoryModeTimer = 0;
			}
			
			
			maxID = getMaxID();
			// An empty database (highest ID 0) clears slots 0 and 1 and saves a default character
			// in slot 1. That is KriaKid in the forest levels and Kria elsewhere.
			if (maxID == 0) {
				//delete this ID
				deleteKrabbit(maxID);
				
				maxID = maxID + 1;
				
				//delete the next krabbit - should never happen but just in case
				deleteKrabbit(maxID);
				
				//save
				ID = maxID;
				if ((Application.loadedLevelName.Equals("forest_demo")) || (Application.loadedLevelName.Equals("forest_tutorial"))) {
					saveKrabbit(ID, "KriaKid");
				} else {
					saveKrabbit(ID, "Kria");
				}
				
				
				saveCurrentID(ID);
			} else {
				ID = maxID;
			}
			
		} else if (isTutorial) {
			// Outside StartScreen the tutorial character goes into the next slot. For example, a
			// highest ID of 5 gives 6, while 0 stays 0.
			registerKrabbit = false;
			getPlayersName = false;
			
			if ((!Application.loadedLevelName.Equals("StartScreen")) && (demoKrabbit != null)) {
				
				maxID = getMaxID();
				if (maxID > 0) {
					maxID++;
				}
				tutorialID = maxID;
				ID = maxID;
				
				saveKrabbit(ID, demoKrabbit.name);
				saveCurrentID(ID);
			} else {
				//remove the locked krabbits
				RemoveLockedKrabbit ("kria");
				RemoveLockedKrabbit ("krei");
			}
			
		} else {
								
			// Normal play resumes the saved current ID, and an empty database gets a Kria in slot
			// 1.
			ID = getCurrentID();
			
			maxID = getMaxID();
			if (maxID == 0) {
				maxID = maxID + 1;
				ID = maxID;
				saveKrabbit(ID, "Kria");
				saveCurrentID(ID);
			}
		}
		
		//set the other two players to have -1 so they get updated
		if (mainPlayer == null) {
			// IDs start at -1 so that setXPID's equality check fails and the data loads the first
			// time.
			mainPlayer = new player_s[3];
			for (int i=0; i<(mainPlayer.Length); i++) {
				mainPlayer[i].ID = -1;
			}
		}
		
		//for the Select scripts
		GameObject goPC = GameObject.Find("Player_Camera");
		// Both cameras must exist here, and inv is used by setXPID just after.
		mo = (MouseOver3D)goPC.GetComponent(typeof(MouseOver3D));
		Slots = (slots)goPC.GetComponent(typeof(slots));
		
		//for the one and only inventory load
		GameObject goIC = GameObject.Find("InventoryCam");
		inv = (Inventory)goIC.GetComponent(typeof(Inventory));
		
		if (inBattleZone) {
			goPC.camera.farClipPlane = 500;
		}
		
		GameObject goTT = GameObject.Find("_PlayerSelect");
		if (goTT) {
			tt = (TextureTracker)goTT.GetComponent(typeof(TextureTracker));
		}
		

		//this start function may depend on KID being updated..
		setXPID(0, true);
		
		// Only the normal game session keeps this object, and the HTTP object if there is one,
		// across scene loads. Other modes start with inventory IDs of -1.
		if ((!subMenuNewKrabbit) && (!isDemoMode) && (!isIntro) && (!isTutorial)) {
			DontDestroyOnLoad(this);
			if (_httpObject != null) {
				DontDestroyOnLoad(_httpObject); 
			}
		} else {
			InventoryAVID = new int[3];
			for (int i=0; i<3; i++) { InventoryAVID[i] = -1; }
		}
		
		
		//check for serial
		StringBuilder inSerial = new StringBuilder(1024); 
		// A stored serial longer than 10 characters counts as registered and suppresses the
		// prompt.
		if (getSerial(inSerial))
		{
			string gsSerial = inSerial.ToString();
			if (gsSerial.Length > 10)
			{
				registerKrabbit = false;
			}
		}
		
		// The key request goes out only outside demo mode and once no registration is pending.
		if ((!registerKrabbit) && (!isDemoMode))
		{
			//last two things we will do.. send key request
			sendKeyRequest();
		}
	}
	

	
	private void getKrabbitInfo (int id) {
		//get the mesh type for this krabbit
		StringBuilder inStr = new StringBuilder(256);
		// Reads the type name stored for the ID field and shows the model for it.
		getMType(ID, inStr);
		modelType = inStr.ToString();
		
		showKrabbit();
		
	}
	/// <summary>
	/// Maps a stored type name to its MeshType value. Unknown or empty names give 0.
	/// </summary>
	private int getMeshType (string tmpStr) {
		//get the mesh type
		int ret = 0;
		if (tmpStr.Equals("Kria")) { ret = (int)MeshType.KRIA; }
		else if (tmpStr.Equals("Teella")) { ret = (int)MeshType.TEELLA; }
		else if (tmpStr.Equals("KriaKid")) { ret = (int)MeshType.KRIAKID; }
		else if (tmpStr.Equals("TeellaKid")) { ret = (int)MeshType.TEELLAKID; }
		else if (tmpStr.Equals("TeellaLive")) { ret = (int)MeshType.TEELLALIVE; }
		else if (tmpStr.Equals("Cleria")) { ret = (int)MeshType.CLERIA; }
		else if (tmpStr.Equals("Ogre")) { ret = (int)MeshType.OGRE; }
		else if (tmpStr.Equals("Krei")) { ret = (int)MeshType.KREI; }
		return ret;
	}

	//used to set the main player id
	private void setXPID (int id, bool clearXP) {
		
		//no need to re-load..
		if (mainPlayer[id].ID == this.ID) { return; }
		
		// This default is always overwritten by getMeshType below.
		int meshType = (int)MeshType.KRIA;
		StringBuilder inStr = new StringBuilder(256);
		getMType(this.ID, inStr);
		string tmpStr = inStr.ToString();
		
		meshType = getMeshType(tmpStr);
		
		if (clearXP) {
		 	// closeXP runs before initXP when clearXP is set, and the handle is kept in idx.
		 	closeXP();
		}
		
		mainPlayer[id].idx = initXP(this.ID, meshType);
		
		//code for Inventory
		if (mainPlayer[id].ID != this.ID) {
			mainPlayer[id].ID = this.ID;
			//setup XP and full health
			mainPlayer[id].currentHealth = getFullHeal(id);
			mainPlayer[id].currentStam = getFullStam(id);
			mainPlayer[id].currentMana = getFullMana(id);
			
			setXP(id);
		}
		
		// The inventory is keyed by the slot, the character ID and its type name.
		inv.setupIDX(id, mainPlayer[id].ID, tmpStr);
		
		
	}
	

	private void showKrabbit () {
		
		// Nothing happens without the key or a model type. Otherwise any previous model is
		// removed, its textures first, before the new one is created.
		if ((hasKMFKey()) && (modelType.Length > 0)) {
		
			if (mainPlayer[0].krabbit != null) {
				tt.removeTexture(mainPlayer[0].krabbit, true);
				Destroy(mainPlayer[0].krabbit);
				GC.Collect();
			}
			
			GameObject tmpGo = GameObject.Find ("_PlayerSelectSpawner");
			mainPlayer[0].krabbit = null;
			if (tmpGo) {
				// Uses the spawner's pose when the spawner exists, otherwise the prefab's default.
				mainPlayer[0].krabbit = (GameObject)Instantiate(LoadResource("_selectKrabbit", modelType, typeof(GameObject)),
							tmpGo.transform.position, tmpGo.transform.rotation);
				
				StringBuilder inStr = new StringBuilder(256);
				
				//get the actual name
				if (getKrabbitName(ID, inStr)) {
					// Falls back to the model type when no name is stored.
					mainPlayer[0].name = inStr.ToString();
				} else {
					mainPlayer[0].name = modelType;
				}
					
			} else {
				mainPlayer[0].krabbit = (GameObject)Instantiate(LoadResource("_selectKrabbit", modelType, typeof(GameObject)));
				
				StringBuilder inStr = new StringBuilder(256);
				
				//get the actual name
				if (getKrabbitName(ID, inStr)) {
					mainPlayer[0].name = inStr.ToString();
				} else {
					mainPlayer[0].name = modelType;
				}
			}
			
			// Stored appearance is applied only to an existing character, not a new one.
			if (!(this.newKrabbit)) {
				
				setXPID(0, true);	  //code for inventory
				
				//update the saved ID
				saveCurrentID(ID);
				
				//load the previous values from DB
				int Max = getMaxSurfaces(ID);
				if (Max > 0) {
					ColourEngine CE = (ColourEngine)mainPlayer[0].krabbit.GetComponent(typeof(ColourEngine));
					Vector4[] colours = new Vector4[Max];
					int[] Surfaces = new int[Max];
					
					//free memory at the calling side
					GCHandle surfWrap = GCHandle.Alloc(Surfaces, GCHandleType.Pinned);
					GCHandle colWrap = GCHandle.Alloc(colours, GCHandleType.Pinned);
					
					getSurfaces(ID, surfWrap.AddrOfPinnedObject(), colWrap.AddrOfPinnedObject());
					colWrap.Free();
					surfWrap.Free();
					
					CE.storeSurfaceColours(modelType, Max, Surfaces, colours);
					
					CE.setIsPlayer(true);
					CE.runColourCode(true);
					
					// yRot is set to 180 when colours or sizes are applied.
					yRot = 180;

				}
				
				Max = getMaxSizes(ID);
				if (Max > 0) {
					ColourEngine CE = (ColourEngine)mainPlayer[0].krabbit.GetComponent(typeof(ColourEngine));
					Vector3[] sizes = new Vector3[Max];
					int[] Surfaces = new int[Max];
					
					//free memory at the calling side
					GCHandle surfWrap = GCHandle.Alloc(Surfaces, GCHandleType.Pinned);
					GCHandle sizeWrap = GCHandle.Alloc(sizes, GCHandleType.Pinned);
					
					getSizes(ID, surfWrap.AddrOfPinnedObject(), sizeWrap.AddrOfPinnedObject());
					sizeWrap.Free();
					surfWrap.Free();
					
					CE.storeSurfaceSizes(modelType, Max, Surfaces, sizes);
					
					yRot = 180;
				}								
			}
		}
	}
	
	//called by the adventure map when the save game loads to save the session details
	//into the KID
	public void savePoint (string spawnerName)
	{
		// A zero timer makes the adventure map save.
		saveGameTimer = 0; //forces adventure map to save
		// A null or empty spawner name keeps the previous spawn point.
		if ((spawnerName != null) && (spawnerName.Length > 0)) { globalSpawnPoint = spawnerName; }
		// Menu and character-creation levels are never saved as a game.
		if ((!globalLevelToLoad.Equals("StartScreen")) &&
			(!globalLevelToLoad.Equals("newKrabbit")) &&
             (!globalLevelToLoad.Equals("StartScreen_demo")) &&
             (!globalLevelToLoad.Equals("newKrabbit_demo"))) {
			saveCurrentGame(globalSpawnPoint, globalLevelToLoad);
		}
	}
	
	public Camera getAVCam (int i) {
		// Indexes past the end of mainPlayer give null.
		if (i < mainPlayer.Length) {
			return mainPlayer[i].avatarCam;
		}
		return null;
	}
	
	public AvatarHudCam getAHC (int i) {
		if (i < mainPlayer.Length) {
			return mainPlayer[i].ahc;
		}
		return null;
	}
	
	public void setLoadTheLevel(bool inBool) { loadTheLevel = inBool; }
	public bool getLoadTheLevel() { return loadTheLevel;}
	
	public void clearTempSpawn(int id) {
		// Clears the slot's object references and name. The ID is kept, so setXPID does not reload
		// it.
		mainPlayer[id].krabbit = null;
		mainPlayer[id].kwas = null;
		mainPlayer[id].ka = null;
		mainPlayer[id].kc = null;
		mainPlayer[id].avatarCam = null;
		mainPlayer[id].ahc = null;
		mainPlayer[id].name = "";
	}
}
