// Stand-in for the Unity engine's sign-in service (Social, UnityEngine.SocialPlatforms): the player is never signed in, so every request fails.
using System;

namespace UnityEngine.SocialPlatforms
{
	public interface ILocalUser
	{
		bool authenticated { get; }
		void Authenticate(Action<bool> callback);
	}

	public interface IAchievement
	{
		string id { get; set; }
		double percentCompleted { get; set; }
	}

	public interface IScore
	{
		string userID { get; }
		long value { get; }
		string formattedValue { get; }
		int rank { get; }
	}
}

namespace UnityEngine
{
	using UnityEngine.SocialPlatforms;

	public static class Social
	{
		class LocalUser : ILocalUser
		{
			public bool authenticated
			{
				get { return false; }
			}

			public void Authenticate(Action<bool> callback)
			{
				if (callback != null)
					callback(false);
			}
		}

		static ILocalUser user = new LocalUser();

		public static ILocalUser localUser
		{
			get { return user; }
		}

		/// <summary>
		/// Not signed in: the callback gets no achievements.
		/// </summary>
		public static void LoadAchievements(Action<IAchievement[]> callback)
		{
			if (callback != null)
				callback(new IAchievement[0]);
		}

		/// <summary>
		/// Not signed in: the progress (0 to 100) is refused.
		/// </summary>
		public static void ReportProgress(string achievementID, double progress, Action<bool> callback)
		{
			Debug.Log("Social: not signed in, progress " + progress + " of " + achievementID + " not reported");
			if (callback != null)
				callback(false);
		}

		/// <summary>
		/// Not signed in: the score is refused.
		/// </summary>
		public static void ReportScore(long score, string board, Action<bool> callback)
		{
			Debug.Log("Social: not signed in, score " + score + " on " + board + " not reported");
			if (callback != null)
				callback(false);
		}

		/// <summary>
		/// Not signed in: the callback gets no scores.
		/// </summary>
		public static void LoadScores(string leaderboardID, Action<IScore[]> callback)
		{
			if (callback != null)
				callback(new IScore[0]);
		}

		public static void ShowAchievementsUI()
		{
			Debug.Log("Social: not signed in, no achievements to show");
		}

		public static void ShowLeaderboardUI()
		{
			Debug.Log("Social: not signed in, no leaderboard to show");
		}
	}
}
