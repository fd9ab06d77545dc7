// Engine stand-in (UnityEngine replacement for running the game on .NET): editor gizmos; holds the colour, draws nothing.
namespace UnityEngine
{
	public static class Gizmos
	{
		public static Color color { get; set; } = Color.white;

		public static void DrawWireCube(Vector3 center, Vector3 size)
		{
		}
	}
}
