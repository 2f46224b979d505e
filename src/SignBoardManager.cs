/*
 * Runs the daily sign-in board. Progress lives in PlayerPrefs as the last sign date and a
 * consecutive-day count. OnEnable resets a broken streak, marks claimed days and highlights
 * today's item. OnSignClick grants configs.signBoardItems[day]. Vehicle and costume rewards go
 * through the prize screen, with a coin fallback when nothing is eligible. Coin rewards play a
 * CoinBlinger effect that calls Hide when finished. The streak then advances, wrapping at 7, and
 * today's date is stored.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class SignBoardManager : MonoBehaviour
{
    [SerializeField] private SignBoardConfig configs;
    [SerializeField] private GameObject[] allItems;
    [SerializeField] private Button btnSign;
    [SerializeField] private Animator animator;

    public string[] rewardTexts = { "40金币", "随机车辆", "40金币", "随机皮肤", "60金币", "60金币" };
    public string[] pushTexts= {"今日启动游戏即可获得{0},别忘了哦！",
    "有一份你的签到礼物等待领取！",
    "你是不是忘了什么事？比如签到来领取{0}",
    "小朋友，今天只要登录就可以继续获得礼物哦！",
    "坚持签到才能获得最终的特殊车辆大奖！",
    "只差{0}天就能获得超级车辆了哦！",
    "不会吧不会吧，再登录{0}天就能得到特殊车辆，你不要了？",
    "你的翻车视频上了头条！再登录{0}天即可获得特殊车辆",
    "好运气！离获得特殊奖励只差{0}次登录。今天不上线就要重新计算了。",
    "听说你再登录{0}天就会获得特别车辆，别忘了让我看看！"};
    
    public static DateTime LastSignDay
    {
        get
        {
            string key = "last_sign_day";
            // The date is written with DateTime.ToString and read back with DateTime.Parse, both
            // using the current culture. The default is DateTime.MinValue, so a first run counts
            // as a long gap.
            return DateTime.Parse(PlayerPrefs.GetString(key, DateTime.MinValue.ToString()));
        }
        set
        {
            PlayerPrefs.SetString("last_sign_day", value.ToString());
        }
    }

    public static int ConsecutiveSignDay
    {
        get { return PlayerPrefs.GetInt("consecutive_sign_day", 0); }
        set { PlayerPrefs.SetInt("consecutive_sign_day", value); }
    }


    void Awake()
    {
     
    }

    void OnEnable()
    {
        // The streak resets only when the gap exceeds one day. Signing yesterday gives exactly one
        // day and keeps it; signing two days ago resets it to 0.
        if (DateTime.Today - LastSignDay > TimeSpan.FromDays(1))
        {
            ConsecutiveSignDay = 0;
        }
        
        for (int i = 0; i < allItems.Length; i++)
        {
            GameObject item = allItems[i];
            // Items before the streak count get a check and mask, and the item at the count is
            // lit. With a streak of 2, items 0 and 1 are checked and item 2 is lit.
            if (i < ConsecutiveSignDay)
            {     
                var tr = item.transform;
                tr.Find("Check").gameObject.SetActive(true);
                tr.Find("Bg").Find("Mask").gameObject.SetActive(true);
            }
            
            if (i == ConsecutiveSignDay)
            {     
                item.transform.Find("Light").gameObject.SetActive(true);
            }
        }
        
        // Clearing listeners first stops repeated enables from stacking several OnSignClick
        // handlers.
        btnSign.onClick.RemoveAllListeners();
        btnSign.onClick.AddListener(OnSignClick);
    }

    private void OnSignClick()
    {
        int day = ConsecutiveSignDay;
       
        
        // The streak value indexes the config directly, and it can reach 6, so signBoardItems
        // needs at least seven entries.
        SignBoardItem item = configs.signBoardItems[day];
        if (item.type == SignBoardRewardType.NormalVehicle)
        {
            if (GameData.GetEligiblePrizeCars().Length > 0)
            {
                PrizeScreen.OnlyGetReward = true;
                PrizeScreen.isCar = true;
                HUDManager.instance.GoToScreen(HUDManager.Screen.Prize);
            }
            else
            {
                // With no eligible prize cars, the vehicle day pays 100 coins instead. The button
                // is disabled while the coins animate.
                GameData.AddPresentCoins(100);
                CoinBlinger.onFinishedBling = Hide;
                btnSign.interactable = false;
                
                CoinBlinger.instance.SpawnBling(CoinBlinger.instance.canvasRect.InverseTransformPoint(allItems[day].transform.position),100, false);
            }
            
        }
        else if (item.type == SignBoardRewardType.Costume)
        {
            if (GameData.GetEligiblePrizeCostumes().Length > 0)
            {
                PrizeScreen.OnlyGetReward = true;
                PrizeScreen.isCar = false;
                HUDManager.instance.GoToScreen(HUDManager.Screen.Prize);
            }
            else
            {
                // With no eligible costumes, the costume day pays 50 coins instead.
                GameData.AddPresentCoins(50);
                CoinBlinger.onFinishedBling = Hide;
                btnSign.interactable = false;
                CoinBlinger.instance.SpawnBling(CoinBlinger.instance.canvasRect.InverseTransformPoint(allItems[day].transform.position),50, false);
            }
            
        }
        else
        {
            GameData.AddPresentCoins(item.quantity);
            CoinBlinger.onFinishedBling = Hide;
            btnSign.interactable = false;
            CoinBlinger.instance.SpawnBling(CoinBlinger.instance.canvasRect.InverseTransformPoint(allItems[day].transform.position), item.quantity, false);
        }

        // The integer Random.Range excludes the upper bound, so the index is 0 to 4.
        int index = UnityEngine.Random.Range(0, 5);
        ConsecutiveSignDay += 1;
        EventPush.PushEvent(string.Format("checkin_{0}", ConsecutiveSignDay));

        // The event uses the incremented value, so the seventh sign-in sends checkin_7 and then
        // wraps the count back to 0.
        if (ConsecutiveSignDay >= 7)
        {
            ConsecutiveSignDay = 0;
        }
        LastSignDay = DateTime.Today;

        // The message is built only when the new streak is below 4. rewardTexts is indexed by that
        // new streak, so a streak of 1 fills in the second reward text.
        if (ConsecutiveSignDay < 4)
        {
            string text = pushTexts[index];
            if (text.Contains("{0}"))
            {
                text = string.Format(text, rewardTexts[ConsecutiveSignDay]);
            }
        }
    }

    void Hide()
    {
        animator.Play("Hide");
    }

    void Disable()
    {
        HUDManager.instance.GoToScreen(HUDManager.Screen.Start);
    }
}
