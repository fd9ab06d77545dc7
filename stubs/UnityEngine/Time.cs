// Engine stand-in (UnityEngine replacement for running the game on .NET): frame time, advanced by EngineHost.Step.
namespace UnityEngine
{
	public static class Time
	{
		internal const float FixedStep = 0.02f;

		static float s_TimeScale = 1f;

		public static float deltaTime { get; internal set; }
		public static float unscaledDeltaTime { get; internal set; }
		public static float time { get; internal set; }
		/// <summary>
		/// realtimeSinceStartup is stored like the rest, not read from a real clock as in Unity.
		/// </summary>
		public static float realtimeSinceStartup { get; internal set; }
		public static int frameCount { get; internal set; }

		internal static float s_LevelLoadTime;

		public static float timeSinceLevelLoad
		{
			get { return time - s_LevelLoadTime; }
		}

		public static float timeScale
		{
			get { return s_TimeScale; }
			set { s_TimeScale = value < 0f ? 0f : value; }
		}

		internal static void Reset()
		{
			deltaTime = 0f;
			unscaledDeltaTime = 0f;
			time = 0f;
			realtimeSinceStartup = 0f;
			frameCount = 0;
			s_LevelLoadTime = 0f;
			s_TimeScale = 1f;
		}
	}
}
