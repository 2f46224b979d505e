// Test helper: collects the exceptions the engine stand-in logs (from lifecycle messages and coroutines), which it does not throw.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Game.Tests
{
	/// <summary>
	/// The exceptions the engine loop logged (from lifecycle messages and coroutines) while it is open.
	/// </summary>
	internal sealed class ExceptionLog : IDisposable
	{
		public readonly List<string> exceptions = new List<string>();

		public ExceptionLog()
		{
			Application.logMessageReceived += OnLog;
		}

		public void Dispose()
		{
			Application.logMessageReceived -= OnLog;
		}

		void OnLog(string condition, string stackTrace, LogType type)
		{
			if (type == LogType.Exception)
				exceptions.Add(condition);
		}
	}
}
