// Stand-in for Unity's RenderSettings.
namespace UnityEngine {
	public class RenderSettings {
		public static Color ambientLight = new Color(0.2f, 0.2f, 0.2f, 1);
	}
}
