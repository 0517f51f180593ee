/*
 * Base for the test classes. Each test starts in a new temporary working folder, so files the game
 * writes there, such as krabbits.kdf, start absent. load resets the engine loop, installs the
 * scene builder and loads a scene. run then advances the scene in fixed 0.02 s steps, and the
 * reflection helpers read and write private fields of what the scene made. start instead runs
 * example.dll as a separate dotnet process and returns its standard output.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;
using UnityEngine;
using Xunit;

// The stand-ins hold process-wide state
[assembly: CollectionBehavior(DisableTestParallelization = true)]

// Each test runs the example's scenes in a fresh folder
public class GameTest {
	[DllImport ("UnityKWAS")] protected static extern int getMaxID();
	[DllImport ("UnityKWAS")] protected static extern int getCurrentID();
	[DllImport ("UnityKWAS")] private static extern void getMType(int id, StringBuilder outStr);

	public GameTest() {
		Directory.SetCurrentDirectory(Directory.CreateTempSubdirectory().FullName);
	}

	protected static KrabbitSelect load(string scene) {
		EngineLoop.reset();
		EngineLoop.sceneBuilder = Scenes.build;
		EngineLoop.load(scene);
		return find<KrabbitSelect>("_PlayerSelect");
	}

	protected static void run(float seconds) {
		// Steps are rounded, not floored: 0.26 s gives 13 steps and 0.1 s gives 5, while anything
		// below 0.01 s gives none.
		for (int i=0; i<Math.Round(seconds / 0.02f); i++) { EngineLoop.step(); }
	}

	protected static T find<T>(string name) where T : Component { return GameObject.Find(name).GetComponent<T>(); }

	protected static string mType(int id) {
		StringBuilder inStr = new StringBuilder(256);
		getMType(id, inStr);
		return inStr.ToString();
	}

	protected static KrabbitSelect.player_s slot(KrabbitSelect ks, int id) { return ((KrabbitSelect.player_s[])field(ks, "mainPlayer"))[id]; }

	protected static object field(object o, string name) { return member(o, name).GetValue(o); }

	protected static void setField(object o, string name, object value) { member(o, name).SetValue(o, value); }

	/// <summary>
	/// Looks up public and non-public instance fields on the object's runtime type; an unknown name
	/// yields null, so field and setField then throw NullReferenceException.
	/// </summary>
	static FieldInfo member(object o, string name) { return o.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public); }

	protected static void near(Vector3 expected, Vector3 actual) { Assert.True((expected - actual).magnitude < 0.001f, expected + " != " + actual); }

	// The start as a user runs it, with keyboard input waiting on standard input or none
	protected static string start(string args, string keys) {
		ProcessStartInfo info = new ProcessStartInfo("dotnet", Path.Combine(AppContext.BaseDirectory, "example.dll") + " " + args);
		info.RedirectStandardInput = true;
		info.RedirectStandardOutput = true;
		Process p = Process.Start(info);
		p.StandardInput.Write(keys);
		// Closing standard input lets the child see the end of input right after the keys, also
		// when keys is empty.
		p.StandardInput.Close();
		// Reading all output before WaitForExit keeps the child from stalling on a full output
		// pipe.
		string output = p.StandardOutput.ReadToEnd();
		p.WaitForExit();
		return output;
	}
}
