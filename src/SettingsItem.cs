using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// One row of the settings tab: its name and its value.
/// </summary>
public class SettingsItem : MonoBehaviour {
	public Text Label;
	public Text Setting;
}
