// Stand-in for Unity's Camera, audio, renderers, materials, textures, TextMesh and Light (the engine can't be had here): they keep their state (a renderer's materials become its own copies on first use, as in Unity), nothing is drawn or heard.
using System.Collections.Generic;

namespace UnityEngine
{
	/// <summary>
	/// These media types only hold state. ScreenPointToRay assumes a fixed 60-degree vertical view
	/// and starts rays at the camera position rather than the near plane. AudioSource.Play only
	/// sets isPlaying, which stays true until Stop because no clip ever ends. PlayOneShot does
	/// nothing.
	/// </summary>
	public sealed class Camera : Behaviour
	{
		public static Camera main { get { foreach (var c in FindObjectsOfType<Camera>()) if (c.en && c.tag == "MainCamera") return c; return null; } }

		public Ray ScreenPointToRay(Vector3 pos)
		{
			float h = Mathf.Tan(30 * Mathf.Deg2Rad), y = (pos.y / Screen.height * 2 - 1) * h, x = (pos.x / Screen.width * 2 - 1) * h * Screen.width / Screen.height;
			return new Ray(transform.position, transform.rotation * new Vector3(x, y, 1));
		}
	}

	public sealed class AudioClip : Object { }

	public sealed class AudioListener : Behaviour
	{
		public static float volume { get; set; } = 1;
	}

	public class AudioSource : Behaviour
	{
		public AudioClip clip { get; set; }
		public float volume { get; set; } = 1;
		public bool loop { get; set; }
		public bool isPlaying { get; private set; }
		public void Play() => isPlaying = true;
		public void Stop() => isPlaying = false;
		public void PlayOneShot(AudioClip clip, float volumeScale = 1) { }
	}

	public class Material : Object
	{
		Dictionary<string, Color> colors = new Dictionary<string, Color>();
		internal override Object Clone() { var m = (Material)base.Clone(); m.colors = new Dictionary<string, Color>(colors); return m; }
		public Color color { get => GetColor("_Color"); set => SetColor("_Color", value); }
		public void SetColor(string name, Color value) => colors[name] = value;
		public Color GetColor(string name) => colors.TryGetValue(name, out var c) ? c : name == "_Color" ? Color.white : default;
	}

	public class Renderer : Component
	{
		Material[] ms = new Material[0];
		[System.NonSerialized] bool own;
		public bool enabled { get; set; } = true;
		public Material material
		{
			get { if (ms.Length == 0) ms = new[] { new Material() }; if (!own) { own = true; for (int i = 0; i < ms.Length; i++) if (ms[i]) { var n = ms[i].name; ms[i] = (Material)ms[i].Clone(); ms[i].name = n + " (Instance)"; } } return ms[0]; }
			set { if (ms.Length == 0) ms = new Material[1]; ms[0] = value; own = true; }
		}
		public Material[] materials { get { _ = material; return (Material[])ms.Clone(); } set { ms = (Material[])value.Clone(); own = true; } }
	}

	public class MeshRenderer : Renderer { }

	public class Texture : Object
	{
		public int width { get; set; }
		public int height { get; set; }
	}

	public sealed class Texture2D : Texture
	{
		public Texture2D(int width, int height) { this.width = width; this.height = height; }
	}

	public sealed class Sprite : Object
	{
		public Texture2D texture { get; }
		public Sprite(Texture2D texture) { this.texture = texture; }
	}

	public class TextAsset : Object
	{
		public string text { get; }
		public TextAsset(string text) { this.text = text; }
	}

	public sealed class TextMesh : Component
	{
		public string text { get; set; } = "";
		public Color color { get; set; } = Color.white;
	}

	public sealed class Light : Behaviour
	{
	}
}
