// Stand-in for Unity's player loop, Time and coroutines (the engine can't be had here): EngineLoop.Step drives the frames.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	/// <summary>
	/// EngineLoop.Step runs frames of a fixed 0.02 seconds, whatever real time passes. Each frame
	/// runs, in order: frameStart, pending Start calls, FixedUpdate, Physics.Simulate, pending
	/// Start calls again, Update, coroutines, due Invoke calls, LateUpdate, due destructions and
	/// Input.EndFrame. A queued scene load then runs after the frame. Unity instead times frames
	/// from the real clock and has more phases.
	/// </summary>
	public static class EngineLoop
	{
		internal static readonly List<GameObject> objects = new List<GameObject>();
		internal static readonly List<MonoBehaviour> scripts = new List<MonoBehaviour>();
		internal static readonly List<Coroutine> routines = new List<Coroutine>();
		internal static readonly List<(MonoBehaviour b, string m, double at)> invokes = new List<(MonoBehaviour, string, double)>();
		internal static readonly List<(Object o, double at)> doomed = new List<(Object, double)>();
		static readonly Dictionary<(Type, string, bool), (MethodInfo, int)> cache = new Dictionary<(Type, string, bool), (MethodInfo, int)>();
		internal static double t;
		internal static int frame;
		internal static bool inStep;
		internal static string nextScene;
		public static event Action frameStart;

		public static void Step(int frames = 1)
		{
			for (int f = 0; f < frames; f++)
			{
				inStep = true;
				try
				{
					Guard(frameStart);
					t = ++frame * 0.02;
					Starts();
					Each("FixedUpdate");
					Guard(() => Physics.Simulate(Time.fixedDeltaTime));
					Starts();
					Each("Update");
					foreach (var c in routines.ToArray()) c.Tick();
					routines.RemoveAll(c => c.done);
					foreach (var i in invokes.ToArray())
						if (i.at <= t + 1e-6 && invokes.Remove(i) && i.b) Send(i.b, i.m, null, false);
					Each("LateUpdate");
					foreach (var d in doomed.ToArray())
						if (d.at <= t + 1e-6 && doomed.Remove(d)) Kill(d.o);
					Input.EndFrame();
				}
				finally { inStep = false; }
				if (nextScene != null) { var s = nextScene; nextScene = null; SceneManagement.SceneManager.Load(s); }
			}
		}

		public static void Reset()
		{
			Clear();
			t = frame = 0;
			nextScene = null;
			Input.Clear();
		}

		public static void MakePrefab(GameObject go)
		{
			go.inScene = false;
			objects.Remove(go);
			foreach (Transform ch in go.transform.children) MakePrefab(ch.gameObject);
		}

		internal static void Clear()
		{
			foreach (var g in objects.ToArray()) if (g.transform.parent == null) Kill(g);
			objects.Clear();
			routines.Clear();
			invokes.Clear();
			doomed.Clear();
		}

		internal static List<GameObject> Live() => objects.FindAll(g => g.live);

		static bool Running(MonoBehaviour b) => !b.destroyed && b.en && b.awoken && b.gameObject.live;
		static void Starts() { foreach (var b in scripts.ToArray()) if (!b.started && Running(b)) { b.started = true; Send(b, "Start", null, false); } }
		static void Each(string m) { foreach (var b in scripts.ToArray()) if (b.started && Running(b)) Send(b, m, null, false); }

		static void Guard(Action a)
		{
			try { a?.Invoke(); }
			catch (Exception e) { Console.WriteLine(e); }
		}

		internal static (MethodInfo mi, int n) Method(Type type, string m, bool arg)
		{
			if (cache.TryGetValue((type, m, arg), out var r)) return r;
			for (var t = type; t != null && t != typeof(MonoBehaviour) && r.Item1 == null; t = t.BaseType)
				foreach (var mi in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					int n = mi.Name == m ? mi.GetParameters().Length : 9;
					if (n <= 1 && (r.Item1 == null || n == 1 == arg)) r = (mi, n);
				}
			return cache[(type, m, arg)] = r;
		}

		internal static bool Send(MonoBehaviour b, string m, object arg, bool hasArg)
		{
			var (mi, n) = Method(b.GetType(), m, hasArg);
			if (mi == null) return false;
			try { if (mi.Invoke(b, n == 0 ? null : new[] { arg }) is IEnumerator e) b.StartCoroutine(e); }
			catch (Exception e) { Console.WriteLine((e as TargetInvocationException)?.InnerException ?? e); }
			return true;
		}

		internal static void Sync(GameObject g)
		{
			foreach (var c in g.components.ToArray())
				if (c is MonoBehaviour b && !b.destroyed)
				{
					bool act = g.live;
					if (act && !b.awoken) { b.awoken = true; Send(b, "Awake", null, false); }
					bool on = act && b.en && b.awoken;
					if (on != b.live) { b.live = on; Send(b, on ? "OnEnable" : "OnDisable", null, false); }
					if (!act) b.StopAllCoroutines();
				}
			foreach (var ch in g.transform.children.ToArray()) Sync(ch.gameObject);
		}

		internal static void Kill(Object o)
		{
			if (!o) return;
			if (o is GameObject g)
			{
				foreach (var ch in g.transform.children.ToArray()) Kill(ch.gameObject);
				foreach (var c in g.components.ToArray()) Gone(c);
				g.destroyed = true;
				objects.Remove(g);
				if (g.transform.parent != null) g.transform.parent = null;
			}
			else if (o is Transform) Debug.LogError("Destroying the transform component is not permitted.");
			else if (o is Component c) { Gone(c); c.gameObject.components.Remove(c); }
			else o.destroyed = true;
		}

		static void Gone(Component c)
		{
			if (c is MonoBehaviour b)
			{
				if (b.live) { b.live = false; Send(b, "OnDisable", null, false); }
				if (b.awoken) Send(b, "OnDestroy", null, false);
				b.StopAllCoroutines();
				scripts.Remove(b);
				invokes.RemoveAll(i => ReferenceEquals(i.b, b));
			}
			c.destroyed = true;
		}
	}

	public class Time
	{
		public static float time => (float)EngineLoop.t;
		/// <summary>
		/// deltaTime is fixed at 0.02 here, the same as fixedDeltaTime, while Unity gives the
		/// measured length of the last frame.
		/// </summary>
		public static float deltaTime => 0.02f;
		public static float fixedDeltaTime => 0.02f;
	}

	public class YieldInstruction { }

	public sealed class WaitForSeconds : YieldInstruction
	{
		internal readonly float s;
		public WaitForSeconds(float seconds) { s = seconds; }
	}

	/// <summary>
	/// This class has no isDone, progress or completion event, unlike Unity's AsyncOperation.
	/// </summary>
	public class AsyncOperation : YieldInstruction { }

	public sealed class Coroutine : YieldInstruction
	{
		internal readonly MonoBehaviour b;
		readonly Stack<IEnumerator> st = new Stack<IEnumerator>();
		object w;
		double until;
		internal bool done;
		internal Coroutine(MonoBehaviour b, IEnumerator e) { this.b = b; st.Push(e); }

		internal void Tick()
		{
			if (done || !b) { done = true; return; }
			// Any yielded value other than WaitForSeconds or an unfinished Coroutine resumes on
			// the next frame, so yielding an AsyncOperation does not wait for it as it does in
			// Unity.
			if (w is WaitForSeconds ? EngineLoop.t + 1e-6 < until : w is Coroutine c && !c.done) return;
			Run();
		}

		internal void Run()
		{
			while (st.Count > 0 && !done)
			{
				var e = st.Peek();
				bool more;
				try { more = e.MoveNext(); }
				catch (Exception x) { Console.WriteLine(x); break; }
				if (!more) { st.Pop(); continue; }
				w = e.Current;
				if (w is IEnumerator n) { st.Push(n); continue; }
				if (w is WaitForSeconds s) until = EngineLoop.t + s.s;
				return;
			}
			done = true;
		}
	}
}
