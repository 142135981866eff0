// Stand-in for Unity's PlayerPrefs, JsonUtility, Debug, LayerMask, inspector attributes and UnityEvent (the engine can't be had here).
using System;
using System.Collections.Generic;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace UnityEngine
{
	/// <summary>
	/// PlayerPrefs live only in a static in-memory dictionary, so nothing survives the process.
	/// Debug.LogError prints the same way as Log. JsonUtility.FromJson uses System.Text.Json with
	/// fields included, which also fills public properties that Unity's JsonUtility ignores. The
	/// inspector attributes carry no data.
	/// </summary>
	public sealed class PlayerPrefs
	{
		static readonly Dictionary<string, object> d = new Dictionary<string, object>();
		public static void SetInt(string key, int value) => d[key] = value;
		public static void SetFloat(string key, float value) => d[key] = value;
		public static void SetString(string key, string value) => d[key] = value;
		public static int GetInt(string key, int defaultValue = 0) => d.TryGetValue(key, out var v) && v is int i ? i : defaultValue;
		public static float GetFloat(string key, float defaultValue = 0) => d.TryGetValue(key, out var v) && v is float f ? f : defaultValue;
		public static string GetString(string key, string defaultValue = "") => d.TryGetValue(key, out var v) && v is string s ? s : defaultValue;
		public static bool HasKey(string key) => d.ContainsKey(key);
		public static void DeleteAll() => d.Clear();
	}

	public static class JsonUtility
	{
		static readonly JsonSerializerOptions o = new JsonSerializerOptions { IncludeFields = true, NumberHandling = JsonNumberHandling.AllowReadingFromString };
		public static T FromJson<T>(string json) => JsonSerializer.Deserialize<T>(json, o);
	}

	public class Debug
	{
		public static void Log(object message) => Console.WriteLine(message ?? "Null");
		public static void LogError(object message) => Log(message);
	}

	public struct LayerMask
	{
		static readonly string[] names = { "Default", "TransparentFX", "Ignore Raycast", "", "Water", "UI", "", "", "Ground", "ForceField-on", "ForceField-off", "Player" };
		public int value;
		public static implicit operator int(LayerMask m) => m.value;
		public static implicit operator LayerMask(int v) => new LayerMask { value = v };
		public static int NameToLayer(string layerName) => string.IsNullOrEmpty(layerName) ? -1 : Array.IndexOf(names, layerName);
	}

	[AttributeUsage(AttributeTargets.All, AllowMultiple = true)]
	public class PropertyAttribute : Attribute { }
	public class HeaderAttribute : PropertyAttribute { public HeaderAttribute(string header) { } }
	public class SpaceAttribute : PropertyAttribute { public SpaceAttribute() { } public SpaceAttribute(float height) { } }
	public class RangeAttribute : PropertyAttribute { public RangeAttribute(float min, float max) { } }
	public sealed class SerializeField : Attribute { }
	public sealed class HideInInspector : Attribute { }
	[AttributeUsage(AttributeTargets.Class, AllowMultiple = true, Inherited = true)]
	public sealed class RequireComponent : Attribute
	{
		internal readonly Type type;
		public RequireComponent(Type requiredComponent) { type = requiredComponent; }
	}
}

namespace UnityEngine.Events
{
	public delegate void UnityAction();
	public delegate void UnityAction<T0>(T0 arg0);

	[Serializable]
	public class UnityEvent
	{
		UnityAction a;
		public void AddListener(UnityAction call) => a += call;
		public void Invoke() => a?.Invoke();
	}

	[Serializable]
	public class UnityEvent<T0>
	{
		UnityAction<T0> a;
		public void AddListener(UnityAction<T0> call) => a += call;
		public void Invoke(T0 arg0) => a?.Invoke(arg0);
	}
}
