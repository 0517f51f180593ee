using System;
using System.Globalization;
using UnityEngine;

// The start: loads the scene named, steps its frames for the seconds given, quits, then prints each object
public class Program {

	public static void Main(string[] args) {
		float seconds = (args.Length > 1) ? float.Parse(args[1], CultureInfo.InvariantCulture) : 1;
		EngineLoop.sceneBuilder = Scenes.build;
		EngineLoop.load((args.Length > 0) ? args[0] : "StartScreen");
		for (int i=0; i<Math.Round(seconds / 0.02f); i++) { EngineLoop.step(); }
		EngineLoop.quit();
		Console.WriteLine("scene: " + Application.loadedLevelName);
		foreach (Transform t in UnityEngine.Object.FindObjectsOfType(typeof(Transform))) {
			Console.WriteLine(t.gameObject.name + " " + t.position);
		}
	}
}
