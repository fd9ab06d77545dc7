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
		}

		// No pointer exists here, so a button is never clicked.
		public static bool Button(Rect position, string text)
		{
			return false;
		}
	}

	public static class GUILayout
	{
		public static void Label(string text)
		{
		}

		public static void BeginArea(Rect screenRect, GUIStyle style)
		{
		}

		public static void EndArea()
		{
		}
	}
}
