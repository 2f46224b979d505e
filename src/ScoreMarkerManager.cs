/*
 * Fetches the top 25 all-time leaderboard scores when a game starts and turns them into distance
 * markers in the world. It can add a "Ghost" entry for a challenged replay. The scores are sorted
 * high to low, and nextScore then walks from the lowest score upward. Each section, whether active
 * on arrival or added later through the AddScoreMarker event, gets the markers whose distance
 * falls inside it.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SocialPlatforms;

public class ScoreMarkerManager : MonoBehaviour {
	public static ScoreMarkerManager instance;
	const string LEADERBOARD_ID = "failyleaderboard";
	public GameObject markerPrefab;
	private LeaderboardScore[] scores;
	int nextScore = -1; // index of nextScore to look at
	
	void Awake() {
		instance = this;
	}
	void Start() {
		GameManager.onGameStarted += OnGameStarted;
		WorldSection.AddScoreMarker += AddMarkers;
	}
	void OnDestroy() {
		if(instance == this) instance = null;
		GameManager.onGameStarted -= OnGameStarted;
		WorldSection.AddScoreMarker -= AddMarkers;
	}
	void OnGameStarted() {
		// Clearing the scores here means sections built before the new scores arrive get no
		// markers, because AddMarkers returns while nextScore is -1.
		scores = null;
		nextScore = -1;
		Leaderboards.GetScores(LEADERBOARD_ID, true, GKLeaderboardTimeScope.AllTime, 0, 25, OnScoresReceived);
	}
	void OnScoresReceived(LeaderboardScore[] new_scores) {
		// An empty or failed fetch leaves nextScore at -1, so no markers are placed.
		if(new_scores == null || new_scores.Length == 0) return;
		var scoreList = new List<LeaderboardScore>(new_scores);
		if(BrakesReplayManager.ChallengingReplay()) {
			var s = new LeaderboardScore();
			s.player.displayName = "Ghost";
			s.value = (long)(BrakesReplayManager.ghostReplay.distance * 1000); // because we divide by 1000 in AddMarkers too...
			scoreList.Add(s);
		}
		scores = scoreList.ToArray();
		nextScore = scores.Length - 1;
		// Make sure descending order
		System.Array.Sort(scores, (x, y) => (int)(y.value - x.value));
		// Sections that already exist are handled here; later sections come through the
		// AddScoreMarker subscription.
		WorldBuilder.instance.ForEachActiveSection(AddMarkers);
	}
	public void AddMarkers(WorldSection section) {
		if(nextScore < 0) return;
		// Proceed with the check
		float endZ = section.GetEndPoint().position.z;
		float markerZ;
		do {
			// Scores are distances times 1000. For example, a value of 2,500,000 gives 2500 - 2000
			// = 500 on z.
			markerZ = (scores[nextScore].value / 1000.0f) - 2000; // offset by 2000 because of our begin-line
			// A marker beyond this section's end stops the loop and keeps nextScore. A later
			// section then places it and any higher scores.
			if(endZ < markerZ) break;
			GameObject go = Instantiate(markerPrefab);
			go.GetComponent<ScoreMarker>().Setup(section, markerZ, scores[nextScore].player.displayName);
		} while(--nextScore >= 0);
	}
}
