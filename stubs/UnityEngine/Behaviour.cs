// Stand-in for Unity's Behaviour: a component that can be turned off.
namespace UnityEngine {
	public class Behaviour : Component {
		private bool isEnabled = true;

		public bool enabled {
			get { return isEnabled; }
			set {
				if ((isEnabled) && (!value)) { EngineLoop.call(this, "OnDisable"); }
				isEnabled = value;
			}
		}
	}
}
