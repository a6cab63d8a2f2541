using UnityEngine;

/// <summary>
/// Touch button of the main menu leaderboard: while Touched, MenuCam shows the board.
/// </summary>
public class LeaderboardThing : MonoBehaviour {
	public static bool Touched;
}
