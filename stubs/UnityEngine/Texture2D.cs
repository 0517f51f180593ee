// Stand-in for Unity's Texture2D.
namespace UnityEngine {
	public class Texture2D : Texture {
	}
}
