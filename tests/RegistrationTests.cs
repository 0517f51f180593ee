/*
 * Drives KrabbitSelect's registration and key request steps by setting its private flags through
 * reflection and sending messages over GameSpy.net, then checks the flags after each engine step.
 * The other tests cover save points, resource loading and per-slot cameras.
 */
using System.IO;
using System.Reflection;
using UnityEngine;
using Xunit;

public class RegistrationTests : GameTest {

	[Fact]
	public void keyServerRefusalsAreHandled() {
		KrabbitSelect ks = load("StartScreen");
		run(0.02f);
		loadingScreen ls = find<loadingScreen>("_stuff");
		ls.Enabled = true;
		// the registration prompt sends a registration
		GameSpy.net.send("register|0123456789AB");
		setField(ks, "registerSent", true);
		// replies wait while an httpM object exists
		ks.httpM = (httpMulti)new GameObject("http").AddComponent(typeof(httpMulti));
		run(0.02f);
		Assert.True((bool)field(ks, "registerSent"));
		// Clearing httpM lets the next step take the server's refusal of the sent serial.
		ks.httpM = null;
		run(0.02f);
		Assert.Equal("This serial is not valid.", field(ks, "reg_error"));
		Assert.False(ls.Enabled);
		Assert.True((bool)field(ks, "registerKrabbit"));
		Assert.False((bool)field(ks, "registerSent"));

		// a key request starts with the UID, refused by a server message
		setField(ks, "lastID", 5);
		typeof(KrabbitSelect).GetMethod("sendKeyRequest", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(ks, null);
		// sendKeyRequest sets connected at once, before any step runs.
		Assert.True((bool)field(ks, "connected"));
		run(0.02f);
		Assert.False((bool)field(ks, "keyRequestSent"));
		Assert.False((bool)field(ks, "hasUID"));
		// nothing pending: connection and lastID reset
		Assert.False((bool)field(ks, "connected"));
		Assert.Equal(-1, field(ks, "lastID"));
		Assert.False((bool)field(ks, "kmfFirstTime"));
	}

	[Fact]
	public void savePointSavesTheGameOutsideTheMenus() {
		KrabbitSelect ks = load("battleZone");
		run(0.02f);
		ks.globalLevelToLoad = "battleZone";
		ks.saveGameTimer = 9;
		ks.savePoint("bridge");
		// Saving in a play level resets saveGameTimer to 0 and writes the spawn point and level to
		// krabbits.kdf.
		Assert.Equal(0, ks.saveGameTimer);
		Assert.Contains("game bridge battleZone", File.ReadAllText("krabbits.kdf"));
		ks.globalLevelToLoad = "StartScreen";
		// With the menu scene as the level to load, only the spawn point changes and the file
		// keeps the bridge entry.
		ks.savePoint("gate");
		Assert.Equal("gate", ks.globalSpawnPoint);
		Assert.Contains("game bridge battleZone", File.ReadAllText("krabbits.kdf"));
	}

	[Fact]
	public void loadResourceInitsFirst() {
		KrabbitSelect ks = load("StartScreen");
		Assert.Equal("Kria", ks.LoadResource("_selectKrabbit", "Kria", typeof(GameObject)).name);
		// LoadResource runs before any step yet still does the first-run setup, so the store
		// already holds ID 1.
		Assert.Equal(1, getMaxID());
		Assert.Null(ks.LoadResource("_selectKrabbit", "Ogre", typeof(GameObject)));
	}

	[Fact]
	public void playerSlotsTakeAndClearKrabbits() {
		KrabbitSelect ks = load("StartScreen");
		GameObject avatar = new GameObject("Avatar");
		Camera cam = (Camera)avatar.AddComponent(typeof(Camera));
		AvatarHudCam ahc = (AvatarHudCam)avatar.AddComponent(typeof(AvatarHudCam));
		ks.setTempSpawn(2, avatar);
		Assert.Same(cam, ks.getAVCam(2));
		Assert.Same(ahc, ks.getAHC(2));
		// A slot never given an avatar returns null for both.
		Assert.Null(ks.getAVCam(3));
		Assert.Null(ks.getAHC(3));
		ks.clearTempSpawn(2);
		Assert.Null(ks.getAVCam(2));
		Assert.Null(ks.getAHC(2));
	}
}
