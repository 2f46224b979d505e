/*
 * Fills one leaderboard row from a ReplayMetaData, finding the name, rank and distance texts and
 * the social button by child name.
 */
using UnityEngine;
using UnityEngine.UI;

public class LeaderboardEntry : MonoBehaviour 
{
    [System.NonSerialized] public Text nameText;
    [System.NonSerialized] public Text rankText;
    [System.NonSerialized] public Text distanceText;
    [System.NonSerialized] public Button button;

    private ReplayMetaData replay;

    void Start() {
        AssignFields();
        button.onClick.AddListener(() => {
        });
    }

    public void Setup(ReplayMetaData metadata) {
        replay = metadata;
        enabled = true;

        // Fields are looked up here as well as in Start, so Setup still works when it runs before
        // Start.
        AssignFields();

        nameText.text = replay.GetName();
        distanceText.text = replay.GetDistance();
        rankText.text = replay.GetRank();

        gameObject.SetActive(true);
    }

    private void AssignFields() {
        Transform root = transform;
        button = root.Find("SocialButton").GetComponent<Button>();
        nameText = root.Find("Name").GetComponent<Text>();
        rankText = root.Find("Rank").GetComponent<Text>();
        distanceText = root.Find("Distance").GetComponent<Text>();
    }
}
