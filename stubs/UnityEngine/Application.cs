// Engine stand-in (UnityEngine replacement for running the game on .NET): application state, quitting and scene loading.
using System.IO;

namespace UnityEngine
{
	public static class Application
	{
		internal static string s_LoadedLevelName = "";

		public static string loadedLevelName
		{
			get { return s_LoadedLevelName; }
		}

		public static string dataPath
		{
			get
			{
				Directory.CreateDirectory(EngineHost.DataPath);
				return EngineHost.DataPath;
			}
		}

		public static bool runInBackground { get; set; }

		public static int targetFrameRate { get; set; } = -1;

		public static void Quit()
		{
			EngineHost.QuitRequested = true;
			EngineHost.SendToAll("OnApplicationQuit");
		}

		// Loads take effect at the end of the frame (EngineHost.Step).
		public static void LoadLevel(string name)
		{
			EngineHost.QueueLoad(name, false);
		}

		public static AsyncOperation LoadLevelAsync(string levelName)
		{
			return EngineHost.QueueLoad(levelName, false);
		}

		public static AsyncOperation LoadLevelAdditiveAsync(string levelName)
		{
			return EngineHost.QueueLoad(levelName, true);
		}

		internal static void Reset()
		{
			s_LoadedLevelName = "";
			runInBackground = false;
			targetFrameRate = -1;
		}
	}
}
