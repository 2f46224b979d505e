/*
 * Keeps the costume trial state in PlayerPrefs under three keys, so it survives scene loads. A
 * trial counts as active only while it has an index of 0 or more and turns left. Activate sets the
 * turns to TRIAL_TURN, and Reset clears all three values.
 */
using UnityEngine;

public class CostumeTrialManager
{
	public const int TRIAL_TURN = 3;

	public static int CachedTrialDriver
	{
		get
		{
			return PlayerPrefs.GetInt("cached_costume_driver", -1);
		}

		set
		{
			PlayerPrefs.SetInt("cached_costume_driver", value);
		}
	}

	public static int CurrentTrialIndex
	{
		get
		{
			return PlayerPrefs.GetInt("current_costume_trial", -1);
		}

		set
		{
			PlayerPrefs.SetInt("current_costume_trial", value);
		}
	}

	public static int CurrentTrialTurn
	{
		get
		{
			return PlayerPrefs.GetInt("current_costume_turn", 0);
		}

		set
		{
			PlayerPrefs.SetInt("current_costume_turn", value);
		}
	}

	public static void Activate(int index, int driverIndex)
	{
		CachedTrialDriver = driverIndex;
		CurrentTrialIndex = index;
		CurrentTrialTurn = TRIAL_TURN;
		PlayerPrefs.Save();
	}

	public static void Reset()
	{
		if (CachedTrialDriver != -1)
		{
			CachedTrialDriver = -1;
		}
		CurrentTrialIndex = -1;
		CurrentTrialTurn = 0;
		PlayerPrefs.Save();
	}

	public static bool HasTrial()
	{
		return CurrentTrialIndex > -1 && CurrentTrialTurn > 0;
	}
}
