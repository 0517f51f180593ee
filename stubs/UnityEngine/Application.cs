// Stand-in for Unity's Application: scene loading, carried out by EngineLoop at the end of the frame.
namespace UnityEngine {
	public class Application {
		public static string loadedLevelName { get; internal set; } = "";

		public static void LoadLevel(string name) { EngineLoop.pendingLevel = name; }
	}
}
