/*
 * Builds the missions screen: a header showing the player's rank and progress, a scrolling list of
 * mission rows, and a popup listing every rank. On each enable, FillScreen hands callbacks to
 * GameServices. Allocate callbacks size the arrays, and fill callbacks clone a hidden template
 * row, populate it and store it at the next index. Index and array are reset together when the
 * screen is disabled, which destroys all clones so the next enable starts empty. Back, from the
 * button or the Escape key, returns to whichever screen was showing before this one opened.
 */
using UnityEngine;
using UnityEngine.UI;
public class MissionScreen : MonoBehaviour
{
    public const string MISSION_ICON_PATH = "Common/MissionIcons";
    public const string RANK_ICON_PATH = "Common/RankIcons";
    /// <summary>
    /// Indexed directly by rank number in both FillRankStub and FillPlayerRank, so it needs an
    /// entry for every rank the services report.
    /// </summary>
    public Sprite[] rankIcons;

    private MissionStub[] missions;
    private Transform missionsContentRoot;
    private Transform missionStubTemplate;
    /// <summary>
    /// Next free slot in missions; it grows by one per FillMissionStub call and returns to 0 only
    /// in DestroyMissions.
    /// </summary>
    private int missionIndex;

    private RankInfo rankInfo;
    /// <summary>
    /// Looks up the header widgets once in the constructor, so Fill only assigns values; every path
    /// must exist under the given root or the lookup throws.
    /// </summary>
    private struct RankInfo
    {
        private Image fillImg;
        private Text infoTxt;
        private Text rankTxt;
        private Image rankIcon;

        public RankInfo(Transform root)
        {
            fillImg = root.Find("ProgressBar/Color/Fill").GetComponent<Image>();
            infoTxt = fillImg.GetComponentInChildren<Text>();
            rankTxt = root.Find("Title").GetComponent<Text>();
            rankIcon = root.Find("Badge").GetComponent<Image>();
        }
        public void Fill(string title, float progression, string info, Sprite badge)
        {
            fillImg.fillAmount = progression;
            infoTxt.text = info;
            rankTxt.text = title;
            rankIcon.sprite = badge;
        }
    }
    private RankStub[] ranks;
    /// <summary>
    /// One row of the rank popup; gameObject is public so DestroyRanks can destroy the cloned row.
    /// </summary>
    private struct RankStub
    {
        public enum State
        {
            Before,
            Current,
            Later
        }
        private Text nameTxt;
        private Text goalTxt;
        private Text rewardTxt;
        private Image badgeImg;
        private GameObject earned;
        public GameObject gameObject;

        public RankStub(Transform root)
        {
            nameTxt = root.Find("Info/Name").GetComponent<Text>();
            goalTxt = root.Find("Info/Goal").GetComponent<Text>();
            rewardTxt = root.Find("Rewards/Text").GetComponent<Text>();
            badgeImg = root.Find("Info/Badge").GetComponent<Image>();
            earned = root.Find("Earned").gameObject;
            gameObject = root.gameObject;
        }

        /// <summary>
        /// isCurrent toggles the Earned marker, and FillRankStub passes the rank description in as
        /// the rewards text.
        /// </summary>
        public void Fill(string name, string goal, Sprite badge, bool isCurrent, string rewards)
        {
            nameTxt.text = name;
            goalTxt.text = goal;
            badgeImg.sprite = badge;
            earned.SetActive(isCurrent);
            rewardTxt.text = rewards;
        }
    }
    private PopupDialog rankInfoPopup;
    private Transform rankInfoContentRoot;
    private Transform rankInfoStubTemplate;
    /// <summary>
    /// Next free slot in ranks, reset to 0 by DestroyRanks.
    /// </summary>
    private int rankIndex;

    private int playerRank;
    private HUDManager.Screen lastScreen;

    private void Awake()
    {
        Button backButton = transform.Find("Back").GetComponent<Button>();
        backButton.onClick.AddListener(Back);

        rankInfo = new RankInfo(transform.Find("RankInfo"));

        // The include-inactive flag lets this find the popup while it is hidden.
        rankInfoPopup = GetComponentInChildren<PopupDialog>(true);
        rankInfoContentRoot = rankInfoPopup.transform.Find("Dialog/Items/Viewport/Content");
        Button rankInfoBtn = transform.Find("ViewRanks").GetComponent<Button>();
        rankInfoBtn.onClick.AddListener(() =>
        {
            AudioManager.instance.PlaySoundEffect(AudioManager.SoundType.UI_Select);
            rankInfoPopup.Show();
        });

        missionsContentRoot = transform.Find("Scrollview/Viewport/Content");
        missionStubTemplate = missionsContentRoot.Find("Item");
        // The template is hidden and only ever cloned; each clone is activated right after
        // instantiation, so the template itself never appears as a row.
        missionStubTemplate.gameObject.SetActive(false);

        rankInfoStubTemplate = rankInfoContentRoot.Find("Stub");
        rankInfoStubTemplate.gameObject.SetActive(false);

        missions = null;
        missionIndex = 0;
        rankIndex = 0;
    }

    private void OnEnable()
    {
        // Recorded on every enable so Back goes to the screen that opened this one.
        lastScreen = HUDManager.instance.GetLastScreen();
        FillScreen();
    }
    private void OnDisable()
    {
        // Clones are destroyed here, so re-enabling rebuilds both lists instead of appending
        // duplicates.
        DestroyMissions();
        DestroyRanks();
    }

    private void Update()
    {
        if (Input.GetKeyDown(KeyCode.Escape))
        {
            Back();
        }
    }

    private void Back()
    {
        HUDManager.instance.GoToScreen(lastScreen);
        AudioManager.instance.PlaySoundEffect(AudioManager.SoundType.UI_Button_Back);
    }

    private void FillScreen()
    {
        // FillPlayerRank sets playerRank, which FillRankStub compares against to mark the current
        // rank. Each allocate callback must run before its fill callback, because the fill
        // callback writes into the array the allocate callback creates.
        GameServices.CreateRankStub(FillPlayerRank);
        GameServices.CreateAchievementStubs(AllocateMissionList, FillMissionStub);
        GameServices.CreateOtherRankStubs(AllocateRankList, FillRankStub);
    }

    private void AllocateRankList(int qty)
    {
        ranks = new RankStub[qty];
    }

    private void FillRankStub(int rank, string name, string desc, long distGoal, string reward, long rewardQty)
    {
        // Only the row whose rank equals the player's rank shows the Earned marker.
        bool isCurrent = rank == playerRank;
        Transform stubTransform = Instantiate(rankInfoStubTemplate, rankInfoContentRoot); ;
        RankStub newRank = new RankStub(stubTransform);
        stubTransform.gameObject.SetActive(true);
        // Integer division of a long truncates: a goal of 2500 appears as 2.
        newRank.Fill(name, Translation.Format("missions.travelled", distGoal / 1000), rankIcons[rank], isCurrent, desc);
        // Each call takes the next slot, so more fill calls than the qty given to AllocateRankList
        // would run past the array.
        ranks[rankIndex++] = newRank;
    }

    private void AllocateMissionList(int qty)
    {
        missions = new MissionStub[qty];
    }

    private void FillMissionStub(string name, string description, float ratio, string[] rewards, int[] qtys, string icon)
    {
        MissionStub mission = Instantiate(missionStubTemplate, missionsContentRoot.transform).GetComponent<MissionStub>();
        mission.gameObject.SetActive(true);

        // A null or empty icon name leaves the sprite null, and MissionStub then keeps the icon
        // already on the prefab.
        Sprite iconSprite = string.IsNullOrEmpty(icon) ? null : Resources.Load<Sprite>(MISSION_ICON_PATH + "/" + icon); ;
        mission.SetValues(name, description, ratio, rewards, qtys,iconSprite);
        missions[missionIndex++] = mission;
    }

    private void FillPlayerRank(int index, string name, string description, float progress, long value, long valueToNext)
    {
        playerRank = index;
        // Both values truncate under integer division: 1999 and 3000 become 1 and 3.
        string info = Translation.Format("missions.rankingdistance", value / 1000, valueToNext / 1000);
        rankInfo.Fill(name, progress, info, rankIcons[index]);
    }

    private void DestroyMissions()
    {
        if (missions == null) return;
        for (int i = 0; i < missions.Length; ++i)
        {
            // Slots that were allocated but never filled are still null and are skipped.
            if (missions[i] != null) Destroy(missions[i].gameObject);
        }
        missions = null;
        missionIndex = 0;
    }

    private void DestroyRanks()
    {
        if (ranks == null) return;
        for (int i = 0; i < ranks.Length; ++i)
        {
            Destroy(ranks[i].gameObject);
        }
        ranks = null;
        rankIndex = 0;
    }
}
