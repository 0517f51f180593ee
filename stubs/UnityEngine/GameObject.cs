// Stand-in for Unity's GameObject: a named object of the scene holding its components.
using System;
using System.Collections.Generic;

namespace UnityEngine {
	public class GameObject : Object {
		internal List<Component> components = new List<Component>();
		public Transform transform;
		public string tag = "Untagged";
		public int layer = 0;

		public GameObject(string name) {
			this.name = name;
			transform = new Transform();
			transform.gameObject = this;
			components.Add(transform);
			EngineLoop.scene.Add(this);
		}

		public Camera camera { get { return (Camera)GetComponent(typeof(Camera)); } }

		public static GameObject Find(string name) { return EngineLoop.scene.Find(go => go.name == name); }

		public Component GetComponent(Type type) { return components.Find(c => type.IsInstanceOfType(c)); }

		public T GetComponent<T>() where T : Component { return (T)GetComponent(typeof(T)); }

		public Component AddComponent(Type type) {
			Component c = (Component)Activator.CreateInstance(type);
			c.gameObject = this;
			components.Add(c);
			// Only Awake runs here; Unity also calls OnEnable when the object is active.
			EngineLoop.call(c, "Awake");
			return c;
		}
	}
}
