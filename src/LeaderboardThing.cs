using UnityEngine;
using UnityEngine.EventSystems;

/// <summary>
/// Touch button of the main menu leaderboard: while Touched, MenuCam shows the board.
/// </summary>
public class LeaderboardThing : MonoBehaviour, IPointerDownHandler, IPointerUpHandler {
	public static bool Touched;

	public void OnPointerDown(PointerEventData eventData) {
		Touched = true;
	}

	public void OnPointerUp(PointerEventData eventData) {
		Touched = false;
	}
}
