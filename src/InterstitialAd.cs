/*
 * Interstitial ad calls that load nothing: IsLoaded reports false, and ShowAd only logs an
 * analytics event before returning false.
 */
using System.Threading;
public class InterstitialAd
{
    public static string admobAdUnitId = "unexpected_platform";
    static EventWaitHandle adClosed;
    static bool adShowing = false;
    static bool failedToLoad = false;
    static bool autoLoadNextAd = false;

    public static void LoadAd()
    {
    }
    public static bool IsLoaded()
    {
        return false;
    }
    public static void CleanUp()
    {
    }
    /// <summary>
    /// Polls adClosed without blocking; once it is signalled, clears the showing and failure flags
    /// and, if requested, starts the next load.
    /// </summary>
    public static bool IsClosed()
    {
        if (!adShowing) return true;

        if (adClosed.WaitOne(0))
        {
            CleanUp();
            adShowing = false;
            failedToLoad = false;
            if (autoLoadNextAd)
            {
                autoLoadNextAd = false;
                LoadAd();
            }
            return true;
        }
        return false;
    }
    public static bool ShowAd()
    {
        // Logs FailedToLoad or NotShown under the Interstitial category.
        Analytics.AdvertisingEvent("Interstitial", failedToLoad ? "FailedToLoad" : "NotShown");
        return false;
    }
}
