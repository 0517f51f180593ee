// Stand-in for Unity's Camera: its settings only, nothing is rendered.
namespace UnityEngine {
	public class Camera : Behaviour {
		public int cullingMask = -1;
		public CameraClearFlags clearFlags = CameraClearFlags.Skybox;
		public float farClipPlane = 1000;
	}
}
