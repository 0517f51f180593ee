/*
 * Wraps a native animation library, loaded through P/Invoke, that loads meshes and animation
 * clips, deforms mesh vertices and normals into buffers the caller supplies, and reads or writes
 * skeleton node transforms. Clips are named by KE_ANIMATIONINDEX and loaded lazily per animation
 * folder: setAnimation and hasAnimation call LoadAnimation the first time a slot is needed, and
 * AnimInfo caches the native clip index it gets back. A separate name-keyed registry, sharedTex,
 * holds materials and UV or index data that callers register and later fetch, so meshes with the
 * same name can reuse it. Awake opens the data archive before any loading happens. OnDisable drops
 * the loaded clips and resets the cache, and OnApplicationQuit also closes the archive.
 */
using System.Runtime.InteropServices;
using System.Collections;
using UnityEngine;
using System;

public class KWASEngine : MonoBehaviour {
	/// <summary>
	/// Values run from 0 in the same order as AniNames, so each value's int is both its file name's
	/// position in AniNames and its slot in aniInfo_s.aniIndex. KE_MAXANIMATIONS works out to 98,
	/// which is the length of both.
	/// </summary>
	public enum KE_ANIMATIONINDEX {
			KE_NONE=-1,
			
			KE_root=0,
			KE_root2,
			KE_root3,
			KE_root4,
			KE_root5,

			KE_walk,
			KE_stride,
			KE_jog,
			KE_run,

			KE_jumproot,
			KE_standjump,
			KE_longjump,
			KE_carryRoot,
			KE_carryWalk,

			KE_freefall,
			KE_freefall_slowdown,
			KE_freefall_dive,
			KE_freefall_dive_left,
			KE_freefall_dive_right,

			KE_portalwarp,

			KE_sit1,
			KE_sit2,
			KE_sit3,
			KE_sit4,
			KE_sit5,
			KE_sit_bench,
			KE_sit_chair,
			KE_sit_hammock,
			KE_sit_leafchair,
			KE_sit_sofa1,
			KE_sit_stool,
			KE_sit_stool1,
			KE_sit_pew,
			KE_hammock1,
			KE_hammockYawn,
			KE_bed,

			KE_wsheth_l,
			KE_wroot_l,
			KE_wroot2_l,
			KE_wroot3_l,
			KE_wroot4_l,
			KE_wroot5_l,

			KE_wsheth_r,
			KE_wroot_r,
			KE_wroot2_r,
			KE_wroot3_r,
			KE_wroot4_r,
			KE_wroot5_r,

			KE_wwalk_l,
			KE_wstride_l,
			KE_wjog_l,
			KE_wrun_l,
			KE_wwalk_r,
			KE_wstride_r,
			KE_wjog_r,
			KE_wrun_r,

			KE_wjump_l,
			KE_wjump_r,
			KE_wstandjump_l,
			KE_wstandjump_r,

			KE_wattack1a_l,
			KE_wattack2a_l,
			KE_wattack3a_l,
			KE_wattack4a_l,
			KE_wattack1a_r,
			KE_wattack2a_r,
			KE_wattack3a_r,
			KE_wattack4a_r,

			KE_wblock_l,
			KE_wblock_l_l,
			KE_wblock_l_r,
			KE_wblock_l_u,
			KE_wblock_r,
			KE_wblock_r_l,
			KE_wblock_r_r,
			KE_wblock_r_u,

			KE_whit_l,
			KE_whit_r,
			KE_whit_b,

			KE_wknockb_l,
			KE_wknockb_r,

			KE_wroll,
			KE_wflip_l,

			KE_death1,

			KE_magicroot,
			KE_magicfire,
			KE_magiccast,
			KE_magiccastroot,

			KE_swimroot,
			KE_swimunderwaterroot,
			KE_swimunderwaterforward,
			KE_swimunderwaterback,
			KE_swimunderwaterup,
			KE_swimunderwaterleft,
			KE_swimunderwaterright,
			KE_swimforward,

			KE_sitroot,

			KE_eat,

			KE_MAXANIMATIONS,
	}
	/// <summary>
	/// One entry per animation folder. Each aniIndex slot holds -1 when its clip has not been tried
	/// yet, -2 when loading it failed, or else the clip index the native library returned.
	/// </summary>
	struct aniInfo_s {
		public int meshType;
		public string kafpath;	
		public int[] aniIndex;
	}
	
	/// <summary>
	/// Stays null until the first LoadAnimation call and grows by one entry for each new kafpath. A
	/// position in this array is the kafIndex that LoadAnimation returns and that setAnimation and
	/// hasAnimation take.
	/// </summary>
	aniInfo_s[] AnimInfo;
	
	
	/// <summary>
	/// The IntPtr parameters in these imports get the addresses of managed arrays, which the
	/// wrappers below pin only for the length of each call.
	/// </summary>
	[DllImport ("UnityKWAS")] private static extern float getAniSpeed(int meshIndex);
    [DllImport ("UnityKWAS")] private static extern float getAniDuration(int meshIndex);
    [DllImport ("UnityKWAS")] private static extern void setAniSpeed(int meshIndex, float speed);
    [DllImport ("UnityKWAS")] private static extern void setKAFAni(int meshIndex, int aniIndex, float blendStr, bool blendIt, int blendFrame);
    // Set Frame
    [DllImport ("UnityKWAS")] private static extern void setKAFFrame(int meshIndex, int frame);
    // Direction
    [DllImport ("UnityKWAS")] private static extern void setKAFForward(int meshIndex, bool playForward);

    // nodes
    [DllImport ("UnityKWAS")] private static extern int getNodeIDX(int meshType, string nodeName);
	
	[DllImport ("UnityKWAS")] private static extern void setNodeInfo(int meshIndex, int nodeNum, IntPtr rot );
	[DllImport ("UnityKWAS")] private static extern void setNodeInfoScale(int meshIndex, int nodeNum, IntPtr scale );
	[DllImport ("UnityKWAS")] private static extern void setNodeBasePos(int meshIndex, IntPtr pos);
	[DllImport ("UnityKWAS")] private static extern void getNodeBasePos(int meshIndex, IntPtr pos);
	[DllImport ("UnityKWAS")] private static extern void getNodeInfo(int meshIndex, int nodeNum, IntPtr pos, IntPtr rot );
	
    // trigger info
    [DllImport ("UnityKWAS")] private static extern float getTriggerFrameTime(int meshIndex, int triggerNum);
    [DllImport ("UnityKWAS")] private static extern int getTriggerAniCount(int meshIndex);
    [DllImport ("UnityKWAS")] private static extern int getTriggerFrame(int meshIndex, int triggerNum);
    
    // cleanup
    [DllImport ("UnityKWAS")] private static extern void clearKAF();

	[DllImport ("UnityKWAS")] private static extern int LoadMesh(string kmfName);
    [DllImport ("UnityKWAS")] private static extern int GetMeshIndex(int meshType);
    [DllImport ("UnityKWAS")] private static extern void ClearMeshIndex(int meshIndex);
    [DllImport ("UnityKWAS")] private static extern void ClearAllMeshIndex();
	[DllImport ("UnityKWAS")] private static extern int LoadAni(string kafName);
    /// <summary>
    /// A return value above zero is treated as "a frame was produced". The library also writes the
    /// current frame and the end frame through the two int pointers.
    /// </summary>
    [DllImport ("UnityKWAS")] private static extern int updateAni(int meshType, int meshIndex, float inTime, IntPtr frameNum, IntPtr endFrame, IntPtr verts, IntPtr norms );

    // Load/Unload DBFS
    [DllImport ("UnityKWAS")] private static extern void openDBFS(string dbname);
    [DllImport ("UnityKWAS")] private static extern void closeDBFS();

    // ragdoll hack
    [DllImport("UnityKWAS")] private static extern void setCurrentNodes(int meshType, int meshIndex, int nodeNum, IntPtr pos, IntPtr rot );
	[DllImport("UnityKWAS")] private static extern void setRagDollNodes(int meshType, int meshIndex, int nodeNum, IntPtr pos, IntPtr rot );
	[DllImport("UnityKWAS")] private static extern void updateRagDollNodes(int meshType, int meshIndex, IntPtr verts, IntPtr norms );

	
	/// <summary>
	/// The entry at position n is the file for enum value n. setAnimation removes ".kaf" from the
	/// name, and LoadAnimation adds it back before searching this list.
	/// </summary>
	private string[] AniNames = new string[]{
			"root.kaf",
			"root2.kaf",
			"root3.kaf",
			"root4.kaf",
			"root5.kaf",

			"walk.kaf",
			"stride.kaf",
			"jog.kaf",
			"run.kaf",

			"jumproot.kaf",
			"standjump.kaf",
			"ljump.kaf",
			"carry_root.kaf",
			"carry_walk.kaf",

			"freefall.kaf",
			"freefall_b.kaf",
			"freefall_f.kaf",
			"freefall_fl.kaf",
			"freefall_fr.kaf",

			"portalwarp.kaf",

			"sit1.kaf",
			"sit2.kaf",
			"sit3.kaf",
			"sit4.kaf",
			"sit5.kaf",
			"sit_bench.kaf",
			"sit_chair.kaf",
			"sit_hammock.kaf",
			"sit_leafchair.kaf",
			"sit_sofa1.kaf",
			"sit_stool.kaf",
			"sit_stool1.kaf",
			"sit_pew.kaf",
			"hammock1.kaf",
			"hammockyawn.kaf",
			"bed.kaf",

			"wsheth_l.kaf",
			"wroot_l.kaf",
			"wroot2_l.kaf",
			"wroot3_l.kaf",
			"wroot4_l.kaf",
			"wroot5_l.kaf",

			"wsheth_r.kaf",
			"wroot_r.kaf",
			"wroot2_r.kaf",
			"wroot3_r.kaf",
			"wroot4_r.kaf",
			"wroot5_r.kaf",

			"wwalk_l.kaf",
			"wstride_l.kaf",
			"wjog_l.kaf",
			"wrun_l.kaf",
			"wwalk_r.kaf",
			"wstride_r.kaf",
			"wjog_r.kaf",
			"wrun_r.kaf",

			"wljump_l.kaf",
			"wljump_r.kaf",
			"wstandjump_l.kaf",
			"wstandjump_r.kaf",

			"wattack1a_l.kaf",
			"wattack2a_l.kaf",
			"wattack3a_l.kaf",
			"wattack4a_l.kaf",
			"wattack1a_r.kaf",
			"wattack2a_r.kaf",
			"wattack3a_r.kaf",
			"wattack4a_r.kaf",

			"wblock_l.kaf",
			"wblock_l_l.kaf",
			"wblock_l_r.kaf",
			"wblock_l_u.kaf",
			"wblock_r.kaf",
			"wblock_r_l.kaf",
			"wblock_r_r.kaf",
			"wblock_r_u.kaf",

			"whit_l.kaf",
			"whit_r.kaf",
			"whit_b.kaf",

			"wknockb_l.kaf",
			"wknockb_r.kaf",

			"wroll.kaf",
			"wflipl.kaf",

			"death1.kaf",

			"magicroot.kaf",
			"magicfire.kaf",
			"magiccast.kaf",
			"magiccastroot.kaf",

			"swimroot.kaf",
			"swimunderwaterroot.kaf",
			"swimunderwaterforward.kaf",
			"swimunderwaterback.kaf",
			"swimunderwaterup.kaf",
			"swimunderwaterleft.kaf",
			"swimunderwaterright.kaf",
			"swimforward.kaf",

			"sitroot.kaf",

			"eat.kaf",

			};

    /// <summary>
    /// Controls whether Awake opens the archive and whether closeItDown closes it.
    /// </summary>
    private bool useDBFS = true;

	/// <summary>
	/// This is a struct, so each read from the ArrayList gives a copy. Every setter below has to
	/// store the changed copy back with sharedTex[i] = sh, or the change is lost.
	/// </summary>
	struct sharedTextures_s {
		public string name;
		public Material[] materials;
		public Material[] weaponMats;
		public bool inProgress;
		// for uv rotation
		public Vector2[] uv;
		public int subMeshCount;
		public int[][] indicies;

		public Vector2[] wuv;
		public int wsubMeshCount;
		public int[][] windicies;
	};

	/// <summary>
	/// Every lookup scans the list in order and stops at the first entry whose name matches, so if
	/// a name was added twice, only its earliest entry is ever seen.
	/// </summary>
	private ArrayList sharedTex = new ArrayList();

	/// <summary>
	/// Does not check for an existing entry with the same name. Callers can use
	/// clrIsSharedInProgress to find out whether another load has already started.
	/// </summary>
	public void clrAddToShared(string inName)
	{
		sharedTextures_s n = new sharedTextures_s ();
		n.inProgress = true; // so we don't get another
		n.name = inName;

		sharedTex.Add ( n );

	}

	/// <summary>
	/// Returns false both when the name is unknown and when its materials have been set, so a false
	/// result alone cannot tell those two cases apart.
	/// </summary>
	public bool clrIsSharedInProgress(string inName)
	{
		for ( int i = 0, len = sharedTex.Count ; i < len ; i++ )
		{
			sharedTextures_s sh = (sharedTextures_s)sharedTex[i];
			if (sh.name.Equals (inName)) 
			{
				return sh.inProgress;
			}
		}

		return false;
	}


	/// <summary>
	/// Marks the entry as finished. If the name is not registered, the call has no effect.
	/// </summary>
	public void clrSetShared ( string inName, Material[] mats ){
		for ( int i = 0, len = sharedTex.Count ; i < len ; i++ )
		{
			sharedTextures_s sh = (sharedTextures_s)sharedTex[i];
			if (sh.name.Equals (inName)) 
			{
				sh.inProgress = false;
				sh.materials = mats;
				sharedTex[i] = sh;
				break;
			}
		}
	}

	/// <summary>
	/// Leaves inProgress unchanged; only clrSetShared clears it.
	/// </summary>
	public void clrSetSharedWeapon ( string inName, Material[] mats ){
		for ( int i = 0, len = sharedTex.Count ; i < len ; i++ )
		{
			sharedTextures_s sh = (sharedTextures_s)sharedTex[i];
			if (sh.name.Equals (inName)) 
			{
				sh.weaponMats = mats;
				sharedTex[i] = sh;
				break;
			}
		}
	}

	/// <summary>
	/// Stores data only on an entry that already exists; an unknown name is ignored.
	/// </summary>
	public void clrSetSharedWeaponInfo( string inName, int subMeshCount, Vector2[] uvs, int[][] indicies )
	{
		for ( int i = 0, len = sharedTex.Count ; i < len ; i++ )
		{
			sharedTextures_s sh = (sharedTextures_s)sharedTex[i];
			if (sh.name.Equals (inName)) 
			{
				sh.wsubMeshCount = subMeshCount;
				sh.wuv = uvs;
				sh.windicies = indicies;
				sharedTex[i] = sh;
				break;
			}
		}
	}

	/// <summary>
	/// For an unknown name the outputs are 0, null and null, which callers can use to detect a
	/// miss.
	/// </summary>
	public void clrGetSharedWeaponInfo(string inName, out int subMeshCount, out Vector2[] uvs, out int[][] indicies)
	{
		for ( int i = 0, len = sharedTex.Count ; i < len ; i++ )
		{
			sharedTextures_s sh = (sharedTextures_s)sharedTex[i];
			if (sh.name.Equals (inName)) 
			{	
				subMeshCount = sh.wsubMeshCount;
				uvs = sh.wuv;
				indicies = sh.windicies;
				return;				
			}
		}
		subMeshCount = 0;
		uvs = null;
		indicies = null;
	}





	/// <summary>
	/// Stores the main mesh's counterpart of the weapon data above, also only on an existing entry.
	/// </summary>
	public void clrSetSharedInfo( string inName, int subMeshCount, Vector2[] uvs, int[][] indicies )
	{
			for ( int i = 0, len = sharedTex.Count ; i < len ; i++ )
			{
				sharedTextures_s sh = (sharedTextures_s)sharedTex[i];
				if (sh.name.Equals (inName)) 
				{
					sh.subMeshCount = subMeshCount;
					sh.uv = uvs;
					sh.indicies = indicies;
					sharedTex[i] = sh;
					break;
				}
			}
	}
	
	public void clrGetSharedInfo(string inName, out int subMeshCount, out Vector2[] uvs, out int[][] indicies)
	{
			for ( int i = 0, len = sharedTex.Count ; i < len ; i++ )
			{
				sharedTextures_s sh = (sharedTextures_s)sharedTex[i];
				if (sh.name.Equals (inName)) 
				{	
					subMeshCount = sh.subMeshCount;
					uvs = sh.uv;
					indicies = sh.indicies;
					return;				
				}
			}
		subMeshCount = 0;
		uvs = null;
		indicies = null;
	}



	/// <summary>
	/// Returns the materials only when the first one has a main texture. Otherwise it removes the
	/// entry and returns null. This includes an entry that is still in progress with materials not
	/// yet set, so after such a call clrIsSharedInProgress returns false for that name and a new
	/// clrAddToShared can start again.
	/// </summary>
	public Material[] clrGetSharedMaterials( string inName )
	{
		for ( int i = 0, len = sharedTex.Count ; i < len ; i++ )
		{
			sharedTextures_s sh = (sharedTextures_s)sharedTex[i];
			if (sh.name.Equals (inName)) 
			{
				if ((sh.materials != null) &&( sh.materials [ 0 ] != null ) && (sh.materials [ 0 ].mainTexture)) 
				{
					return sh.materials;				
				} 
				sharedTex.RemoveAt(i);
				break;
			}
		}

		return null;
	}

	/// <summary>
	/// Unlike clrGetSharedMaterials, this never removes the entry, and it may return null for a
	/// name that is known.
	/// </summary>
	public Material[] clrGetSharedWeaponMaterials( string inName )
	{
		for ( int i = 0, len = sharedTex.Count ; i < len ; i++ )
		{
			sharedTextures_s sh = (sharedTextures_s)sharedTex[i];
			if (sh.name.Equals (inName)) 
			{
				return sh.weaponMats;
			}
		}
		
		return null;
	}

	/// <summary>
	/// The wrappers from here to setAni pass their arguments straight to the native calls with no
	/// checks.
	/// </summary>
	public int loadKMF( string kmfName )
	{
		return LoadMesh (kmfName);
	}
	
	public int getMeshIndex(int meshType)
	{
		return GetMeshIndex(meshType);
	}
	public void clearMeshIndex(int meshIndex)
	{
		ClearMeshIndex(meshIndex);
	}
	
	
	public int loadAni( string kafName )
	{
		return LoadAni (kafName);
	}
	
	public float getAnimationDuration( int meshIndex )
	{
		return getAniDuration(meshIndex);
	}
	
	public float getAnimationSpeed( int meshIndex )
	{
		return getAniSpeed(meshIndex);
	}
	public void setAnimationSpeed( int meshIndex, float inSpeed )
	{
		setAniSpeed(meshIndex, inSpeed);
	}
	
	public void setAni( int meshIndex, int kafIndex, float blendStr, bool blendIt, int blendFrame)
	{
		setKAFAni ( meshIndex, kafIndex, blendStr, blendIt, blendFrame );
	}

	/// <summary>
	/// A negative index returns false without calling the library. The time passed in is Time.time
	/// in milliseconds, so 2.5 s becomes 2500. The ref outputs are overwritten only when updateAni
	/// reports a new frame; otherwise they keep the caller's values.
	/// </summary>
	public bool AniMesh( int meshType, int meshIndex, IntPtr vertHandle, IntPtr normHandle,  ref int currentFrame, ref int endFrame ) {
                if ( ( meshIndex < 0 ) || ( meshType < 0 ) ) {
                        return false;
                }
                bool updated = false;
                // Each single-element array is pinned so the library can write one int into it.
                // Both handles are freed right after the call, and the caller still owns the
                // vertex and normal buffers.
                int[] currFrameNum = new int[1];
                int[] endFrames = new int[1];
                GCHandle currFrame = GCHandle.Alloc(currFrameNum, GCHandleType.Pinned);
                GCHandle endFrameHandle = GCHandle.Alloc(endFrames, GCHandleType.Pinned);

		float theTime = Time.time * 1000f;
                if ( updateAni ( meshType, meshIndex, theTime, currFrame.AddrOfPinnedObject(), endFrameHandle.AddrOfPinnedObject(), vertHandle, normHandle ) > 0 )
                {
			updated = true;
			currentFrame = currFrameNum[0];
			endFrame = endFrames[0];
                }
                currFrame.Free();
                endFrameHandle.Free();

                return updated;
        }
		
	/// <summary>
	/// Evaluates the animation at an offset inTime seconds from now: with Time.time at 2.5 and
	/// inTime at 0.1, it passes 2600 ms. There is no check for negative indices here.
	/// </summary>
	public bool ForceAniMesh( int meshType, int meshIndex, IntPtr vertHandle, IntPtr normHandle,  ref int currentFrame, ref int endFrame, float inTime ) 
	{
                int[] currFrameNum = new int[1];
                int[] endFrames = new int[1];
		bool updated = false;
                GCHandle currFrame = GCHandle.Alloc(currFrameNum, GCHandleType.Pinned);
                GCHandle endFrameHandle = GCHandle.Alloc(endFrames, GCHandleType.Pinned);

		float theTime = Time.time * 1000f;
		theTime += inTime * 1000f;
                if ( updateAni ( meshType, meshIndex, theTime, currFrame.AddrOfPinnedObject(), endFrameHandle.AddrOfPinnedObject(), vertHandle, normHandle ) > 0 ) { 
			updated = true;
                }
                currFrame.Free();
                endFrameHandle.Free();

		// Unlike AniMesh, this copies both frame outputs whether or not updateAni reported an
		// update.
		currentFrame = currFrameNum[0];
		endFrame = endFrames[0];
                return updated;
        }
		


	/// <summary>
	/// Returns early when kafIndex is outside AnimInfo or when aniIndex is KE_NONE.
	/// </summary>
	public void setAnimation(int meshIndex, int kafIndex, KE_ANIMATIONINDEX aniIndex, float blendStr, bool blendIt, int blendFrame)
	{
		if ( ( kafIndex < 0 ) || ( kafIndex > AnimInfo.Length - 1 ) || ( aniIndex == KE_ANIMATIONINDEX.KE_NONE ) )
		{
			return;
		}
		
		// A slot at -1 has never been tried. Calling LoadAnimation with this entry's own kafpath
		// makes it find this same entry and fill in the slot. For example, KE_walk maps to
		// "walk.kaf", and the split turns that into "walk".
		if ( AnimInfo [ kafIndex ].aniIndex [ (int)aniIndex ] == -1 )
		{
			string [] split = AniNames[(int)aniIndex].Split(new char[]{'.'});
			
			LoadAnimation( AnimInfo [ kafIndex ].meshType, AnimInfo [ kafIndex ].kafpath, split[0] ); 
		}
		
		if ( ( aniIndex < KE_ANIMATIONINDEX.KE_MAXANIMATIONS ) && ( AnimInfo [ kafIndex ].aniIndex [ (int)aniIndex ] != -1 ) )
		{
			setKAFAni( meshIndex, AnimInfo [ kafIndex ].aniIndex [ (int)aniIndex ], blendStr, blendIt, blendFrame ); 
		}
	}
	
	/// <summary>
	/// Loads the clip the same way setAnimation does, then returns true only when the slot holds a
	/// real clip index. A slot at -2, meaning the load failed, returns false.
	/// </summary>
	public bool hasAnimation(int kafIndex, KE_ANIMATIONINDEX aniIndex)
	{
		if ( aniIndex == KE_ANIMATIONINDEX.KE_NONE ) { return false; }
		if ( AnimInfo [ kafIndex ].aniIndex [ (int)aniIndex ] == -1 )
		{
			string [] split = AniNames[(int)aniIndex].Split(new char[]{'.'});
			
			LoadAnimation( AnimInfo [ kafIndex ].meshType, AnimInfo [ kafIndex ].kafpath, split[0] ); 
		}
		if ( AnimInfo [ kafIndex ].aniIndex [ (int)aniIndex ] > -1 )
		{
			return true;
		}
		return false;
	}
	
	public void playAnimationForward( int meshIndex, bool playForward )
	{
		setKAFForward( meshIndex, playForward );
	}

	public void setFrame( int meshIndex, int frame )
	{
		setKAFFrame( meshIndex, frame );
	}

	public float getTriggerTime( int meshIndex, int triggerNum )
	{
		return getTriggerFrameTime( meshIndex, triggerNum );
	}
	
	public int getTriggerKeyFrame( int meshIndex, int triggerNum )
	{
		return getTriggerFrame( meshIndex, triggerNum );
	}
	
	public int getTriggerCount( int meshIndex )
	{
		return getTriggerAniCount( meshIndex );
	}


	/// <summary>
	/// Picks "stuff_demo.kdf" only when an object named "_PlayerSelect" exists and its
	/// KrabbitSelect is in demo mode. If the object is missing, or demo mode is off, it opens
	/// "stuff.kdf".
	/// </summary>
	void Awake( )
	{
                if (useDBFS) {
			KrabbitSelect KS = null;
			if ( GameObject.Find ( "_PlayerSelect" ) ) {
				KS = GameObject.Find("_PlayerSelect").GetComponent<KrabbitSelect>();
			}
			if ( KS && KS.isDemoMode ) {
				openDBFS("stuff_demo.kdf");
			} else {
                        	openDBFS("stuff.kdf");
			}
                }
	}
	
	// Use this for initialization
	void Start () 
	{
	}

        /// <summary>
        /// Called only from OnApplicationQuit, so the archive opened in Awake stays open for as
        /// long as the application runs.
        /// </summary>
        void closeItDown() {
                clearKAF();
                if (useDBFS) {
                        closeDBFS();
                }
        }

        /// <summary>
        /// Disabling the component clears the loaded clips but leaves the archive open. Only
        /// quitting closes it as well. The cached clip indices are reset, so each clip is loaded
        /// again when it is next asked for.
        /// </summary>
        void OnDisable() {
                clearKAF();
		// The entries and their kafpath and meshType are kept, so kafIndex values that callers
		// hold stay valid. Only the slots are set back to "not tried".
		if ( AnimInfo != null ) {
			for ( int i = 0 ; i < AnimInfo.Length ; i++ ) {
				for ( int j = 0 ; j < (int)KE_ANIMATIONINDEX.KE_MAXANIMATIONS ; j++ ) {
					AnimInfo [ i ].aniIndex [ j ] = -1;
				}
			}
		}
        }

        void OnApplicationQuit() {
                closeItDown();
        }

	/// <summary>
	/// Compares the full name, including ".kaf", using exact string equality. A name that is not in
	/// AniNames returns -1.
	/// </summary>
	int findAniIdx( string inName ) {
			for ( int i = 0 ; i < (int)KE_ANIMATIONINDEX.KE_MAXANIMATIONS ; i++ ) 
			{
				if ( AniNames[i].Equals ( inName ) )
				{
					return i;	
				}
			}
			return -1;
	}

	/// <summary>
	/// Returns the AnimInfo position for kafpath, not the native clip index, and returns -1 only
	/// when aniName is unknown or that clip has already failed to load. A load that fails for the
	/// first time still returns the entry's position, with its slot set to -2. For example, the
	/// first call with folder P and "walk" creates entry 0, sets all 98 slots to -1, loads P +
	/// "walk.kaf" into slot 5, and returns 0.
	/// </summary>
	public int LoadAnimation( int meshType, string kafpath, string aniName )
	{
		// search kafpath for index
		int foundIt = -1;
		// find index in AniNames
		int aniNameIndex = findAniIdx ( aniName + ".kaf");
		if ( aniNameIndex == -1 )
		{
			Debug.LogWarning("Can not find index for [" + aniName + "]");	
			return -1;
		}

		if ( AnimInfo != null ) 
		{
			for ( int i = 0 ; i < AnimInfo.Length ; i++ )
			{
				if ( AnimInfo [ i ].kafpath.Equals ( kafpath ) ) {
					foundIt = i;
					break;
				}
			}
		}
		
		if ( foundIt == -1 )
		{
			// add new anim structure
			if ( AnimInfo == null )
			{
				AnimInfo = new aniInfo_s[1];
			} else 
			{
				// Grows the array by one and copies the existing entries, so entries keep their
				// positions and earlier kafIndex values stay valid.
				aniInfo_s [] tmpInfo = new aniInfo_s[AnimInfo.Length+1];
				for ( int i = 0 ; i < AnimInfo.Length ; i++ )
				{
					tmpInfo[i] = AnimInfo[i];	
				}
				AnimInfo = tmpInfo;
			}			
		}
		
		// An existing entry whose slot already holds a clip returns at once. A slot at -1 falls
		// through to the load, and a slot at -2 is caught further down.
		if ( foundIt > -1 )
		{
			// we already tried
			if ( AnimInfo [ foundIt ].aniIndex [ aniNameIndex ] > -1 )
			{
				return foundIt;
			}
		} else {
			// copy info over
			foundIt = AnimInfo.Length - 1;
			AnimInfo [ foundIt ].meshType = meshType;
			
			AnimInfo [ foundIt ].kafpath = kafpath;
			
			// make array of ints
			AnimInfo [ foundIt ].aniIndex = new int[(int)KE_ANIMATIONINDEX.KE_MAXANIMATIONS];
			
			for ( int i = 0 ; i < (int)KE_ANIMATIONINDEX.KE_MAXANIMATIONS ; i++ ) 
			{
				AnimInfo [ foundIt ].aniIndex [ i ] = -1;	
			}
		}
		
		// A slot at -2 is never loaded again until OnDisable resets the slots.
		if ( AnimInfo [ foundIt ].aniIndex [ aniNameIndex ] == -2 )
		{
			// does not exist
			
			return -1;
		}

		// No separator is added between the parts, so kafpath needs its own trailing one: "x/" +
		// "walk" + ".kaf" gives "x/walk.kaf".
		string fullPath = kafpath + aniName + ".kaf";

		AnimInfo [ foundIt ].aniIndex [ aniNameIndex ] = LoadAni ( fullPath );
		
		// The native -1 result for a failed load is stored as -2, so it is not confused with "not
		// tried".
		if ( AnimInfo [ foundIt ].aniIndex [ aniNameIndex ] == -1 )
		{
			AnimInfo [ foundIt ].aniIndex [ aniNameIndex ] = -2;
		}
		
		return foundIt;
	}
	
	public int getNodeIdx( int meshType, string nodeName )
	{
		return getNodeIDX( meshType, nodeName );
	}
	
	/// <summary>
	/// Negative node indices are ignored. The rotation array stays pinned only while the native
	/// call runs.
	/// </summary>
	public void setDorberaNodeInfo( int meshIndex, int nodeIdx, Quaternion [] rot )
	{
		if ( nodeIdx < 0 )
		{
			return;	
		}
		GCHandle rHandle = GCHandle.Alloc(rot, GCHandleType.Pinned);
		setNodeInfo( meshIndex, nodeIdx, rHandle.AddrOfPinnedObject() );
                rHandle.Free();
	}
	
	public void setDorberaNodeInfoScale(int meshIndex, int nodeIdx, Vector3 [] scale )
	{
		if ( nodeIdx < 0 )
		{
			return;	
		}
		
		GCHandle rHandle = GCHandle.Alloc(scale, GCHandleType.Pinned);
		setNodeInfoScale( meshIndex, nodeIdx, rHandle.AddrOfPinnedObject() );
                rHandle.Free();
	}
	
	/// <summary>
	/// There is no index check here: the pinned position array is passed directly as the base
	/// position.
	/// </summary>
	public void setDorberaNodeBasePos( int meshIndex, Vector3 [] pos )
	{
		GCHandle pHandle = GCHandle.Alloc(pos, GCHandleType.Pinned);
		setNodeBasePos( meshIndex, pHandle.AddrOfPinnedObject() );
                pHandle.Free();
	}
	
	/// <summary>
	/// Uses a one-element array as an output buffer, pins it so the library can write one Vector3
	/// into it, and returns that element.
	/// </summary>
	public Vector3 getDorberaNodeBasePos( int meshIndex )
	{
		Vector3 [] pos = new Vector3[1];
		
		GCHandle pHandle = GCHandle.Alloc(pos, GCHandleType.Pinned);
		getNodeBasePos( meshIndex, pHandle.AddrOfPinnedObject() );
                pHandle.Free();
		
		return pos[0];
	}
	
	/// <summary>
	/// Fills the caller's arrays. For a negative node index it returns early and leaves them
	/// unchanged.
	/// </summary>
	public void getDorberaNodeInfo(int meshIndex, int nodeIdx, Vector3 [] pos, Quaternion [] rot )
	{
		if ( nodeIdx < 0 ) {
			return;	
		}
		GCHandle pHandle = GCHandle.Alloc(pos, GCHandleType.Pinned);
		GCHandle rHandle = GCHandle.Alloc(rot, GCHandleType.Pinned);
		getNodeInfo( meshIndex, nodeIdx, pHandle.AddrOfPinnedObject(), rHandle.AddrOfPinnedObject() );
                pHandle.Free();
                rHandle.Free();
	}
	
	// ragdoll hack
	public void setCurrentNode(int meshType, int meshIndex, int nodeNum, Vector3 [] pos, Quaternion [] rot )
	{
		GCHandle pHandle = GCHandle.Alloc(pos, GCHandleType.Pinned);
		GCHandle rHandle = GCHandle.Alloc(rot, GCHandleType.Pinned);
		setCurrentNodes(meshType, meshIndex, nodeNum, pHandle.AddrOfPinnedObject(), rHandle.AddrOfPinnedObject() );
                pHandle.Free();
                rHandle.Free();
	}
	/// <summary>
	/// Same pinning pattern as setCurrentNode, and again the node number is not checked.
	/// </summary>
	public void setRagDollNode(int meshType, int meshIndex, int nodeNum, Vector3 [] pos, Quaternion [] rot )
	{
		GCHandle pHandle = GCHandle.Alloc(pos, GCHandleType.Pinned);
		GCHandle rHandle = GCHandle.Alloc(rot, GCHandleType.Pinned);
		setRagDollNodes(meshType, meshIndex, nodeNum, pHandle.AddrOfPinnedObject(), rHandle.AddrOfPinnedObject() );
                pHandle.Free();
                rHandle.Free();
	}
	/// <summary>
	/// Passes the caller's vertex and normal buffer pointers through without pinning anything, so
	/// those buffers must already be valid when this is called.
	/// </summary>
	public void updateRagDoll( int meshType, int meshIndex, IntPtr vertHandle, IntPtr normHandle )
	{
		updateRagDollNodes( meshType, meshIndex, vertHandle, normHandle );
	}
}
