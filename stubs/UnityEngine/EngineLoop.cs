// Stand-in only, no Unity type: the engine's own loop that Unity runs and scripts never call.
// It loads scenes through the host's scene builder, steps frames, quits and resets for a test.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine {
	public class EngineLoop {
		internal static List<GameObject> scene = new List<GameObject>();
		internal static List<GameObject> kept = new List<GameObject>();
		internal static Dictionary<string, Object> assets = new Dictionary<string, Object>();
		internal static string pendingLevel = null;
		private static HashSet<Component> started = new HashSet<Component>();

		// Places a scene's objects, as the editor would have
		public static Action<string> sceneBuilder;

		// A prefab: kept out of the scene, found by Resources.Load under its path
		public static GameObject prefab(string path, string name) {
			GameObject go = new GameObject(name);
			scene.Remove(go);
			assets[path] = go;
			return go;
		}

		public static void load(string name) {
			foreach (GameObject go in scene.ToArray()) {
				if (!kept.Contains(go)) { Object.Destroy(go); }
			}
			Application.loadedLevelName = name;
			sceneBuilder(name);
		}

		// One frame: Start before a behaviour's first tick, then FixedUpdate, then Update
		public static void step() {
			Time.time += 0.02f;
			List<Behaviour> live = new List<Behaviour>();
			foreach (Object o in Object.FindObjectsOfType(typeof(Behaviour))) { live.Add((Behaviour)o); }
			foreach (string method in new string[]{ "Start", "FixedUpdate", "Update" }) {
				foreach (Behaviour b in live) {
					if ((b) && (b.enabled) && ((method != "Start") || (started.Add(b)))) { call(b, method); }
				}
			}
			if (pendingLevel != null) {
				string level = pendingLevel;
				pendingLevel = null;
				load(level);
			}
		}

		public static void quit() {
			foreach (Object b in Object.FindObjectsOfType(typeof(Behaviour))) { call(b, "OnApplicationQuit"); }
		}

		public static void reset() {
			scene.Clear();
			kept.Clear();
			assets.Clear();
			started.Clear();
			pendingLevel = null;
			Time.time = 0;
			Application.loadedLevelName = "";
			GameSpy.net = new GameSpy();
		}

		internal static void call(object target, string method) {
			MethodInfo m = target.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
			if (m != null) { m.Invoke(target, BindingFlags.DoNotWrapExceptions, null, null, null); }
		}
	}
}
