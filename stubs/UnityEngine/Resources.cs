// Stand-in for Unity's Resources: the assets that the host registered under a path.
using System;

namespace UnityEngine {
	public class Resources {
		public static Object Load(string path, Type type) {
			Object asset;
			if ((EngineLoop.assets.TryGetValue(path, out asset)) && (type.IsInstanceOfType(asset))) { return asset; }
			return null;
		}
	}
}
