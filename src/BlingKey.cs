/*
 * Coin-fly effect flagged as a key, flying toward the matching key slot.
 */
using UnityEngine;

public class BlingKey : BlingCoin
{
    protected override void Reset()
    {
        base.Reset();
        isKey = true;
        // Uses KeyNumber minus one as the slot index.
        coinEndPos = CoinBlinger.instance.canvasRect.InverseTransformPoint(GameScreen.instance.keys.keyImages[PickupManager.KeyNumber - 1].transform.position);
    }
}
