// Engine stand-in (UnityEngine replacement for running the game on .NET): the language names the game maps to.
namespace UnityEngine
{
	public enum SystemLanguage
	{
		Dutch,
		English,
		French,
		German,
		Italian,
		Russian,
		Spanish
	}
}
