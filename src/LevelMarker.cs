using UnityEngine;

/// <summary>
/// A stop of the main menu carousel: a world with its talky, or a logo, quit or credits screen.
/// </summary>
public class LevelMarker : MonoBehaviour {
	public Talky talky;
	public SpriteRenderer Widget;
	public ColorPalette Basic;
	public ColorPalette Nightmare;
	/// <summary>
	/// Where the camera goes in Nightmare mode.
	/// </summary>
	public Transform NitemarePos;
}
