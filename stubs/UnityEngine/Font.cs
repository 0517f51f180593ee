// Stand-in for Unity's Font.
namespace UnityEngine {
	public class Font : Object {
	}
}
