// Stand-in for the Unity engine: Debug (log lines to standard output, raised to Application.logMessageReceived) and LogType.
using System;

namespace UnityEngine
{
	public enum LogType
	{
		Error = 0,
		Assert = 1,
		Warning = 2,
		Log = 3,
		Exception = 4
	}

	public static class Debug
	{
		static readonly object s_Lock = new object();

		public static void Log(object message)
		{
			Write(LogType.Log, Text(message), null);
		}

		public static void LogWarning(object message)
		{
			Write(LogType.Warning, Text(message), null);
		}

		public static void LogError(object message)
		{
			Write(LogType.Error, Text(message), null);
		}

		public static void LogException(Exception exception)
		{
			LogException(exception, null);
		}

		/// <summary>
		/// The context is ignored in this stub; in Unity it ties the log entry to that object in
		/// the editor console.
		/// </summary>
		public static void LogException(Exception exception, Object context)
		{
			if (exception == null)
				return;
			Write(LogType.Exception, exception.GetType().FullName + ": " + exception.Message, exception.StackTrace);
		}

		static string Text(object message)
		{
			return message == null ? "Null" : message.ToString();
		}

		static void Write(LogType type, string text, string stackTrace)
		{
			string line;
			switch (type)
			{
				case LogType.Warning:
					line = "Warning: " + text;
					break;
				case LogType.Error:
					line = "Error: " + text;
					break;
				case LogType.Assert:
					line = "Assert: " + text;
					break;
				case LogType.Exception:
					line = "Exception: " + text + (stackTrace != null ? Environment.NewLine + stackTrace : "");
					break;
				default:
					line = text;
					break;
			}
			lock (s_Lock)
				Console.Out.WriteLine(line);
			Application.RaiseLogMessage(text, stackTrace ?? "", type);
		}
	}
}
