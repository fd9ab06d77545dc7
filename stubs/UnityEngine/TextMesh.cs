// Engine stand-in (UnityEngine replacement for running the game on .NET): text meshes (text and style are kept; the layout gives the renderer its bounds).
namespace UnityEngine
{
	// Laid out as a fixed-pitch block centred on the transform: each line is characterSize high
	// and each character half as wide; empty text has no size.
	public class TextMesh : Component
	{
		public string text { get; set; } = string.Empty;
		public Color color { get; set; } = Color.white;
		public float characterSize { get; set; } = 1f;
		public Font font { get; set; }

		internal void LocalBox(out Vector3 center, out Vector3 size)
		{
			center = Vector3.zero;
			if (string.IsNullOrEmpty(text))
			{
				size = Vector3.zero;
				return;
			}
			string[] lines = text.Replace("\r", string.Empty).Split('\n');
			int longest = 0;
			foreach (string line in lines)
			{
				longest = Mathf.Max(longest, line.Length);
			}
			size = new Vector3(longest * characterSize * 0.5f, lines.Length * characterSize, 0f);
		}
	}
}
