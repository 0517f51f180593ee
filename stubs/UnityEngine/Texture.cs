// Stand-in for Unity's Texture.
namespace UnityEngine {
	public class Texture : Object {
	}
}
