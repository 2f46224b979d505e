/*
 * Declares an empty MonoBehaviour for the leaderboards screen, with no members.
 */
using UnityEngine;
using UnityEngine.UI;

public class LeaderboardsScreen : MonoBehaviour {
}
