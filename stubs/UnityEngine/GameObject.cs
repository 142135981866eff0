// Stand-in for Unity's UnityEngine.GameObject (the engine can't be had here).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	/// <summary>
	/// Each GameObject registers in EngineLoop.objects when it is built, and each activation change
	/// runs EngineLoop.Sync. Find and the tag searches scan only live objects, in creation order.
	/// AddComponent adds any component named by RequireComponent before the new one.
	/// </summary>
	public sealed class GameObject : Object
	{
		internal readonly List<Component> components = new List<Component>();
		internal bool active = true, inScene = true;
		public Transform transform { get; private set; }
		public string tag { get; set; } = "Untagged";
		public int layer { get; set; }
		public bool activeSelf => active;
		public bool activeInHierarchy => !destroyed && active && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);
		internal bool live => inScene && activeInHierarchy;

		public GameObject(string name)
		{
			this.name = name;
			transform = new Transform();
			transform.gameObject = this;
			components.Add(transform);
			EngineLoop.objects.Add(this);
		}

		public void SetActive(bool value) { if (active != value) { active = value; EngineLoop.Sync(this); } }

		internal void Attach(Component c)
		{
			c.gameObject = this;
			components.Add(c);
			if (c is MonoBehaviour b) EngineLoop.scripts.Add(b);
		}

		public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));
		public Component AddComponent(Type type)
		{
			foreach (RequireComponent r in type.GetCustomAttributes(typeof(RequireComponent), true))
				if (GetComponent(r.type) == null) AddComponent(r.type);
			var c = (Component)Activator.CreateInstance(type, true);
			if (c is Transform t)
			{
				var o = transform;
				t.gameObject = this;
				components[0] = transform = t;
				t.parent = o.parent;
				t.localPosition = o.localPosition;
				t.localRotation = o.localRotation;
				t.localScale = o.localScale;
				foreach (var ch in o.children.ToArray()) ch.parent = t;
				o.parent = null;
				return t;
			}
			EmptySerializedLists(c);
			Attach(c);
			EngineLoop.Sync(this);
			return c;
		}

		public T GetComponent<T>() { foreach (var c in components) if (c is T t) return t; return default; }
		public Component GetComponent(Type type) { foreach (var c in components) if (type.IsInstanceOfType(c)) return c; return null; }
		public T GetComponentInChildren<T>(bool includeInactive = false) { var a = GetComponentsInChildren<T>(includeInactive); return a.Length > 0 ? a[0] : default; }
		public T[] GetComponentsInChildren<T>(bool includeInactive = false) { var l = new List<T>(); Collect(this, includeInactive, l); return l.ToArray(); }
		static void Collect<T>(GameObject g, bool inc, List<T> l)
		{
			if (!inc && !g.activeInHierarchy) return;
			foreach (var c in g.components) if (c is T t) l.Add(t);
			foreach (var ch in g.transform.children) Collect(ch.gameObject, inc, l);
		}
		public T GetComponentInParent<T>()
		{
			for (var t = transform; t != null; t = t.parent)
				if (t.gameObject.activeInHierarchy) { var c = t.gameObject.GetComponent<T>(); if (c != null) return c; }
			return default;
		}

		public static GameObject Find(string name) { foreach (var g in EngineLoop.Live()) if (g.name == name) return g; return null; }
		/// <summary>
		/// A tag that is not defined gives null in this stub, unlike Unity, which throws.
		/// </summary>
		public static GameObject FindGameObjectWithTag(string tag) { foreach (var g in EngineLoop.Live()) if (g.tag == tag) return g; return null; }
		public static GameObject[] FindGameObjectsWithTag(string tag) => EngineLoop.Live().FindAll(g => g.tag == tag).ToArray();

		public void SendMessage(string methodName, object value = null, SendMessageOptions options = SendMessageOptions.RequireReceiver)
		{
			if (!live) return;
			bool any = false;
			foreach (var c in components.ToArray())
				if (c is MonoBehaviour b && !b.destroyed) any |= EngineLoop.Send(b, methodName, value, true);
			if (!any && options == SendMessageOptions.RequireReceiver) Debug.LogError("SendMessage " + methodName + " has no receiver!");
		}
	}
}
