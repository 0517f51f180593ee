// Stand-in for Unity's UnityEngine.Object: names, cloning, destruction and the scene's object lists.
using System;
using System.Collections.Generic;

namespace UnityEngine {
	public class Object {
		public string name = "";
		internal bool destroyed = false;

		public static Object Instantiate(Object original) {
			// Only a GameObject clones here; any other Object throws InvalidCastException, unlike
			// Unity, which also clones components and assets.
			GameObject source = (GameObject)original;
			return Instantiate(original, source.transform.position, source.transform.rotation);
		}

		// Clones a GameObject with copies of its components, then wakes them
		public static Object Instantiate(Object original, Vector3 position, Quaternion rotation) {
			GameObject source = (GameObject)original;
			GameObject clone = new GameObject(source.name + "(Clone)");
			clone.tag = source.tag;
			clone.layer = source.layer;
			clone.transform.position = position;
			clone.transform.rotation = rotation;
			foreach (Component c in source.components) {
				if (c is Transform) { continue; }
				Component copy = (Component)c.MemberwiseClone();
				copy.gameObject = clone;
				clone.components.Add(copy);
			}
			foreach (Component c in clone.components.ToArray()) { EngineLoop.call(c, "Awake"); }
			return clone;
		}

		public static void Destroy(Object o) {
			if (!o) { return; }
			// Destruction is immediate in this stub, while Unity delays it until after the current
			// Update loop.
			o.destroyed = true;
			if (o is Component c) { c.gameObject.components.Remove(c); }
			if (o is GameObject go) {
				foreach (Component part in go.components) { part.destroyed = true; }
				EngineLoop.scene.Remove(go);
			}
		}

		// Keeps the object, or the component's object, when another scene loads
		public static void DontDestroyOnLoad(Object o) {
			EngineLoop.kept.Add((o is Component c) ? c.gameObject : (GameObject)o);
		}

		public static Object[] FindObjectsOfType(Type type) {
			List<Object> found = new List<Object>();
			foreach (GameObject go in EngineLoop.scene) {
				found.AddRange(go.components.FindAll(c => type.IsInstanceOfType(c)));
			}
			return found.ToArray();
		}

		// A destroyed object counts as null
		public static implicit operator bool(Object o) { return ((!(o is null)) && (!o.destroyed)); }
		public static bool operator ==(Object a, Object b) { return (((bool)a) || ((bool)b)) ? ReferenceEquals(a, b) : true; }
		public static bool operator !=(Object a, Object b) { return !(a == b); }
	}
}
