// Stand-in for the Unity engine: Debug, logging to the console and to Application's log callbacks.
using System;

namespace UnityEngine
{
	public static class Debug
	{
		public static bool isDebugBuild { get; } = true;

		static void Write(LogType type, object message, string stackTrace)
		{
			string text = message == null ? "Null" : message.ToString();
			if (type == LogType.Log)
				Console.Out.WriteLine(text);
			else if (type == LogType.Exception)
				Console.Error.WriteLine(type + ": " + text + Environment.NewLine + stackTrace);
			else
				Console.Error.WriteLine(type + ": " + text);
			Application.Notify(text, stackTrace ?? (type == LogType.Log || type == LogType.Warning ? "" : Environment.StackTrace), type);
		}

		public static void Log(object message)
		{
			Write(LogType.Log, message, null);
		}

		public static void LogWarning(object message)
		{
			Write(LogType.Warning, message, null);
		}

		public static void LogError(object message)
		{
			Write(LogType.Error, message, null);
		}

		public static void LogException(Exception exception)
		{
			Write(LogType.Exception, exception.GetType().Name + ": " + exception.Message, exception.StackTrace);
		}

		public static void Break()
		{
			// a player build has no editor to pause: Unity only notes it
			Write(LogType.Warning, "Debug.Break", null);
		}
	}
}
