// Stand-in for Unity's UnityEngine.Input and KeyCode (the engine can't be had here): the driver sets the state.
using System.Collections.Generic;

namespace UnityEngine
{
	/// <summary>
	/// The driver sets input state through SetKey, SetButton, SetAxis and SetMouseButton, which
	/// Unity lacks. A newly held key reads as down until the next Input.EndFrame. An unset axis or
	/// button reads as 0 or false, where Unity throws for an undefined name.
	/// </summary>
	public enum KeyCode
	{
		None, Backspace, Tab, Return, Escape, Space, Delete,
		Alpha0, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
		A, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
		UpArrow, DownArrow, RightArrow, LeftArrow, LeftShift, RightShift, LeftControl, RightControl, LeftAlt, RightAlt,
		F1, F2, F3, F4, Mouse0, Mouse1, Mouse2
	}

	public class Input
	{
		static readonly HashSet<KeyCode> keys = new HashSet<KeyCode>(), down = new HashSet<KeyCode>();
		static readonly HashSet<string> buttons = new HashSet<string>();
		static readonly Dictionary<string, float> axes = new Dictionary<string, float>();
		public static Vector3 mousePosition { get; set; }

		public static void SetKey(KeyCode k, bool held) { if (!held) keys.Remove(k); else if (keys.Add(k)) down.Add(k); }
		public static void SetButton(string name, bool held) { if (held) buttons.Add(name); else buttons.Remove(name); }
		public static void SetAxis(string name, float value) => axes[name] = value;
		public static void SetMouseButton(int button, bool held) => SetKey(KeyCode.Mouse0 + button, held);

		public static bool GetKey(KeyCode key) => keys.Contains(key);
		public static bool GetKeyDown(KeyCode key) => down.Contains(key);
		public static bool GetMouseButtonDown(int button) => down.Contains(KeyCode.Mouse0 + button);
		public static bool GetButton(string buttonName) => buttons.Contains(buttonName);
		public static float GetAxisRaw(string axisName) => axes.TryGetValue(axisName, out var v) ? v : 0;
		public static bool anyKey => keys.Count + buttons.Count > 0;

		internal static void EndFrame() => down.Clear();
		internal static void Clear() { keys.Clear(); buttons.Clear(); axes.Clear(); EndFrame(); mousePosition = Vector3.zero; }
	}
}
