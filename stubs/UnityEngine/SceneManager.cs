// Stand-in for Unity's SceneManager, Application, Screen and Cursor (the engine can't be had here).
using System;
using System.Collections.Generic;

namespace UnityEngine.SceneManagement
{
	public struct Scene
	{
		public string name { get; internal set; }
	}

	public class SceneManager
	{
		internal static readonly List<(string name, Action build)> scenes = new List<(string, Action)>();
		internal static string active = "";

		public static void Register(string sceneName, Action build)
		{
			scenes.RemoveAll(s => s.name == sceneName);
			scenes.Add((sceneName, build));
		}
		public static Scene GetActiveScene() => new Scene { name = active };
		/// <summary>
		/// Outside an engine step the scene is rebuilt at once; Unity's LoadScene finishes only in
		/// the next frame.
		/// </summary>
		public static void LoadScene(string sceneName)
		{
			if (!scenes.Exists(s => s.name == sceneName)) Debug.LogError("Scene '" + sceneName + "' couldn't be loaded because it has not been registered.");
			else if (EngineLoop.inStep) EngineLoop.nextScene = sceneName;
			else Load(sceneName);
		}
		internal static void Load(string sceneName)
		{
			EngineLoop.Clear();
			active = sceneName;
			scenes.Find(s => s.name == sceneName).build?.Invoke();
		}
	}
}

namespace UnityEngine
{
	public enum CursorLockMode { None, Locked, Confined }
	public enum CursorMode { Auto, ForceSoftware }

	public class Application
	{
		public static bool isEditor => false;
		public static int loadedLevel => SceneManagement.SceneManager.scenes.FindIndex(s => s.name == SceneManagement.SceneManager.active);
		public static int targetFrameRate { get; set; } = -1;
	}

	public sealed class Screen
	{
		public static int width { get; private set; } = 1920;
		public static int height { get; private set; } = 1080;
		public static Resolution[] resolutions => new[] {
			new Resolution { width = 1024, height = 768 }, new Resolution { width = 1280, height = 720 },
			new Resolution { width = 1600, height = 900 }, new Resolution { width = 1920, height = 1080 } };
		public static void SetResolution(int width, int height, bool fullscreen) { Screen.width = width; Screen.height = height; }
	}

	public class Cursor
	{
		public static bool visible { get; set; } = true;
		public static CursorLockMode lockState { get; set; }
		/// <summary>
		/// SetCursor ignores its arguments in this stub.
		/// </summary>
		public static void SetCursor(Texture2D texture, Vector2 hotspot, CursorMode cursorMode) { }
	}
}
