/*
 * Tests the animation engine found on _KWAS_GameObj after a scene loads: opening and closing its
 * archive, the per-path clip table, clip timing, node poses and ragdoll updates, and the shared
 * material cache. rootInstance gives most tests a kria instance already set to the root clip.
 * frame and end receive the out values of AniMesh and ForceAniMesh and are read after each call.
 */
using System;
using UnityEngine;
using Xunit;

// The animation engine on the stand-in archive: kria.kmf (nodes root spine head lhand rhand), root.kaf
// (60 frames, triggers 15 and 45) and walk.kaf; teella.kmf has no clips
public class KWASEngineTests : GameTest {
	const string kria = "chars/kria/";
	const KWASEngine.KE_ANIMATIONINDEX root = KWASEngine.KE_ANIMATIONINDEX.KE_root;
	/// <summary>
	/// Both start at -7 so a call that leaves its outputs alone can be told from one that writes
	/// them; xUnit makes a new instance for each test, so every test starts from -7.
	/// </summary>
	int frame = -7;
	int end = -7;

	static KWASEngine engine(string scene) {
		load(scene);
		return find<KWASEngine>("_KWAS_GameObj");
	}

	// A new kria mesh instance playing the root clip
	static int rootInstance(KWASEngine ke, out int meshType) {
		meshType = ke.loadKMF(kria + "kria.kmf");
		int meshIndex = ke.getMeshIndex(meshType);
		// LoadAnimation's result is the clip table slot for this folder, which setAnimation takes
		// as its clip.
		ke.setAnimation(meshIndex, ke.LoadAnimation(meshType, kria, "root"), root, 0, false, 0);
		return meshIndex;
	}

	[Fact]
	public void archiveOpensForTheModeAndClosesOnQuit() {
		KWASEngine ke = engine("StartScreen");
		int meshType;
		int meshIndex = rootInstance(ke, out meshType);
		Assert.True(ke.AniMesh(meshType, meshIndex, IntPtr.Zero, IntPtr.Zero, ref frame, ref end));
		// disabled: the clips are cleared, the archive stays open
		ke.enabled = false;
		Assert.False(ke.AniMesh(meshType, meshIndex, IntPtr.Zero, IntPtr.Zero, ref frame, ref end));
		// The same mesh type comes back instead of a new one, showing the archive stayed open
		// while the engine was disabled.
		Assert.Equal(meshType, ke.loadKMF(kria + "kria.kmf"));
		// enabled again: the clip is loaded anew when it is asked for
		ke.enabled = true;
		ke.setAnimation(meshIndex, 0, root, 0, false, 0);
		Assert.True(ke.AniMesh(meshType, meshIndex, IntPtr.Zero, IntPtr.Zero, ref frame, ref end));
		EngineLoop.quit();
		Assert.Equal(-1, ke.loadKMF(kria + "kria.kmf"));
		// demo mode opens stuff_demo.kdf, which is not shipped
		Assert.Equal(-1, engine("StartScreen_demo").loadKMF(kria + "kria.kmf"));
	}

	[Fact]
	public void clipTableGrowsPerPathAndMarksMissingClips() {
		KWASEngine ke = engine("StartScreen");
		int meshType = ke.loadKMF(kria + "kria.kmf");
		// Slots are handed out per folder path: kria's walk takes 0, a clip absent from the
		// archive gives -1 and takes no slot, and teella's folder then takes 1.
		Assert.Equal(0, ke.LoadAnimation(meshType, kria, "walk"));
		Assert.Equal(-1, ke.LoadAnimation(meshType, kria, "dance"));
		Assert.Equal(1, ke.LoadAnimation(meshType, "chars/teella/", "walk"));
		// missing from the archive: marked, never asked for again
		Assert.Equal(-1, ke.LoadAnimation(meshType, "chars/teella/", "walk"));
		Assert.False(ke.hasAnimation(1, root));
		Assert.True(ke.hasAnimation(0, KWASEngine.KE_ANIMATIONINDEX.KE_walk));
		// Clip slot 2 does not exist; the call only has to return without throwing.
		ke.setAnimation(0, 2, root, 0, false, 0);
		// root loads on first use
		int meshIndex = ke.getMeshIndex(meshType);
		ke.setAnimation(meshIndex, 0, root, 0, false, 0);
		Assert.True(ke.AniMesh(meshType, meshIndex, IntPtr.Zero, IntPtr.Zero, ref frame, ref end));
		// end is the last frame index, 59 for the 60-frame root clip.
		Assert.Equal(59, end);
	}

	[Fact]
	public void clipPlaysFromTimeAtItsSpeedAndDirection() {
		KWASEngine ke = engine("StartScreen");
		int meshType;
		int meshIndex = rootInstance(ke, out meshType);
		Assert.False(ke.AniMesh(meshType, -1, IntPtr.Zero, IntPtr.Zero, ref frame, ref end));
		Assert.Equal(-7, frame);
		// The values fit 30 frames per second: 60 frames last 2 s and trigger frame 15 falls at
		// 0.5 s.
		Assert.Equal(2, ke.getAnimationDuration(meshIndex));
		Assert.Equal(2, ke.getTriggerCount(meshIndex));
		Assert.Equal(45, ke.getTriggerKeyFrame(meshIndex, 1));
		Assert.Equal(0.5f, ke.getTriggerTime(meshIndex, 0));

		ke.AniMesh(meshType, meshIndex, IntPtr.Zero, IntPtr.Zero, ref frame, ref end);
		run(0.26f);
		Assert.True(ke.AniMesh(meshType, meshIndex, IntPtr.Zero, IntPtr.Zero, ref frame, ref end));
		// 13 steps of 0.02 s make 0.26 s, which is 7.8 frames at 30 per second, truncated to 7.
		Assert.Equal(7, frame);
		Assert.Equal(59, end);

		ke.setAnimationSpeed(meshIndex, 2);
		Assert.Equal(2, ke.getAnimationSpeed(meshIndex));
		ke.playAnimationForward(meshIndex, false);
		ke.setFrame(meshIndex, 30);
		run(0.26f);
		ke.AniMesh(meshType, meshIndex, IntPtr.Zero, IntPtr.Zero, ref frame, ref end);
		// At speed 2 going backwards from frame 30, 0.26 s covers 15.6 frames: 30 - 15.6 = 14.4,
		// truncated to 14.
		Assert.Equal(14, frame);
		Assert.True(ke.ForceAniMesh(meshType, meshIndex, IntPtr.Zero, IntPtr.Zero, ref frame, ref end, 0.5f));
		// The value fits another 0.5 s at the same speed and direction: 30 more frames back from
		// 14.4 wraps past 0 to 44.4 in the 60-frame clip.
		Assert.Equal(44, frame);
		// an instance with no clip: ForceAniMesh fails and still writes its outputs
		Assert.False(ke.ForceAniMesh(meshType, ke.getMeshIndex(meshType), IntPtr.Zero, IntPtr.Zero, ref frame, ref end, 0));
		Assert.Equal(0, frame);
	}

	[Fact]
	public void nodesTakeTheirPoseAndTheRagdollsOnUpdate() {
		KWASEngine ke = engine("StartScreen");
		int meshType;
		int meshIndex = rootInstance(ke, out meshType);
		int head = ke.getNodeIdx(meshType, "head");
		// Nodes are indexed in the archive's order, so head is 2 after root and spine; an unknown
		// name gives -1.
		Assert.Equal(2, head);
		Assert.Equal(-1, ke.getNodeIdx(meshType, "tail"));
		ke.setDorberaNodeBasePos(meshIndex, new Vector3[]{ new Vector3(1, 2, 3) });
		near(new Vector3(1, 2, 3), ke.getDorberaNodeBasePos(meshIndex));

		Vector3[] pos = { new Vector3(9, 9, 9) };
		Quaternion[] rot = { Quaternion.identity };
		// Node -1 leaves the output arrays untouched, so pos keeps its 9s.
		ke.getDorberaNodeInfo(meshIndex, -1, pos, rot);
		near(new Vector3(9, 9, 9), pos[0]);
		ke.setDorberaNodeInfo(meshIndex, head, new Quaternion[]{ new Quaternion(0, 1, 0, 0) });
		ke.setRagDollNode(meshType, meshIndex, head, new Vector3[]{ new Vector3(0, 5, 0) }, new Quaternion[]{ new Quaternion(1, 0, 0, 0) });
		// setRagDollNode only stores the ragdoll pose: until updateRagDoll runs, the head keeps a
		// zero position and the rotation set by setDorberaNodeInfo.
		ke.getDorberaNodeInfo(meshIndex, head, pos, rot);
		near(Vector3.zero, pos[0]);
		Assert.Equal(1, rot[0].y);
		ke.updateRagDoll(meshType, meshIndex, IntPtr.Zero, IntPtr.Zero);
		ke.getDorberaNodeInfo(meshIndex, head, pos, rot);
		// After updateRagDoll the stored ragdoll position and rotation replace the node's pose.
		near(new Vector3(0, 5, 0), pos[0]);
		Assert.Equal(1, rot[0].x);
	}

	[Fact]
	public void sharedMaterialsAreKeptUntilTheirTextureIsLost() {
		KWASEngine ke = engine("StartScreen");
		Material[] mats = { new Material() };
		mats[0].mainTexture = new Texture2D();
		int count;
		Vector2[] uvs;
		int[][] indicies;
		ke.clrAddToShared("kria");
		ke.clrSetSharedWeapon("kria", mats);
		ke.clrSetSharedWeaponInfo("kria", 2, new Vector2[4], null);
		ke.clrSetSharedInfo("kria", 3, new Vector2[5], null);
		// Weapon materials and info alone leave the entry in progress; clrSetShared with the body
		// materials completes it.
		Assert.True(ke.clrIsSharedInProgress("kria"));
		ke.clrSetShared("kria", mats);
		Assert.False(ke.clrIsSharedInProgress("kria"));
		// The getters return the very array that was stored.
		Assert.Same(mats, ke.clrGetSharedMaterials("kria"));
		Assert.Same(mats, ke.clrGetSharedWeaponMaterials("kria"));
		ke.clrGetSharedWeaponInfo("kria", out count, out uvs, out indicies);
		Assert.Equal(2, count);
		ke.clrGetSharedInfo("kria", out count, out uvs, out indicies);
		Assert.Equal(5, uvs.Length);
		// A name never added gives a zero count and null arrays rather than an error.
		ke.clrGetSharedInfo("ogre", out count, out uvs, out indicies);
		Assert.Equal(0, count);
		Assert.Null(uvs);

		UnityEngine.Object.Destroy(mats[0].mainTexture);
		// Once the texture of a stored material is destroyed, both material getters report the
		// entry as gone.
		Assert.Null(ke.clrGetSharedMaterials("kria"));
		Assert.Null(ke.clrGetSharedWeaponMaterials("kria"));
	}

	[Fact]
	public void companionPlaysTheRootClip() {
		KWASEngine ke = engine("battleZone");
		// Five steps let battleZone spawn its Kria companion before the engine is queried.
		run(0.1f);
		KWASAnimate kwas = GameObject.Find("Kria(Clone)").GetComponent<KWASAnimate>();
		Assert.True(ke.AniMesh(kwas.meshType, kwas.meshIndex, IntPtr.Zero, IntPtr.Zero, ref frame, ref end));
		Assert.Equal(59, end);
	}
}
