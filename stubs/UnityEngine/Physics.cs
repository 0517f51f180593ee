// Stand-in for Unity's Physics: there are no colliders, so a line hits nothing.
namespace UnityEngine {
	public class Physics {
		public static bool Linecast(Vector3 start, Vector3 end, out RaycastHit hitInfo, int layerMask) {
			hitInfo = new RaycastHit();
			return false;
		}
	}
}
