// Engine stand-in (UnityEngine replacement for running the game on .NET): lights (nothing is lit).
namespace UnityEngine
{
	public class Light : Behaviour
	{
	}
}
