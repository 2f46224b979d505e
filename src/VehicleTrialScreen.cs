/*
 * Offers the player a free trial of one unowned, non-special vehicle on a screen with accept and
 * decline buttons. The static SetupTrialOffer must run first to store the chosen vehicle in the
 * shared static trialVehicle, which OnEnable then names and displays. Accepting plays a reward
 * video whose completion activates the trial. Cancelling the video, declining or pressing back
 * rejects the trial. Either way TrialResponse saves, exits, restarts the game and clears the
 * choice.
 */
using UnityEngine;
using UnityEngine.UI;

public class VehicleTrialScreen : MonoBehaviour
{
	public static System.Action onTrialOpened, onTrialClosed;

	private Button accept, decline;
	private Text header, footer;

	/// <summary>
	/// -1 means no vehicle is chosen; this value is shared between the static offer setup and the
	/// instance handlers.
	/// </summary>
	private static int trialVehicle = -1;

	private void Awake()
	{
		accept = transform.Find("Accept").GetComponent<Button>();
		accept.onClick.AddListener(()=>
		{
			TryVehicle();
			AudioManager.instance.PlaySoundEffect(AudioManager.SoundType.UI_Select);
		});
		decline = transform.Find("Decline").GetComponent<Button>();
		decline.onClick.AddListener(()=>
		{
			TrialResponse(false);
			AudioManager.instance.PlaySoundEffect(AudioManager.SoundType.UI_Select);
		});
		header = transform.Find("Header").GetComponentInChildren<Text>();
		footer = transform.Find("Footer").GetComponentInChildren<Text>();

		GameManager.instance.playerVehicle.gameObject.SetActive(false);
	}

	private void OnEnable()
	{
		header.text = Translation.Get("trialscreen.trialthiscar");
		footer.text = VehicleInfoSet.instance.data[trialVehicle].getVehicleName().ToUpper();

		GameManager.instance.CreatUIVehicle(trialVehicle, false);

		if (onTrialOpened != null)
		{
			onTrialOpened.Invoke();
		}
		Gamepad.SetFirstButtonForNavigation(accept);

		EventPush.PushEvent("recommend_show");
	}

	private void Update()
	{
		if (Gamepad.GetButtonDown(Gamepad.Button.BACK))
		{
			TrialResponse(false);
			AudioManager.instance.PlaySoundEffect(AudioManager.SoundType.UI_Select);
		}				
	}

	public static bool SetupTrialOffer()
	{
		trialVehicle = -1;

		VehicleInfo[] data = VehicleInfoSet.instance.data;
		int vehicleCount = data.Length;

		System.Collections.Generic.List<int> available = new System.Collections.Generic.List<int>(vehicleCount);
		for (int i = 0; i < vehicleCount; i++)
		{
			if (!GameData.GetVehicleAvailable(i) && !data[i].special)
			{
				available.Add(i);
			}
		}

		// Only offer a trial if more than 20% of vehicles left to earn/buy
		// And don't offer one you already have
		if(available.Count > vehicleCount / 5)
		{
			// This uses integer division: with 12 vehicles the threshold is 12/5 = 2, so at least
			// 3 candidates are needed before one is picked at random.
			trialVehicle = available[UnityEngine.Random.Range(0, available.Count)];
		}
		return trialVehicle >= 0;
	}

	private void TrialResponse(bool accept)
	{
		// Guards against a second response, because trialVehicle is set back to -1 once a response
		// has been handled.
		if (trialVehicle < 0)
		{
			return;
		}

		if (accept)
		{
			StartScreen.quickRestart = false;
			GameData.ActivateTrial(trialVehicle);
		}
		else
		{
			GameData.RejectTrial();
		}

		GameData.Save();
		GetComponent<Animator>().SetTrigger("OnExit");
		GameManager.instance.Restart(false, true, false);
		// Logged before trialVehicle is reset on the next line.
		Analytics.FreeTrial(trialVehicle, accept, false);
		trialVehicle = -1;
		EvreToManager.Instance.HideBanner();
	}

	private void TryVehicle()
	{
		// If no reward video is ready, pressing accept does nothing.
		if (EvreToManager.Instance.IsRewardVideoAvailable)
		{
			EventPush.PushEvent("click_recommend");
			EvreToManager.Instance.rewardVideoCallBack = () =>
			{
				GameManager.UnmuteGame();
				TrialResponse(true);
				EventPush.PushEvent("video_recommend_success");
			};
			EvreToManager.Instance.rewardVideoCancelCallBack = () =>
			{
				GameManager.UnmuteGame();
				TrialResponse(false);
			};
			EvreToManager.Instance.rewardVideoShowCallback = () =>
			{
				EventPush.PushEvent("video_recommend_show");
			};
			// The game stays muted until one of the callbacks above unmutes it.
			GameManager.MuteGame();
			EvreToManager.Instance.ShowRewardVideo(null);
		}
	}
}
