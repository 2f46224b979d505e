/*
 * Game-over panel that shows the main native ad and plays its show animation, and removes both
 * native ad views whenever it is disabled.
 */
using UnityEngine;
using UnityEngine.UI;

public class GameOverUtilityDialog : MonoBehaviour {
	public NativeCrossPromo padNative;
	public NativeCrossPromo crossPromo;
	public Image nativeBg;
	public Image padNativeBg;
	public Button buttonCoin;
	public NativeContainer mainNative;

	public void OnEnable()
	{
		// The coin button reflects reward-video availability only at the moment of enabling.
		buttonCoin.interactable = EvreToManager.Instance.IsRewardVideoAvailable;
	}

	public void Show()
	{
		gameObject.SetActive(true);
		mainNative.Show();
		GetComponent<Animator>().Play("UtilityShow");
	}

	void ShowNativeBg()
	{
	}

	public void ShowAds()
	{
		crossPromo.ShowNativeExpress();
	}

	public void HideNatives()
	{
		mainNative.Hide();

		crossPromo.RecycleNativeExpress();
	}

	void OnDisable()
	{
		HideNatives();
	}
}
