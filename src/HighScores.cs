using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The main menu's leaderboard panel; a CanvasGroup on the same object fades it.
/// </summary>
public class HighScores : MonoBehaviour {
	public Text WorldTitle;
	public Text WorldNames;
	public Text WorldScores;
	public Text FriendsTitle;
	public Text FriendNames;
	public Text FriendScores;
	public Graphic WorldBox;
	public Graphic FriendsBox;
}
