// Engine stand-in (UnityEngine replacement for running the game on .NET): scene render settings (values held only).
namespace UnityEngine
{
	public static class RenderSettings
	{
		public static Color ambientLight { get; set; } = new Color(0.2f, 0.2f, 0.2f, 1f);
	}
}
