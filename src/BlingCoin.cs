/*
 * Animates one reward coin on a UI canvas in two stages: a burst from its start point to a
 * scattered point, then a flight to the on-screen coin counter. CoinBlinger sets startPos, endPos,
 * nextMove and bMoveDelay before it activates the coin. Enabling the coin resets its state, and
 * Update then drives both stages from CoinBlinger's durations and curves. On arrival the coin adds
 * its value to the counter unless it is a key, decrements CoinBlinger's activeCoins and
 * deactivates itself so the pool can reuse it.
 */
using UnityEngine;

public class BlingCoin : MonoBehaviour
{
    [System.NonSerialized]
    public int coinValue = 1;
    [System.NonSerialized]
    public float lerp;

    [System.NonSerialized]
    public bool sequence_Complete;
    [System.NonSerialized]
    public bool moveA_Complete;
    [System.NonSerialized]
    public bool moveB_Complete;
    [System.NonSerialized]
    public Vector3 startPos;
    [System.NonSerialized]
    public Vector3 endPos;
    [System.NonSerialized]
    public Transform xForm;

    [System.NonSerialized]
    public float nextMove = 0.0f;
    /// <summary>
    /// Wait between the end of stage A and the start of stage B, added to Time.time when A
    /// finishes.
    /// </summary>
    [System.NonSerialized]
    public float bMoveDelay = 0.0f;

    private Transform commonScreenCoinXform;
    protected Vector3 coinEndPos;

    protected bool isKey = false;

	private void Awake ()
    {
        xForm = transform;

        // Resolved once in Awake, so CommonScreen.instance must exist before the first coin is
        // created.
        commonScreenCoinXform = CommonScreen.instance.coinsObject.transform;
    }

    private void OnEnable()
    {
        Reset();
    }

    protected virtual void Reset()
    {
        lerp = 0.0f;
        moveA_Complete = false;
        moveB_Complete = false;
        sequence_Complete = false;
        xForm.localPosition = startPos;

        // Recomputed on every enable. The counter's world position is converted into the canvas's
        // local space, the same space that localPosition uses for coins parented under the canvas.
        coinEndPos = CoinBlinger.instance.canvasRect.InverseTransformPoint(commonScreenCoinXform.position);
    }

	private void Update ()
    {
        if (!sequence_Complete)
        {
            if(!moveA_Complete && Time.time > nextMove)
            {
                lerp += Time.deltaTime;
                // With a 0.3 s duration, 0.15 s in gives t = 0.5, which the curve remaps before
                // the lerp.
                float t = lerp / CoinBlinger.instance.coinMoveADuration;
                float t2 = CoinBlinger.instance.motionCurveA.Evaluate(t);
                xForm.localPosition = Vector3.Lerp(startPos, endPos, t2);

                if(lerp >= CoinBlinger.instance.coinMoveADuration)
                {
                    lerp = 0.0f;
                    moveA_Complete = true;
                    nextMove = Time.time + bMoveDelay;
                }
            }
            else if (!moveB_Complete && Time.time > nextMove)
            {
                lerp += Time.deltaTime;
                float t = lerp / CoinBlinger.instance.coinMoveBDuration;
                float t2 = CoinBlinger.instance.motionCurveB.Evaluate(t);
                xForm.localPosition = Vector3.Lerp(endPos, coinEndPos, t2);

                if (lerp >= CoinBlinger.instance.coinMoveBDuration)
                {
                    // For rewards of 20 or more, the first coin to arrive plays the long sound and
                    // sets soundPlayed. For smaller rewards the flag stays false, so each arriving
                    // coin triggers the small effect.
                    if (!CoinBlinger.instance.soundPlayed)
                    {
                        CoinBlinger.instance.PlaySound();
                    }

                    moveB_Complete = true;
                    sequence_Complete = true;

                    if(!isKey)
                        CommonScreen.instance.IncrementCoins(coinValue);

                    // CoinBlinger waits for this count to reach zero before it fires its finished
                    // callback.
                    CoinBlinger.instance.activeCoins--;

                    gameObject.SetActive(false);
                }
            }
        }
	}
}
