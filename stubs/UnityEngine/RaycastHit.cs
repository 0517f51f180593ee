// Stand-in for Unity's RaycastHit.
namespace UnityEngine {
	public struct RaycastHit {
		public Vector3 point;
	}
}
