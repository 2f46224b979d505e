// Stand-in for the attribution SDK (com.adjust.sdk Adjust, AdjustConfig, AdjustEvent, AdjustLogLevel): logs each call, sends nothing.
using System;

namespace com.adjust.sdk
{
	public enum AdjustLogLevel
	{
		Verbose = 1,
		Info,
		Suppress
	}

	/// <summary>
	/// The environment is the project's own AdjustEnvironment (src/com/adjust/sdk), taken as an Enum
	/// since this library cannot see the game's types.
	/// </summary>
	public class AdjustConfig
	{
		public string appToken;
		public Enum environment;
		public bool allowSuppressLogLevel;
		public AdjustLogLevel logLevel = AdjustLogLevel.Info;

		public AdjustConfig(string appToken, Enum environment, bool allowSuppressLogLevel)
		{
			this.appToken = appToken;
			this.environment = environment;
			this.allowSuppressLogLevel = allowSuppressLogLevel;
		}

		public void setLogLevel(AdjustLogLevel logLevel)
		{
			this.logLevel = logLevel;
		}
	}

	public class AdjustEvent
	{
		public string eventToken;

		public AdjustEvent(string eventToken)
		{
			this.eventToken = eventToken;
		}
	}

	public static class Adjust
	{
		static AdjustConfig config;

		public static void start(AdjustConfig adjustConfig)
		{
			config = adjustConfig;
			if (config.logLevel != AdjustLogLevel.Suppress)
				UnityEngine.Debug.Log("Adjust: start in " + config.environment + " (nothing is sent)");
		}

		public static void trackEvent(AdjustEvent adjustEvent)
		{
			if (config == null || config.logLevel != AdjustLogLevel.Suppress)
				UnityEngine.Debug.Log("Adjust: event " + adjustEvent.eventToken + " (nothing is sent)");
		}
	}
}
