// Stand-in for Unity's UnityEngine.Component, Behaviour and MonoBehaviour (the engine can't be had here).
using System.Collections;

namespace UnityEngine
{
	/// <summary>
	/// Component members forward to the owning GameObject, and Invoke and StartCoroutine queue work
	/// on EngineLoop lists that only EngineLoop.Step advances, in place of Unity's native player
	/// loop; enabling a Behaviour runs EngineLoop.Sync, which sends Awake, OnEnable or OnDisable at
	/// once.
	/// </summary>
	public class Component : Object
	{
		public GameObject gameObject { get; internal set; }
		public Transform transform => gameObject.transform;
		public string tag { get => gameObject.tag; set => gameObject.tag = value; }
		public T GetComponent<T>() => gameObject.GetComponent<T>();
		public T GetComponentInChildren<T>(bool includeInactive = false) => gameObject.GetComponentInChildren<T>(includeInactive);
		public T[] GetComponentsInChildren<T>(bool includeInactive = false) => gameObject.GetComponentsInChildren<T>(includeInactive);
		public T GetComponentInParent<T>() => gameObject.GetComponentInParent<T>();
		public void SendMessage(string methodName, SendMessageOptions options) => gameObject.SendMessage(methodName, null, options);
		public void SendMessage(string methodName, object value = null, SendMessageOptions options = SendMessageOptions.RequireReceiver) => gameObject.SendMessage(methodName, value, options);
	}

	public class Behaviour : Component
	{
		internal bool en = true;
		public bool enabled { get => en; set { if (en != value) { en = value; if (gameObject != null) EngineLoop.Sync(gameObject); } } }
	}

	public class MonoBehaviour : Behaviour
	{
		internal bool awoken, started, live;
		public static void print(object message) => Debug.Log(message);

		public void Invoke(string methodName, float time) => EngineLoop.invokes.Add((this, methodName, EngineLoop.t + time));

		public Coroutine StartCoroutine(string methodName)
		{
			var m = EngineLoop.Method(GetType(), methodName, false);
			if (m.mi == null) { Debug.LogError("Coroutine '" + methodName + "' couldn't be started!"); return null; }
			return StartCoroutine((IEnumerator)m.mi.Invoke(this, m.n == 0 ? null : new object[1]));
		}
		public Coroutine StartCoroutine(IEnumerator routine)
		{
			if (!gameObject.live) { Debug.LogError("Coroutine couldn't be started because the the game object '" + name + "' is inactive!"); return null; }
			var c = new Coroutine(this, routine);
			EngineLoop.routines.Add(c);
			c.Run();
			return c;
		}
		public void StopAllCoroutines()
		{
			foreach (var c in EngineLoop.routines) if (ReferenceEquals(c.b, this)) c.done = true;
		}
	}
}
