/*
 * Checks which krabbit IDs and model types the native store holds after the start screen, demo and
 * tutorial scenes run, reading them through getMaxID, getCurrentID and mType. The intro's key
 * handling is checked by running the game as a separate process.
 */
using System.IO;
using UnityEngine;
using Xunit;

public class SelectScreenTests : GameTest {

	[Fact]
	public void startScreenMakesKriaThenKeepsIt() {
		KrabbitSelect ks = load("StartScreen");
		run(0.1f);
		Assert.Equal(1, getMaxID());
		Assert.Equal(1, getCurrentID());
		Assert.Equal("Kria", mType(1));
		KrabbitSelect.player_s player = slot(ks, 0);
		Assert.Equal(1, player.ID);
		Assert.Equal(new float[]{ 100, 50, 20 }, new float[]{ player.currentHealth, player.currentStam, player.currentMana });
		Inventory inv = find<Inventory>("InventoryCam");
		Assert.Equal(1, inv.krabbitIDs[0]);
		Assert.Equal("Kria", inv.modelTypes[0]);
		// unregistered: no key request, and without a KMF key no model
		Assert.False((bool)field(ks, "keyRequestSent"));
		Assert.Null(player.krabbit);

		// A second load finds Kria already stored and adds no new ID.
		load("StartScreen");
		run(0.1f);
		Assert.Equal(1, getMaxID());
		Assert.Equal("Kria", mType(1));
	}

	[Fact]
	public void emptyStoreGetsKriaAtIdOne() {
		// A store with only a current line and no krabbits: Kria is made at 1 and current moves
		// from 3 to 1.
		File.WriteAllText("krabbits.kdf", "current 3\n");
		load("StartScreen");
		run(0.1f);
		Assert.Equal("Kria", mType(1));
		Assert.Equal(1, getCurrentID());
	}

	[Fact]
	public void introGoesToStartScreenOnAKey() {
		Assert.Contains("scene: StartScreen", start("intro 1", "\n"));
		// With empty input no key arrives, so the intro stays.
		Assert.Contains("scene: intro", start("intro 1", ""));
	}

	[Fact]
	public void introIgnoresKeysForHalfASecond() {
		Assert.Contains("scene: intro", start("intro 0.5", "\n"));
	}

	[Fact]
	public void forestDemoReplacesItsKriaKidThenEnds() {
		load("forest_demo");
		run(0.1f);
		Assert.Equal("KriaKid", mType(1));
		// Loading again replaces KriaKid rather than adding a second ID.
		load("forest_demo");
		run(0.1f);
		Assert.Equal(1, getMaxID());
		Assert.Equal(1, getCurrentID());
		// After 3.2 s in all, the demo moves to StartScreen_demo, which puts Kria back at ID 1.
		run(3.1f);
		Assert.Equal("StartScreen_demo", Application.loadedLevelName);
		Assert.Equal("Kria", mType(1));
	}

	[Fact]
	public void tutorialSavesItsKrabbitAndStartScreenRemovesLockedOnes() {
		load("StartScreen");
		run(0.1f);
		KrabbitSelect ks = load("tutorial");
		ks.isTutorial = true;
		ks.demoKrabbit = new GameObject("Krei");
		run(0.1f);
		Assert.Equal("Krei", mType(2));
		Assert.Equal(2, getCurrentID());

		ks = load("StartScreen");
		ks.isTutorial = true;
		run(0.1f);
		Assert.Equal(0, getMaxID());
	}
}
