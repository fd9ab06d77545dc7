// Engine stand-in (UnityEngine replacement for running the game on .NET): the social platforms namespace (the game imports it and uses nothing from it).
namespace UnityEngine.SocialPlatforms
{
	internal static class NamespaceMarker
	{
	}
}
