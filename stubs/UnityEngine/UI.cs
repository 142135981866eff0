// Stand-in for Unity's UnityEngine.UI Text and InputField (the engine can't be had here): a text each, nothing drawn.
namespace UnityEngine.UI
{
	public class Text : Behaviour
	{
		public string text { get; set; } = "";
	}

	public class InputField : Behaviour
	{
		public string text { get; set; } = "";
	}
}
