// Stand-in for Unity's UnityEngine.Object (the engine can't be had here): destroyed-equals-null, Instantiate, Destroy, Find.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	public enum SendMessageOptions { RequireReceiver, DontRequireReceiver }

	public class Object
	{
		string n = "";
		internal bool destroyed;
		public string name
		{
			get => this is Component c && c.gameObject != null ? c.gameObject.name : n;
			set { if (this is Component c && c.gameObject != null) c.gameObject.name = value; else n = value; }
		}
		public static implicit operator bool(Object o) => (object)o != null && !o.destroyed;
		public static bool operator ==(Object a, Object b) { bool x = !a, y = !b; return x || y ? x && y : ReferenceEquals(a, b); }
		public static bool operator !=(Object a, Object b) => !(a == b);
		public override bool Equals(object o) => o is Object x ? this == x : o == null && !this;
		public override int GetHashCode() => base.GetHashCode();
		internal virtual Object Clone() => (Object)MemberwiseClone();
		public override string ToString() => destroyed ? "null" : name + " (" + GetType().FullName + ")";

		public static void Destroy(Object obj, float t = 0)
		{
			if (!obj) return;
			// Outside an engine step and with no delay, this stub destroys at once, whereas Unity
			// always waits until the end of the current frame.
			if (t > 0 || EngineLoop.inStep) EngineLoop.doomed.Add((obj, EngineLoop.t + t));
			else EngineLoop.Kill(obj);
		}

		public static T FindObjectOfType<T>() where T : Object { var a = FindObjectsOfType<T>(); return a.Length > 0 ? a[0] : null; }
		public static T[] FindObjectsOfType<T>() where T : Object
		{
			var l = new List<T>();
			foreach (var g in EngineLoop.Live()) foreach (var c in g.components) if (c is T x && !c.destroyed) l.Add(x);
			return l.ToArray();
		}

		public static T Instantiate<T>(T original) where T : Object => (T)Copy(original, null, default);
		public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object => (T)Copy(original, position, rotation);

		static Object Copy(Object o, Vector3? pos, Quaternion rot)
		{
			if (!o) throw new ArgumentException("The Object you want to instantiate is null.");
			var g = o as GameObject ?? (o as Component)?.gameObject;
			// An Object with no GameObject, such as a ScriptableObject, is copied with
			// MemberwiseClone, so its lists and arrays stay shared with the original; Unity gives
			// the copy new ones built from its serialized fields.
			if (g == null) { var c = o.Clone(); c.n = o.name + "(Clone)"; return c; }
			var map = new Dictionary<Object, Object>(ReferenceEqualityComparer.Instance);
			var r = Make(g, null, map);
			r.name = g.name + "(Clone)";
			r.transform.localPosition = pos ?? g.transform.position;
			r.transform.localRotation = pos.HasValue ? rot : g.transform.rotation;
			r.transform.localScale = g.transform.localScale;
			foreach (var kv in map)
				if (kv.Key is GameObject s) ((GameObject)kv.Value).active = s.active;
				else if (!(kv.Key is Transform))
				{
					CopyFields(kv.Key, kv.Value, map);
					if (kv.Key is Behaviour b) ((Behaviour)kv.Value).en = b.en;
				}
			EngineLoop.Sync(r);
			return map[o];
		}

		static GameObject Make(GameObject g, Transform parent, Dictionary<Object, Object> map)
		{
			var c = new GameObject(g.name) { tag = g.tag, layer = g.layer, active = false };
			if (g.transform.GetType() != typeof(Transform)) c.AddComponent(g.transform.GetType());
			map[g] = c;
			map[g.transform] = c.transform;
			if (parent != null)
			{
				c.transform.SetParent(parent);
				c.transform.localPosition = g.transform.localPosition;
				c.transform.localRotation = g.transform.localRotation;
				c.transform.localScale = g.transform.localScale;
			}
			foreach (var k in g.components)
				if (!(k is Transform)) { var x = (Component)Activator.CreateInstance(k.GetType(), true); c.Attach(x); map[k] = x; }
			foreach (var ch in g.transform.children.ToArray()) Make(ch.gameObject, c.transform, map);
			return c;
		}

		static readonly object skip = new object();
		static readonly Assembly engine = typeof(Object).Assembly;

		static IEnumerable<FieldInfo> Serialized(Type type)
		{
			for (var t = type; t != typeof(object) && t != typeof(Object) && t != typeof(Component) && t != typeof(Behaviour) && t != typeof(MonoBehaviour); t = t.BaseType)
				foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
					if (!f.IsInitOnly && !f.IsDefined(typeof(NonSerializedAttribute)) && (f.IsPublic || t.Assembly == engine || f.IsDefined(typeof(SerializeField)))) yield return f;
		}

		internal static void EmptySerializedLists(Component c)
		{
			if (c.GetType().Assembly == engine) return;
			foreach (var f in Serialized(c.GetType()))
				if (f.GetValue(c) == null && (f.FieldType.IsArray || f.FieldType.IsGenericType && f.FieldType.GetGenericTypeDefinition() == typeof(List<>)))
					f.SetValue(c, f.FieldType.IsArray ? Array.CreateInstance(f.FieldType.GetElementType(), 0) : Activator.CreateInstance(f.FieldType));
		}

		static void CopyFields(object s, object d, Dictionary<Object, Object> map)
		{
				foreach (var f in Serialized(s.GetType()))
				{
					var v = f.GetValue(s);
					v = v == null ? (typeof(Object).IsAssignableFrom(f.FieldType) || f.FieldType == typeof(string) ? null : skip) : Val(v, map);
					if (v != skip) f.SetValue(d, v);
				}
		}

		static object Val(object v, Dictionary<Object, Object> map)
		{
			if (v == null) return null;
			var t = v.GetType();
			if (v is string || t.IsValueType) return v;
			if (v is Object o) return map.TryGetValue(o, out var m) ? m : o;
			if (v is Array a)
			{
				var r = Array.CreateInstance(t.GetElementType(), a.Length);
				for (int i = 0; i < a.Length; i++) { var x = Val(a.GetValue(i), map); if (x != skip) r.SetValue(x, i); }
				return r;
			}
			if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
			{
				var r = (IList)Activator.CreateInstance(t);
				foreach (var x in (IList)v) { var y = Val(x, map); r.Add(y == skip ? null : y); }
				return r;
			}
			if (t.IsDefined(typeof(SerializableAttribute), false) && !(v is Delegate) && t.Assembly != typeof(object).Assembly)
			{
				var r = Activator.CreateInstance(t, true);
				CopyFields(v, r, map);
				return r;
			}
			return skip;
		}
	}

	public class ScriptableObject : Object
	{
		/// <summary>
		/// Only the constructor runs here; Unity's CreateInstance also calls Awake and OnEnable.
		/// </summary>
		public static T CreateInstance<T>() where T : ScriptableObject => (T)Activator.CreateInstance(typeof(T), true);
	}
}
