// Stand-in for Unity's Quaternion: a rotation, applied to vectors.
namespace UnityEngine {
	public struct Quaternion {
		public float x;
		public float y;
		public float z;
		public float w;

		public Quaternion(float x, float y, float z, float w) { this.x = x; this.y = y; this.z = z; this.w = w; }

		public static Quaternion identity { get { return new Quaternion(0, 0, 0, 1); } }

		// v + 2w(q x v) + 2q x (q x v)
		public static Vector3 operator *(Quaternion q, Vector3 v) {
			Vector3 u = new Vector3(q.x, q.y, q.z);
			Vector3 t = cross(u, v) * 2;
			return v + (t * q.w) + cross(u, t);
		}

		static Vector3 cross(Vector3 a, Vector3 b) { return new Vector3((a.y * b.z) - (a.z * b.y), (a.z * b.x) - (a.x * b.z), (a.x * b.y) - (a.y * b.x)); }
	}
}
