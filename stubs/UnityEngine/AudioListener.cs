// Stand-in for Unity's AudioListener: no audio is played.
namespace UnityEngine {
	public class AudioListener : Behaviour {
	}
}
