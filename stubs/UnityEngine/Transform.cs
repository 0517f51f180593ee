// Stand-in for Unity's Transform: position and rotation in world space, no scale.
namespace UnityEngine {
	public class Transform : Component {
		public Vector3 position = Vector3.zero;
		public Quaternion rotation = Quaternion.identity;
		public Transform parent;

		public Vector3 TransformPoint(Vector3 point) { return position + (rotation * point); }

		public Vector3 TransformDirection(Vector3 direction) { return rotation * direction; }
	}
}
