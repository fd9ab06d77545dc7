// Engine stand-in (UnityEngine replacement for running the game on .NET): quality settings (values held only).
namespace UnityEngine
{
	public static class QualitySettings
	{
		// Multisample count: 0, 2, 4 or 8.
		public static int antiAliasing { get; set; }
	}
}
