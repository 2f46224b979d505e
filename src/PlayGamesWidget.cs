/*
 * An empty component; it defines no members or behaviour.
 */
using UnityEngine;
using UnityEngine.SocialPlatforms;

public class PlayGamesWidget : MonoBehaviour {
}
