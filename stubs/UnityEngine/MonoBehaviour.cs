// Stand-in for Unity's MonoBehaviour: the base of the game's scripts.
namespace UnityEngine {
	public class MonoBehaviour : Behaviour {
	}
}
