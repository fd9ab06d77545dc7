// Engine stand-in (UnityEngine replacement for running the game on .NET): data assets (filled from JSON by Resources.Load).
namespace UnityEngine
{
	public class ScriptableObject : Object
	{
	}
}
