/*
 * Handles the challenge deep link for a shared replay. A link stores a pending request that runs
 * as soon as this screen is enabled; the request fetches just the replay header and shows its
 * vehicle, costume, distance and theme in a popup. Picking view or challenge then downloads the
 * full replay, queues it with BrakesReplayManager and fades into a restarted game. Both fetches go
 * through a shared download cache keyed by replay id and disable input while they wait. Failures
 * go to error dialogs that clear the screen's replay state. A static Android share helper and a
 * store link are also offered.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

public class ChallengeScreen : MonoBehaviour
{
    /// <summary>
    /// State of the challenge being shown: the deep link sets dataURL, the meta fetch sets
    /// replay_id, and Clear nulls all three.
    /// </summary>
    private BrakesReplay replay;
    private string dataURL, replay_id;

    /// <summary>
    /// Static so that one cache serves every instance; Awake creates it only the first time.
    /// </summary>
    private static DownloadCache replayFilesCache;

    #region Instance
    public static ChallengeScreen instance;
    #endregion

    #region Elements
    private Image vehicleRender, costumeRender;
    private Text vehicleName, costumeName, distanceText, themeText;
    private Image themeIcon;
    #endregion

    private DynamicDialog dynamicDialog;

    #region Dialog Getters
    /// <summary>
    /// Transform.Find returns null for a missing path, so every path used with these helpers must
    /// exist or Awake throws.
    /// </summary>
    private T Get<T>(Transform root, string path) { return root.Find(path).GetComponent<T>(); }
    private void SetButton(Transform root, string path, UnityAction action) { Get<Button>(root, path).onClick.AddListener(action); }
    #endregion

    private PopupDialog popup, feedback;
    private Text feedbackText;

    #region Dialog
    private void Awake ()
    {
        instance = this;

        popup = Get<PopupDialog>(transform, "Root");
        feedback = Get<PopupDialog>(transform, "Feedback");
        feedbackText = Get<Text>(feedback.transform, "Dialog/Text");

        Transform t = transform.Find("Root/Dialog");

        vehicleRender = Get<Image>(t, "Equipped/Vehicle/Image");
        vehicleName = Get<Text>(t, "Equipped/Vehicle/Text");
        costumeRender = Get<Image>(t, "Equipped/Costume/Image");
        costumeName = Get<Text>(t, "Equipped/Costume/Text");
        distanceText = Get<Text>(t, "Info/Distance/Text");
        themeText = Get<Text>(t, "Info/Theme/Text");
        themeIcon = Get<Image>(t, "Info/Theme/Image");

        // The error dialog lives in a sibling object named DynamicDialog under the same parent.
        dynamicDialog = new DynamicDialog(transform.parent.Find("DynamicDialog"));

        if(replayFilesCache == null)
            replayFilesCache = new DownloadCache("replays", false, 10, false);
    }

    /// <summary>
    /// True while either the info popup or the loading popup is showing.
    /// </summary>
    public bool active { get { return popup.gameObject.activeSelf || feedback.gameObject.activeSelf; } }
    /// <summary>
    /// These are static so a link that arrives while the screen is disabled can wait. onLoad holds
    /// one pending request, and a newer link replaces it.
    /// </summary>
    private static bool bActive = false;
    private static System.Action<ChallengeScreen> onLoad;

    private CanvasGroup cg;

    private void OnEnable ()
    {
        bActive = true;

        PendDeeplinkCheck();
    }
    /// <summary>
    /// Disabling drops the current replay data but leaves any pending onLoad for the next enable.
    /// </summary>
    private void OnDisable ()
    {
        bActive = false;
        
        Clear();
    }

    /// <summary>
    /// Called once the header parses; it swaps the loading popup for the info popup and fills it
    /// from the header fields.
    /// </summary>
    private void SetLoaded ()
    {
        feedback.Dismiss();

        VehicleInfo vehicle = VehicleInfoSet.instance.GetVehicle(replay.vehicleID);
        vehicleRender.sprite = ItemPreviewSystem.instance.RenderSprite(ItemPreviewSystem.ItemType.Vehicle, vehicle.index);
        vehicleName.text = vehicle.getVehicleName();

        CostumeItemInfo costume = CostumeInfoSet.instance.GetCostume(replay.costumeID);
        // Driver 0 (Phil) takes the male costume preview, any other driver the female one.
        ItemPreviewSystem.ItemType costumeType = (replay.driverID == 0) ? ItemPreviewSystem.ItemType.MaleCostume : ItemPreviewSystem.ItemType.FemaleCostume;
        costumeRender.sprite = ItemPreviewSystem.instance.RenderSprite(costumeType, costume.index);
        costumeName.text = costume.label;

        // Pads to two digits, so a distance of 7 shows as 07m.
        distanceText.text = string.Format("{0:00}m", replay.distance);

        // A random theme (-1) has no entry, so it shows only its name.
        themeText.text = replay.GetThemeName();
        if (replay.themeID >= 0)
            themeIcon.sprite = ThemeInfoSet.instance.data[replay.themeID].themeIcon;

        // The popup reports the pressed button to ResolveChallenge.
        popup.Show(ResolveChallenge);
    }
    private void SetLoading ()
    {
        // Shows the loading popup with no result callback; SetLoadingFeedback sets its text
        // separately.
        feedback.Show(null);
    }
    private void SetLoadingFeedback (string text)
    {
        feedbackText.text = text;
    }

    /// <summary>
    /// Result 0 only plays the click. Results 1 and 2 first download the full file, because only
    /// the header has been loaded so far; 1 then views the replay and 2 challenges it.
    /// </summary>
    private void ResolveChallenge (int result)
    {
        AudioManager.instance.PlaySoundEffect(AudioManager.SoundType.UI_Select);

        if (result == 0)
            return;

        DownloadFullReplay(() => {

            if(result == 1)
            {
                BrakesReplayManager.ViewThisReplayNext(replay);

                Analytics.ReplayChallenge(true, false);

            }
            else if(result == 2)
            {
                BrakesReplayManager.ChallengeThisReplayNext(replay);

                Analytics.ReplayChallenge(true, true);

            }

            GoToGame();
        });
    }

    private void UpdateState ()
    {

    }

    private void DismissAll ()
    {
        popup.Dismiss();
        feedback.Dismiss();

        Clear();
    }

    /// <summary>
    /// Builds an Android send intent and opens the system chooser, so it only runs on Android. The
    /// {0} in messageFormat receives linkURL. With an image path the intent carries that file as a
    /// JPEG stream; otherwise the intent is plain text. Subject and message are added in both
    /// cases.
    /// </summary>
    public static void GenerateAndShareLink (string linkURL, string subject, string messageFormat, Transform tform, string imagepath = "")
    {
        var message = string.Format(messageFormat, linkURL);

        using (var intentObject = new AndroidJavaObject("android.content.Intent", "android.intent.action.SEND"))
        {
            intentObject.Call<AndroidJavaObject>("addFlags", 0x80000).Dispose();

            if (!string.IsNullOrEmpty(imagepath))
            {
                AndroidJavaObject imageObject;
                using (var uriClass = new AndroidJavaClass("android.net.Uri"))
                {
                    imageObject = uriClass.CallStatic<AndroidJavaObject>("parse", "file://" + imagepath);
                }
                intentObject.Call<AndroidJavaObject>("addFlags", 0x80000).Dispose();
                intentObject.Call<AndroidJavaObject>("setType", "image/jpeg")
                    .Dispose();
                intentObject.Call<AndroidJavaObject>("putExtra", "android.intent.extra.STREAM", imageObject)
                    .Dispose();
            }
            else
            {
                intentObject.Call<AndroidJavaObject>("setType", "text/plain").Dispose();
            }
            intentObject.Call<AndroidJavaObject>("putExtra", "android.intent.extra.SUBJECT", subject).Dispose();
            intentObject.Call<AndroidJavaObject>("putExtra", "android.intent.extra.TEXT", message).Dispose();

            // CallStatic on the intent object reaches Intent.createChooser; the title argument is
            // null.
            var chooser = intentObject.CallStatic<AndroidJavaObject>("createChooser", intentObject, null);

            using (var unityPlayer = new AndroidJavaClass("com.unity3d.player.UnityPlayer"))
            using (var currentActivity = unityPlayer.GetStatic<AndroidJavaObject>("currentActivity"))
            {
                // The chooser is started from the current Unity activity.
                currentActivity.Call("startActivity", chooser);
            }
        }
    }

    #endregion

    #region Fetch
    /// <summary>
    /// Asks the cache only for the header. The end index is the header length minus one, so a
    /// 64-byte header requests bytes 0 to 63. replay_id is kept so that DownloadFullReplay can
    /// fetch the same entry.
    /// </summary>
    private void FetchReplayMetaThenShowInfo (string id)
    {
        EnableInteraction(false);

        SetLoading();
        SetLoadingFeedback(Translation.Get("onlinereplays.gettingmeta"));

        replay_id = id;

        replayFilesCache.FetchBytes(replay_id, dataURL, 0, BrakesReplay.GetHeaderLength() - 1, OnReplayDataFetch);
    }

    /// <summary>
    /// A null result means the fetch failed. A header that does not parse shows the replay's own
    /// error and dismisses both popups. Interaction is restored at the end of every path.
    /// </summary>
    private void OnReplayDataFetch (byte[] data)
    {
        if (data == null)
        {
            ShowErrorMsg(BaseReplay.Error.Unknown);

            Clear();
        }
        else
        {
            replay = new BrakesReplay();

            // Called with true here, and with false for the full file in DownloadFullReplay.
            if (replay.LoadDataFromMemory(data, true))
            {
                SetLoaded();

                UpdateState();
            }
            else
            {
                ShowErrorMsg(replay.GetError());

                DismissAll();
            }
        }

        EnableInteraction(true);
    }

    /// <summary>
    /// Opens the game's store page; both update buttons in ShowErrorMsg lead here.
    /// </summary>
    public static void GoToStore()
    {
        string url = string.Empty;

        url = "https://play.google.com/store/apps/details?id=com.melrerix.failybrakes";

        if (!string.IsNullOrEmpty(url))
            Application.OpenURL(url);
    }

    /// <summary>
    /// Maps a load error to a dialog. None and Unknown share one message. RulesHashError and
    /// NewerVersion offer update (button 0, which opens the store) or cancel. OlderVersion and
    /// WrongVersion offer only okay. Every choice except update clears the screen through
    /// DismissAll.
    /// </summary>
    private void ShowErrorMsg (BaseReplay.Error error)
    {
        switch(error)
        {
            case BaseReplay.Error.None:
            case BaseReplay.Error.Unknown:
                dynamicDialog.Show("Error", Translation.Get("onlinereplays.Unknown"),
                    null, false,
                    (result) => { DismissAll(); }, Translation.Get("popup.okay"));
                break;

            case BaseReplay.Error.RulesHashError:

                dynamicDialog.Show("Error", Translation.Get("onlinereplays.RulesHashError"),
                    (result) => {
                        if(result == 0)
                        {
                            GoToStore();
                        }
                        else
                        {
                            DismissAll();
                        }
                    }, Translation.Get("onlinereplays.update"), Translation.Get("popup.cancel"));

                break;

            case BaseReplay.Error.NewerVersion:
                dynamicDialog.Show("Error", Translation.Get("onlinereplays.NewerVersion"),
                    (result) => {
                        if(result == 0)
                        {
                            GoToStore();
                        }
                        else
                        {
                            DismissAll();
                        }
                    }, Translation.Get("onlinereplays.update"), Translation.Get("popup.cancel"));
                break;
            case BaseReplay.Error.OlderVersion:
                dynamicDialog.Show("Error", Translation.Get("onlinereplays.OlderVersion"),
                    (result) => { DismissAll(); }, Translation.Get("popup.okay"));
                break;
            case BaseReplay.Error.WrongVersion:
                dynamicDialog.Show("Error", Translation.Get("onlinereplays.versionmajorwrong"),
                    (result) => { DismissAll(); }, Translation.Get("popup.okay"));
                break;
        }
    }
    #endregion

    #region Replay Data
    /// <summary>
    /// Fetches the whole file under the same cache key as the header, so replay_id and dataURL must
    /// still be set from the meta fetch. The parsed replay replaces the header-only one, and
    /// OnComplete runs only if it loads. On failure the error dialog shows and the data is cleared.
    /// </summary>
    private void DownloadFullReplay (System.Action OnComplete)
    {
        EnableInteraction(false);

        SetLoading();
        SetLoadingFeedback(Translation.Get("onlinereplays.gettingfile"));

        replayFilesCache.FetchBytes(replay_id, dataURL, (replayData) => {

            if(replayData == null)
            {
                ShowErrorMsg(BaseReplay.Error.Unknown);

                Clear();
            }
            else
            {
                replay = new BrakesReplay();

                if (replay.LoadDataFromMemory(replayData, false))
                {
                    // Marks the replay as downloaded before it is handed on.
                    replay.WasDownloaded = true;
                    OnComplete();
                }
                else
                {
                    ShowErrorMsg(replay.GetError());

                    Clear();
                }
            }

            EnableInteraction(true);
        });
    }
    #endregion

    #region Data
    /// <summary>
    /// Nulls the replay state; a later fetch needs a new deep link to set dataURL again.
    /// </summary>
    private void Clear ()
    {
        dataURL = null;
        replay_id = null;
        replay = null;
    }
    #endregion

    #region Navigation
    /// <summary>
    /// Fades out over 0.5 s, switches the HUD to the game, sets quickRestart before restarting,
    /// then dismisses this screen and fades back in. The replay was already queued in
    /// ResolveChallenge, so DismissAll only drops this screen's own reference.
    /// </summary>
    private void GoToGame ()
    {
        Fader.instance.FadeOut(0.5f, false, ()=> {

            HUDManager.instance.GoToScreen(HUDManager.Screen.Game);
            StartScreen.quickRestart = true;
            GameManager.instance.Restart(false, true, false);

            DismissAll();

            Fader.instance.FadeIn(0.5f, false);
        });
    }

    #endregion

    #region Deeplink
    public static void RegisterDeeplinkHandlers ()
    {
        // The challenge link: args "id", the replay's id, and "url", where its data is served. It is
        // fetched at once when the screen is up, or when the screen next comes up.
        DraranorMessages.Action.RegisterDeeplink("challenge", (command, path, args) => {
            // as string yields null if the argument is not a string.
            string id = args["id"] as string;
            string url = args["url"] as string;
            // Only the latest link is kept, and the closure captures its id and url.
            onLoad = (screen) => {
                screen.dataURL = url;
                screen.FetchReplayMetaThenShowInfo(id);
            };
            // If a screen is enabled, the request runs at once through the static instance;
            // otherwise OnEnable runs it later.
            if (bActive)
                instance.PendDeeplinkCheck();
        });
    }
    #endregion

    #region Deeplink Utility
    /// <summary>
    /// Runs the pending request on this screen and clears it, so each link is handled at most once.
    /// </summary>
    private void PendDeeplinkCheck ()
    {
        if (onLoad == null)
            return;

        onLoad(this);
        onLoad = null;
    }

    /// <summary>
    /// Caches the CanvasGroup on first use; the object needs one for interaction to be toggled.
    /// </summary>
    void EnableInteraction (bool on)
    {
        if(!cg)
            cg = GetComponent<CanvasGroup>();

        cg.interactable = on;
    }
    #endregion

}
