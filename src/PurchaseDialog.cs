/*
 * Configures a popup that offers an item for coins, cash or both. Awake caches the dialog's child
 * objects by path, and Show toggles the coin and cash sections, fills in costs and the player's
 * coin total, then opens the PopupDialog and forwards its button result to the caller.
 */
using UnityEngine;
using UnityEngine.UI;
using System;

public class PurchaseDialog : MonoBehaviour
{
    PopupDialog popupDialog;

    GameObject coinPurchaseObj;
    GameObject cashPurchaseObj;
    GameObject orObj;
    Text currentItemLabel;
    Text currentCoinsText;
    Text coinPurchaseText;
    Text cashCostText;
    Button coinPurchaseButton;

    private void Awake()
    {
        popupDialog = GetComponent<PopupDialog>();

        Transform dialogTransform = transform.Find("Dialog");

        currentItemLabel = dialogTransform.Find("Header/ItemName").GetComponent<Text>();

        // Coins
        coinPurchaseObj = dialogTransform.Find("CoinPurchase").gameObject;
        coinPurchaseButton = dialogTransform.Find("CoinPurchase/Button").GetComponent<Button>();
        coinPurchaseText = dialogTransform.Find("CoinPurchase/Button/Text").GetComponent<Text>();
        currentCoinsText = dialogTransform.Find("CoinPurchase/YourCoins/Coins/Text").GetComponent<Text>();

        // Or
        orObj = dialogTransform.Find("Or").gameObject;

        // Cash
        cashPurchaseObj = dialogTransform.Find("CashPurchase").gameObject;
        cashCostText = dialogTransform.Find("CashPurchase/Button/Text").GetComponent<Text>();
    }

    public void Show(bool canUseCoins, bool canUseCash, int coinCost, string cashCost, string itemName, Action<int> onResult)
    {
        gameObject.SetActive(true);
        currentItemLabel.text = Translation.Format("coinsforcars.buy2", itemName);

        coinPurchaseObj.SetActive(canUseCoins);
        cashPurchaseObj.SetActive(canUseCash);
        // The divider shows only when both options do.
        orObj.SetActive(canUseCash & canUseCoins);

        // With neither option the sections stay hidden and no popup result callback is registered,
        // so onResult is not invoked from this call.
        if (!canUseCoins && !canUseCash)
        {
            return;
        }

        if (canUseCoins)
        {
            // Set coin logic
            int total = GameData.GetTotalCoinCount();
            currentCoinsText.text = total.ToString();
            // For example, a cost of 500 with 300 coins disables the button while still showing
            // both numbers.
            coinPurchaseButton.interactable = coinCost <= total;
            coinPurchaseText.text = coinCost.ToString();
        }

        if (canUseCash)
        {
            // Set cash logic
            cashCostText.text = cashCost;
        }

        popupDialog.Show((int result) => 
        {
            // Result 0 is always dropped, and result 2 is dropped when cash is not offered; result
            // 1 is forwarded, and result 2 only when canUseCash is true.
            if (result == 0 || (result == 2 && !canUseCash))
            {
                // Result 0 is a cancel button which can't be ignored
                // Result 2 is a cash button - should be able to be ignored
                return;
            }

            onResult?.Invoke(result);
        });
    }
}
