using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The level HUD: the atomik counters, the notification box and the trial score box.
/// </summary>
public class Tally : MonoBehaviour {
	public Counter Points;
	public Counter Total;
	public CanvasGroup hud;

	public Text WorldMessage;
	public Text NotificationTitle;
	public GameObject TrialBox;
	public Text TrialBoxTitle;
	public Text AtomikScore;
	public Text DeathScore;
	public Text AtomikLabel;
	public Text DeathLabel;
	public Text LevelScore;
	public Text TotalScore;

	public AudioSource NotificationStart;
	public AudioSource NotificationEnd;

	public void SetValue(int points, int total) {
		Points.SetValue(points);
		Total.SetValue(total);
	}
}
