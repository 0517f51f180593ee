// Stand-in for Unity's Time: seconds since the start, moved on by EngineLoop.
namespace UnityEngine {
	public class Time {
		public static float time { get; internal set; }
	}
}
