using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// One row of the pause menu's level list.
/// </summary>
public class LevelItem : MonoBehaviour {
	public Text levelname;
	public Image current;
	/// <summary>
	/// Carries an Animator whose "Frame" shows the level's progress.
	/// </summary>
	public Image progress;
}
