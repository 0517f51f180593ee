// Stand-in for Unity's Material: its texture and colour, nothing is rendered.
namespace UnityEngine {
	public class Material : Object {
		public Texture mainTexture;
		public Color color;
	}
}
