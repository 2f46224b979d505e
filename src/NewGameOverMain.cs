/*
 * Drives the game-over panel. Start wires the two buttons to the callbacks that Show stores, so
 * the buttons only do something once Show has run. Show fills in the distance, high-score and coin
 * texts, then picks one of two animation paths depending on whether the panel follows a revive.
 * When a reward video is available and coins were collected, the double button is shown and the
 * continue button is hidden for two seconds. Disabling the panel hides the native container again.
 */
using System;
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.UI;

public class NewGameOverMain : MonoBehaviour
{
    [SerializeField] private Button btnDouble;
    [SerializeField] private Button btnContinue;
    [SerializeField] private Text textCurrentDistance;
    [SerializeField] private Text textHighScore;
    [SerializeField] private Text textCoinNum;
    [SerializeField] private NativeContainer native;
    [SerializeField] private Animator buttonAnimator;
    /// <summary>
    /// Records whether the current Show call came from a revive; nothing else in this class reads
    /// it.
    /// </summary>
    bool fRevive;
    private Action onDoubleCoins;
    private Action onContinue;
    
    void Start()
    {
        btnDouble.onClick.AddListener(OnDoubleCoinClick);
        btnContinue.onClick.AddListener(OnContinue);
    }

    private void ShowContinueButton()
    {
        btnContinue.gameObject.SetActive(true);
    }

    public void Show(Action doubleCoins, Action continueGame, bool fromRevive)
    {
        fRevive = fromRevive;
        if (fromRevive)
        {
            // On the revive path all three button groups start at zero scale. The ShowFromRevive
            // animation plays on this object, and the button animator is turned on half a second
            // later.
            btnContinue.transform.localScale = Vector3.zero;
            btnDouble.transform.localScale = Vector3.zero;
            textCoinNum.transform.parent.localScale = Vector3.zero;
        }
        gameObject.SetActive(true);
        onDoubleCoins = doubleCoins;
        onContinue = continueGame;

        textHighScore.text = GameData.GetTravelledDistanceMax().ToString("F0");
        textCurrentDistance.text = GameOverScreen.cachedDistance.ToString("F0");
        // The coin count is formatted with "F0", so it shows with no decimals after the fixed
        // prefix text.
        textCoinNum.text = "本局奖励: " + PickupManager.CoinNum.ToString("F0");

        if (fromRevive)
        {
            GetComponent<Animator>().Play("ShowFromRevive");
            if (PickupManager.CoinNum >0 )
            {
                // Invoke looks the method up by its string name. If ShowButtonAnim is renamed, the
                // call silently does nothing and no compile error appears.
                Invoke("ShowButtonAnim", 0.5f);
            }
        }
        else
        {
            if (PickupManager.CoinNum > 0)
            {
                buttonAnimator.enabled = true;
            }
            btnContinue.transform.localScale = Vector3.one;
            // On the non-revive path only the continue button is scaled to full size. The double
            // button and the coin text's parent stay at zero scale.
            btnDouble.transform.localScale = Vector3.zero;
            textCoinNum.transform.parent.localScale = Vector3.zero;
            GetComponent<Animator>().Play("NewReviveShow");
            native.Show(null);
        }

        if (EvreToManager.Instance.IsRewardVideoAvailable)
        {
            btnDouble.gameObject.SetActive(true);
            btnDouble.interactable = true;
            if (PickupManager.CoinNum > 0)
            {
                EventPush.PushEvent("video_double_show");
                btnContinue.gameObject.SetActive(false);
                // The continue button stays inactive for 2 seconds, so the player sees the
                // double-coin offer first. Invoke calls ShowContinueButton by name.
                Invoke("ShowContinueButton", 2);
            }
            else
            {
                // With zero coins the double button stays visible but cannot be clicked.
                btnDouble.interactable = false;
            }
        }
        else
        {
            btnDouble.gameObject.SetActive(false);
        }
    }

    private void OnDisable()
    {
        native.Hide(null);
    }

    void ShowButtonAnim()
    {
        buttonAnimator.enabled = true;
    }

    private void OnDoubleCoinClick()
    {
        EventPush.PushEvent("video_double_click");
        // The null-conditional call means a click before Show has stored a callback does nothing.
        onDoubleCoins?.Invoke();
    }

    private void OnContinue()
    {
        onContinue?.Invoke();
    }
}
