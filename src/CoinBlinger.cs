/*
 * Runs the coin reward effect. It owns a pool of BlingCoin objects, launches up to 50 of them (or
 * freshly created keys) from a screen point, and waits until every launched coin reports its
 * arrival. SpawnBling picks timing values from the reward amount, spreads the amount across the
 * coins and shows it as text. Each coin reads those shared timings and curves through the static
 * instance while it flies. Update then fires onFinishedBling once and fades the text out.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;

public class CoinBlinger : MonoBehaviour
{
    #region
    public static CoinBlinger instance;
    /// <summary>
    /// Called once when the current bling finishes, then cleared.
    /// </summary>
    public static System.Action onFinishedBling;
    #endregion

    [System.NonSerialized]
    public float spawnRadius = 200.0f;

    public AnimationCurve motionCurveA;
    public AnimationCurve motionCurveB;

    [System.NonSerialized]
    public float coinMoveADuration = 0.3f;
    [System.NonSerialized]
    public float coinMoveBDuration = 0.66f;
    [System.NonSerialized]
    public float coinMoveBDelay = 0.3f;

    [System.NonSerialized]
    public float moveASequenceDelay = 0.004f;

    [System.NonSerialized]
    public float moveBSequenceDelay = 0.01f;

    public GameObject blingCoin, blingKey;

    [System.NonSerialized]
    public int coinsBeforeReward;

    [System.NonSerialized]
    public int currentReward;

    /// <summary>
    /// Incremented for each launched coin and decremented by each coin on arrival; Update treats
    /// zero as the end of the bling.
    /// </summary>
    [System.NonSerialized]
    public int activeCoins = 0;

    /// <summary>
    /// Pool size; SpawnBling uses at most 50 coins per call.
    /// </summary>
    private int maxCoins = 101;
    /// <summary>
    /// Starts at -1 so the first GetCoin call returns slot 0.
    /// </summary>
    private int coinIndex = -1;

    private bool blinging;

    /// <summary>
    /// Lets only the first arriving coin of a large reward play the long sound.
    /// </summary>
    [System.NonSerialized]
    public bool soundPlayed;

    [System.NonSerialized]
    public BlingCoin[] coins;

    private Transform xForm;

    [System.NonSerialized]
    public RectTransform canvasRect;

    private AudioSource soundSource;

    public Text textAddedCoin;

    /// <summary>
    /// instance and canvasRect are set before the pool is built, because a coin enabled during
    /// Instantiate resets itself using CoinBlinger.instance.canvasRect. The object then hides
    /// itself until SpawnBling reactivates it.
    /// </summary>
    void Start ()
    {
        instance = this;

        xForm = transform;

        soundSource = GetComponent<AudioSource>();

        canvasRect = GetComponent<Canvas>().GetComponent<RectTransform>();

        CreateCoinPool();

        gameObject.SetActive(false);
    }

    public void CreateCoinPool ()
    {
        coins = new BlingCoin[maxCoins];

        for (int i = 0; i < coins.Length; i++)
        {
            coins[i] = Instantiate(blingCoin, xForm.position, xForm.rotation).GetComponent<BlingCoin>();
            // Pooled coins are parented to this canvas without keeping their world position, so
            // their localPosition is in canvas space.
            coins[i].startPos = xForm.position;

            coins[i].xForm.SetParent(xForm, false);

            coins[i].gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Hands out pool slots in turn; after slot 100 the next call returns slot 0.
    /// </summary>
    private BlingCoin GetCoin ()
    {
        coinIndex++;

        if (coinIndex == coins.Length)
            coinIndex = 0;

        return coins[coinIndex];
    }

    /// <summary>
    /// Rewards of 20 or more play this object's AudioSource and set soundPlayed. Smaller rewards
    /// play the short effect without setting it. Nothing plays if there is no AudioSource.
    /// </summary>
    public void PlaySound ()
    {
        if (soundSource != null)
        {
            if (currentReward >= 20)
            {
                soundSource.Play();
                soundPlayed = true;
            }
            else
            {
                AudioManager.instance.PlaySoundEffect(AudioManager.SoundType.PresentAwardSmall);
            }
        }
    }
    public void SpawnBling (Vector3 startPos, int amount, bool isKey = false)
    {
        gameObject.SetActive(true);

        // These defaults stay in force for amounts of 20 or more that the switch does not list,
        // such as 30.
        moveASequenceDelay = 0.004f;
        coinMoveADuration = 0.3f;
        coinMoveBDelay = 0.2f;
        coinMoveBDuration = 0.99f;
        moveBSequenceDelay = 0.007f;

        if (amount < 20)
        {
            moveASequenceDelay = 0.004f;
            coinMoveADuration = 0.3f;
            coinMoveBDelay = 0.15f;
            coinMoveBDuration = 1.155f;
            moveBSequenceDelay = 0.024f;

        }
        else
        {
            moveASequenceDelay = 0.004f;
            coinMoveADuration = 0.3f;

            switch (amount)
            {
                case 20:
                    coinMoveBDelay = 0.15f;
                    coinMoveBDuration = 1.155f;
                    moveBSequenceDelay = 0.024f;
                    break;

                case 25:
                    coinMoveBDelay = 0.15f;
                    coinMoveBDuration = 1.155f;
                    moveBSequenceDelay = 0.022f;
                    break;

                case 50:
                    coinMoveBDelay = 0.2f;
                    coinMoveBDuration = 0.99f;
                    moveBSequenceDelay = 0.007f;
                    break;

                case 75:
                    coinMoveBDelay = 0.2f;
                    coinMoveBDuration = 0.99f;
                    moveBSequenceDelay = 0.007f;
                    break;

                case 100:
                    coinMoveBDelay = 0.2f;
                    coinMoveBDuration = 0.99f;
                    moveBSequenceDelay = 0.007f;
                    break;
            }
        }

        currentReward = amount;
        blinging = true;
        soundPlayed = false;

        float coinTimer = 0;

        int limit = amount;

        // At most 50 coins fly; larger amounts are split across them below.
        if (amount > 50)
            limit = 50;

        for (int i = 0; i < limit; i++)
        {
            BlingCoin coin;

            if(isKey)
            {
                // Keys are created fresh from their prefab instead of being taken from the pool.
                coin = Instantiate(blingKey).GetComponent<BlingKey>();
                coin.xForm.SetParent(xForm, false);
            }
            else
            {
                coin = GetCoin();
            }

            coin.startPos = startPos;
            // z is fixed at 1 for both points, so the scatter spreads only in x and y, within
            // spawnRadius of the start.
            coin.startPos.z = 1;
            coin.endPos = startPos + (Vector3)Random.insideUnitCircle * spawnRadius;
            coin.endPos.z = 1;
            // Stage A starts are staggered: coin i starts after (i + 1) × moveASequenceDelay, so
            // the 10th coin (i = 9) starts after 0.04 s. After stage A, each coin also waits
            // moveBSequenceDelay × i before stage B.
            coin.nextMove = Time.time + (coinTimer += moveASequenceDelay);
            coin.bMoveDelay = moveBSequenceDelay * i;
            coin.coinValue = 1;
            // Activating the coin runs its reset, which moves it to startPos, so the positions
            // must be set before this line.
            coin.gameObject.SetActive(true);

            activeCoins++;

            // For example, 75 gives 50 coins: the first 25 are worth 2 and the other 25 are worth
            // 1, totalling 75.
            if (amount > 50)
            {
                // The first amount % 50 coins carry one more, so the 50 add up to the amount.
                coin.coinValue = amount / 50 + (i < amount % 50 ? 1 : 0);
            }
        }

        if(!isKey)
        {
            textAddedCoin.color = Color.white;
            textAddedCoin.text = string.Format("+{0}", amount);
        }
        else
        {
            // Keys show no amount text.
            textAddedCoin.text = "";
        }

    }

    void Update ()
    {
        if(blinging)
        {
            if(activeCoins == 0)
            {
                if (onFinishedBling != null)
                {
                    onFinishedBling();
                    onFinishedBling = null;
                }

                // Stopping the fade by name first means a fade already running restarts from full
                // opacity.
                StopCoroutine("OnTextCoinNumFade");
                StartCoroutine("OnTextCoinNumFade");

                coinsBeforeReward = -1;

                blinging = false;
            }
        }
    }

    /// <summary>
    /// Lowers alpha by 0.02 per physics step, about 50 steps from 1 to 0. Each new color is applied
    /// after the wait.
    /// </summary>
    IEnumerator OnTextCoinNumFade ()
    {
        textAddedCoin.color = Color.white;

        Color c = textAddedCoin.color;

        yield return null;

        while (c.a > 0.0f)
        {
            c.a -= 0.02f ;

            yield return new WaitForFixedUpdate();

            textAddedCoin.color = c;
        }
    }

}
