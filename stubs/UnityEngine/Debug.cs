// Stand-in for the Unity engine: Debug (log lines to the console and to Debug.Lines).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public class Debug
	{
		public static readonly List<string> Lines = new List<string>();

		// A release player: debug-only paths of the game (simulated payments, debug buttons) stay off.
		public static bool isDebugBuild
		{
			get { return false; }
		}

		static void Write(LogType type, string message)
		{
			string line = type == LogType.Log ? message : type + ": " + message;
			lock (Lines)
				Lines.Add(line);
			Console.Out.WriteLine(line);
		}

		static string Text(object message)
		{
			return message == null ? "Null" : message.ToString();
		}

		public static void Log(object message, Object context = null)
		{
			Write(LogType.Log, Text(message));
		}

		public static void LogWarning(object message, Object context = null)
		{
			Write(LogType.Warning, Text(message));
		}

		public static void LogError(object message, Object context = null)
		{
			Write(LogType.Error, Text(message));
		}

		public static void LogException(Exception exception, Object context = null)
		{
			Write(LogType.Exception, exception.GetType().Name + ": " + exception.Message);
			Console.Out.WriteLine(exception.StackTrace);
		}
	}
}
