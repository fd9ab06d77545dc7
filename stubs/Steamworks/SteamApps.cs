// Steam client stand-in (Steamworks replacement for running the game on .NET): app settings.
using System;

namespace Steamworks
{
	public static class SteamApps
	{
		// The game language is a setting: environment variable STEAM_LANGUAGE, default "english".
		public static string GetCurrentGameLanguage()
		{
			string language = Environment.GetEnvironmentVariable("STEAM_LANGUAGE");
			return string.IsNullOrEmpty(language) ? "english" : language;
		}
	}
}
