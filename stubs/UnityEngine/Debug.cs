// Stand-in of the engine's Debug: log lines go to Engine.Log (and to the console when Engine.Echo is set).
using System;

namespace UnityEngine
{
	public static class Debug
	{
		public static void Log(object message)
		{
			Engine.AddLog(message == null ? "Null" : message.ToString());
		}

		public static void LogWarning(object message)
		{
			Engine.AddLog("Warning: " + (message == null ? "Null" : message.ToString()));
		}

		public static void LogError(object message)
		{
			Engine.AddLog("Error: " + (message == null ? "Null" : message.ToString()));
		}

		public static void LogException(Exception exception)
		{
			Engine.AddLog("Error: " + exception.GetType().Name + ": " + exception.Message + "\n" + exception.StackTrace);
		}
	}
}
