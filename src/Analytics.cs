/*
 * Defines a static set of analytics entry points for ads, purchases, vehicle and costume choices,
 * social actions, game-over and replay events, prizes and promotions. Every method has an empty
 * body, so a call returns at once and records nothing. Callers can invoke them at any point and in
 * any order, since nothing is stored between calls.
 */
using System;

public static class Analytics
{
    public static void Flush()
    {
    }

    public static void LogException(Exception exception, bool isFatal)
    {
    }

    public static void CustomEvent(string eventName)
    {
    }

    public static void AdvertisingEvent(string zone, string result)
    {
    }

    public static void RewardAdSuccess()
    {
    }

    public static void InterstitialAdSuccess()
    {
    }

    public static void IAPEvent(string action, string product)
    {
    }

    public static void CoinsForProductEvent(string action, string product)
    {
    }

    /// <summary>
    /// None of the five arguments is read, including the receipt data and signature, so nothing
    /// about the purchase is kept or sent.
    /// </summary>
    public static void Transaction(string productId, decimal amount, string currency, string receiptPurchaseData, string signature)
    {
    }

    public static void VehicleSelected(int index)
    {
    }

    public static void CostumeSelected(int index)
    {
    }

    public static void SocialEvent(string network, string action)
    {
    }

    /// <summary>
    /// The default for bGhostRun lets callers omit it; like every other parameter here, it has no
    /// effect.
    /// </summary>
    public static void GameOver(float travelled, bool bGhostRun = false)
    {
    }

    public static void GameQuit(bool bGhostRun = false)
    {
    }

    public static void GameReplay()
    {
    }

    public static void PresentCollected(int value)
    {
    }

    public static void PrizeAwarded(int index, bool wasAvailable)
    {
    }

    public static void PrizeCostumeAwarded(int index, bool wasAvailable)
    {
    }

    public static void FreeTrial(int index, bool accepted, bool adSupported = false)
    {
    }

    public static void xPromoResponded(bool accepted, string GameNameStr)
    {
    }

    public static void DraranorScreenBanner(string bannerName, bool accepted = true)
    {
    }

    public static void GameOverBanner(string bannerName, bool accepted = true)
    {
    }

    public static void NotificationOffer(string bannerName, bool accepted = true)
    {
    }

    public static void SharedReplay(bool stored)
    {
    }

    public static void ReplayChallenge(bool accepted, bool challenged = false)
    {
    }
}
