// Engine stand-in (UnityEngine replacement for running the game on .NET): the log, printed to the console and raised as EngineHost.Log.
using System;

namespace UnityEngine
{
	public static class Debug
	{
		public static void Log(object message)
		{
			Write(message?.ToString() ?? "Null");
		}

		public static void LogWarning(object message, Object context = null)
		{
			Write("Warning: " + (message?.ToString() ?? "Null"));
		}

		public static void LogError(object message)
		{
			Write("Error: " + (message?.ToString() ?? "Null"));
		}

		internal static void LogExceptionInternal(Exception exception)
		{
			Write("Exception: " + exception);
		}

		static void Write(string line)
		{
			Console.WriteLine(line);
			EngineHost.RaiseLog(line);
		}
	}
}
