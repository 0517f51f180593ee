/*
 * Checks the companion in the "battleZone" scene that Scenes builds: the constructor loads it,
 * calls run(0.1f) and takes the object named "Kria(Clone)" with its AIKrabbitShade orders. Each
 * test moves the clone, a flag or a health value, runs on, and reads orders or placement back.
 * Together they pin down the distances and delays behind following, attacking, flag guarding and
 * the handover of control.
 */
using UnityEngine;
using Xunit;

// The battle level: player at the origin facing +x, enemy at (10, 0, 0), the companion spawned behind the player
public class CompanionTests : GameTest {
	KrabbitSelect ks;
	GameObject clone;
	AIKrabbitShade sk;
	/// <summary>
	/// The player faces +x, so one unit behind it is (-1, 0, 0).
	/// </summary>
	Vector3 behindPlayer = new Vector3(-1, 0, 0);

	public CompanionTests() {
		ks = load("battleZone");
		run(0.1f);
		clone = GameObject.Find("Kria(Clone)");
		sk = clone.GetComponent<AIKrabbitShade>();
	}

	[Fact]
	public void companionSpawnsBehindThePlayer() {
		near(new Vector3(-2, 0, 0), clone.transform.position);
		Assert.Equal("aiPlayer", clone.tag);
		Assert.Equal(15, clone.layer);
		KrabbitAttack ka = clone.GetComponent<KrabbitAttack>();
		Assert.Equal(0, ka.getTeamID());
		Assert.Equal(-5, ka.KrabbitSelect_ID);
		Assert.True(ka.isHenchie);
		Assert.False(ka.isMainPlayer);
		Assert.Equal(25, ka.rangeAttackDist);
		Assert.NotNull(clone.GetComponent<AIPaths>());
		Assert.All(clone.GetComponent<MouseOverObj>().mouseOverText, text => Assert.Equal("Kria", text));
		Assert.Equal(12, clone.GetComponent<MouseOverObj>().mouseOverText.Length);
		Assert.Same(clone.transform, GameObject.Find("flag").transform.parent);
		Camera cam = GameObject.Find("HenchmanCam").camera;
		Assert.Equal(32768, cam.cullingMask);
		Assert.Equal(CameraClearFlags.Depth, cam.clearFlags);
		// The prefab got an AudioListener in Scenes, yet the clone has none while the player
		// lives.
		Assert.Null(clone.GetComponent<AudioListener>());
	}

	[Fact]
	public void companionFollowsThePlayerBeyondFourUnits() {
		ks.setHenchieAttack(false);
		// 3 units from the player is within four, so dest stays zero; at -10 it is 10 units off
		// and is sent behind the player.
		clone.transform.position = new Vector3(-3, 0, 0);
		run(0.5f);
		near(Vector3.zero, sk.dest);
		clone.transform.position = new Vector3(-10, 0, 0);
		run(0.5f);
		near(behindPlayer, sk.dest);
	}

	[Fact]
	public void companionOutOfRangeIsMovedAfterFiveSeconds() {
		// 40 units off: ordered back at once, left in place through 4.5 seconds, and placed behind
		// the player by 6.
		clone.transform.position = new Vector3(0, 0, 40);
		run(0.5f);
		near(behindPlayer, sk.dest);
		run(4);
		near(new Vector3(0, 0, 40), clone.transform.position);
		run(1.5f);
		near(behindPlayer, clone.transform.position);
	}

	[Fact]
	public void companionLogicRunsAtMostEveryFourTenths() {
		ks.setHenchieAttack(false);
		clone.transform.position = new Vector3(-10, 0, 0);
		// After 0.3 seconds dest is still unset; one more tenth and the follow order is there.
		run(0.3f);
		near(Vector3.zero, sk.dest);
		run(0.1f);
		near(behindPlayer, sk.dest);
	}

	[Fact]
	public void companionAttacksTheNearestEnemyAndChoosesAgainAfterSixSeconds() {
		run(0.5f);
		// The enemy is 12 units from the spawn point, inside the range reach of 25, so no move is
		// ordered.
		Assert.Same(GameObject.Find("Enemy").transform, sk.target);
		Assert.True(sk.attackTarget);
		near(Vector3.zero, sk.dest);
		// out of reach as a melee fighter: sent to the enemy, once the target is chosen again
		clone.GetComponent<KrabbitAttack>().isRangeFighter = false;
		run(0.5f);
		near(Vector3.zero, sk.dest);
		run(6);
		near(new Vector3(10, 0, 0), sk.dest);
	}

	[Fact]
	public void companionGuardsAPlantedFlagAndDropsAFarOne() {
		slots flags = find<slots>("Player_Camera");
		flags.flag = new GameObject("banner");
		flags.flag.transform.position = new Vector3(0, 0, 40);
		run(0.5f);
		near(new Vector3(0, 0, 40), sk.dest);
		// A flag 2000 units away is destroyed and slots forgets it.
		flags.flag.transform.position = new Vector3(0, 0, 2000);
		run(0.5f);
		Assert.Null(flags.flag);
		Assert.Null(GameObject.Find("banner"));
	}

	[Fact]
	public void controlPassesToTheCompanionWhenThePlayerDiesAndBack() {
		GameObject player = GameObject.Find("Player");
		KrabbitCamera playerCam = find<KrabbitCamera>("Player_Camera");
		// Health 0 counts as dead, since IsDead tests at or below 0.
		player.GetComponent<KrabbitAttack>().health = 0;
		run(0.5f);
		Assert.True(clone.GetComponent<KrabbitControls>().controllable);
		Assert.False(player.GetComponent<KrabbitControls>().controllable);
		Assert.Same(clone.transform, playerCam.target);
		Assert.Same(clone.transform, find<FadeoutLineOfSight>("Player_Camera").target);
		Assert.False(player.GetComponent<AudioListener>().enabled);
		Assert.True(clone.GetComponent<AudioListener>().enabled);
		Assert.False(sk.enabled);
		Assert.True(player.GetComponent<KWASAnimate>().shieldFX);
		Assert.Contains(player, find<PlayerTracker>("_KWAS_GameObj").ignored.ToArray());

		clone.GetComponent<KrabbitAttack>().health = 0;
		run(0.5f);
		Assert.True(player.GetComponent<KrabbitControls>().controllable);
		Assert.Same(player.transform, playerCam.target);
		Assert.True(player.GetComponent<AudioListener>().enabled);
		Assert.Null(clone.GetComponent<AudioListener>());
		Assert.True(sk.enabled);
	}
}
