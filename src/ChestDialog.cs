/*
 * Nine-chest reward dialog opened with three keys. Each chest click spends a key, plays the open
 * animation, and after 0.6 s grants coins, or a prize car for one randomly chosen chest. When the
 * keys run out, the chest buttons lock and Continue appears. A rewarded video, if one is available
 * and chances remain, refills three keys. Continue destroys the dialog and raises onClose. The
 * PrizeScreen close event re-shows the canvas after a car prize.
 */
using System;
using System.Collections;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class ChestDialog : MonoBehaviour
{
    public static Action onClose;

    [SerializeField] private Canvas canvas;
    [SerializeField] private Image[] keyImages;
    [SerializeField] private Button btnWatchVideo;
    [SerializeField] private Button btnContinue;
    [SerializeField] private Animator[] chestAnimators;
    [SerializeField] private Button[] btnChests;
    [SerializeField] private Image[] rewardImages;
    [SerializeField] private TextMeshProUGUI[] rewardNums; //奖杯数

    [SerializeField] private Sprite vehicleSprite, keySprite;

    //A random key holds vehicle
    private int vehicleIndex;
    /// <summary>
    /// Reset in Awake; the indexes line up with btnChests and assume nine chests.
    /// </summary>
    [SerializeField] private bool[] collected = new bool[9];
    private int currentCharge = 3;

    private CoinBlinger blinger;
    public static ChestDialog Instance;
    /// <summary>
    /// Number of video key refills allowed per dialog.
    /// </summary>
    private int videoChances = 2;

    private void Awake()
    {
        Instance = this;
        collected = new bool[9];
        // The integer Range excludes the max, giving 0 to 8.
        vehicleIndex = UnityEngine.Random.Range(0, 9);
        for (int i = 0; i < btnChests.Length; i++)
        {
            // Copies the loop variable so each lambda captures its own chest index.
            int index = i;
            btnChests[i].onClick.AddListener(() => OnChestClick(index));
            collected[i] = false; //做动画展示用
        }

        btnWatchVideo.onClick.AddListener(OnWatchVideoClick);
        btnContinue.onClick.AddListener(OnBtnContinueClick);
        btnWatchVideo.gameObject.SetActive(false);
        btnContinue.gameObject.SetActive(false);
        // Every new dialog starts with three keys, whatever count was held before.
        PickupManager.KeyNumber = 3;
        // Removed again in OnDestroy.
        PrizeScreen.onPrizeScreenClosed += EnableGameObject;
        EventPush.PushEvent("obtain_3key");
    }

    public void EnableRewardImages()
    {
        // Only the vehicle slot's sprite is replaced; the others keep their assigned sprite.
        rewardImages[vehicleIndex].sprite = vehicleSprite;
        foreach (var rewardImage in rewardImages)
            rewardImage.gameObject.SetActive(true);
    }

    public void HideRewardImages()
    {
        foreach (var rewardImage in rewardImages)
            rewardImage.gameObject.SetActive(false);
    }

    private void OnDestroy()
    {
        Instance = null;
        // The common screen may already be gone during teardown.
        if (CommonScreen.instance)
        {
            CommonScreen.instance.coinCanvas.overrideSorting = false;
        }
        PrizeScreen.onPrizeScreenClosed -= EnableGameObject;
    }

    private void EnableGameObject()
    {
        canvas.gameObject.SetActive(true);
    }

    private void OnEnable()
    {
        // Lets the coin canvas use its own sort order while the dialog is shown.
        CommonScreen.instance.coinCanvas.overrideSorting = true;
        EnableKeySprites();
    }

    private void EnableChestButtons(bool isEnable)
    {
        for (int i = 0; i < btnChests.Length; i++)
        {
            // Opened chests are left untouched, so they stay unclickable.
            if (collected[i] == false)
                btnChests[i].enabled = isEnable;
        }
    }

    private void EnableKeySprites()
    {
        // Clears all three slots, then fills the first KeyNumber; for example, 2 keys fill slots 0
        // and 1 and leave slot 2 empty.
        for (int i = 0; i < 3; i++) //默认每个宝箱都有三个钥匙位置
        {
            keyImages[i].overrideSprite = null;
        }

        for (int i = 0; i < PickupManager.KeyNumber; i++)
        {
            // More than three keys still shows only three slots.
            if (i >= 3) return;
            keyImages[i].overrideSprite = keySprite;
        }
    }

    private void OnChestClick(int index)
    {
        // Ignores repeat clicks on an opened chest.
        if (collected[index]) return;
        chestAnimators[index].Play("ChestOpen");
        collected[index] = true;
        PickupManager.KeyNumber--;
        EnableKeySprites();

        if (PickupManager.KeyNumber == 0)
        {
            EnableChestButtons(false);
            // The video is offered only while chances remain and an ad is ready.
            if (videoChances > 0 && EvreToManager.Instance.IsRewardVideoAvailable)
            {
                EventPush.PushEvent("video_morekey_show");
                btnWatchVideo.gameObject.SetActive(true);
            }
            else
            {
                // The search includes inactive children.
                btnContinue.GetComponentInChildren<Text>(true).text = "继续游戏";
            }

            btnContinue.gameObject.SetActive(true);
        }

        StartCoroutine(OpenChest(index));
    }

    private IEnumerator OpenChest(int index)
    {
        // The delay lets the open animation play before the reward appears.
        yield return new WaitForSeconds(0.6f);
        //Open chest
        if (index == vehicleIndex)
        {
            var eligiblePrizes = GameData.GetEligiblePrizeCars();
            // With no eligible car, the vehicle chest pays 100 coins instead.
            if (eligiblePrizes.Length <= 0)
            {
                GameData.AddPresentCoins(100);
                CoinBlinger.instance.SpawnBling(CoinBlinger.instance.canvasRect.InverseTransformPoint(btnChests[index].transform.position), 100, false);
                yield break;
            }
            // EnableGameObject re-shows the canvas when the prize screen closes.
            canvas.gameObject.SetActive(false);
            PrizeScreen.OnlyGetReward = true;
            PrizeScreen.isCar = true;
            HUDManager.instance.GoToScreen(HUDManager.Screen.Prize);
            yield break;
        }

        // The integer Range excludes the max, giving 5 to 20 coins.
        int randomCoin = UnityEngine.Random.Range(5, 21);
        GameData.AddPresentCoins(randomCoin);
        CoinBlinger.instance.SpawnBling(CoinBlinger.instance.canvasRect.InverseTransformPoint(btnChests[index].transform.position), randomCoin, false);
    }

    private void Start()
    {
    }

    private void SetKeyEnable(int key)
    {
    }

    private void OnWatchVideoClick()
    {
        EventPush.PushEvent("video_morekey_click");
        // The callback is set before showing, so completion reaches this dialog.
        EvreToManager.Instance.rewardVideoCallBack = OnVideoComplete;
        EvreToManager.Instance.ShowRewardVideo(null);
    }

    private void OnVideoComplete()
    {
        //获得三个钥匙
        PickupManager.KeyNumber += 3;
        videoChances--;
        EventPush.PushEvent("video_morekey_success");
        EnableKeySprites();
        EnableChestButtons(true);
        btnWatchVideo.gameObject.SetActive(false);
        // Continue is hidden again until the new keys are used up.
        btnContinue.gameObject.SetActive(false);
    }

    private void OnBtnContinueClick()
    {
        // Destroy takes effect after the current frame, so onClose runs while the dialog still
        // exists.
        Destroy(gameObject);
        onClose?.Invoke();
    }
}
