// Engine stand-in (UnityEngine replacement for running the game on .NET): immediate-mode GUI; holds values, draws nothing.
namespace UnityEngine
{
	public class GUIStyle
	{
		public string name { get; set; }
	}

	public class GUISkin
	{
		private GUIStyle _box = new GUIStyle { name = "box" };

		public GUIStyle box
		{
			get { return _box; }
			set { _box = value; }
		}
	}

	public static class GUI
	{
		public static Color color { get; set; } = Color.white;
		public static GUISkin skin { get; set; } = new GUISkin();

		public static void Box(Rect position, string text)
		{
			EngineHost.GuiLabels.Add(text);
		}

		// No pointer exists here: a button is clicked only when the host presses it (EngineHost.PressGuiButton).
		public static bool Button(Rect position, string text)
		{
			EngineHost.GuiLabels.Add(text);
			return text == EngineHost.s_PressedGuiButton;
		}
	}

	public static class GUILayout
	{
		public static void Label(string text)
		{
			EngineHost.GuiLabels.Add(text);
		}

		public static void BeginArea(Rect screenRect, GUIStyle style)
		{
		}

		public static void EndArea()
		{
		}
	}
}
