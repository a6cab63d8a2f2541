/*
 * Marks a scene point with flags, overlay and text settings, a character and voice clip, and two
 * palettes, choosing the nightmare palette when that game mode is active.
 */
using UnityEngine;
using System;

public class POI : MonoBehaviour {
	public bool Checkpoint = true;
	[NonSerialized]
	public int Deaths;
	public bool OverrideStart;

	public bool Nightmare;
	public bool Baby;
	public float AvgSecondsBetweenStrikes = 5.0f;
	public Color OverlayInner = Color.white;
	public Color OverlayOuter = Color.black;
	[Range(0.001f,1.0f)]
	public float OverlaySize = 1.0f;

	[TextArea(3,3)]
	public string Text;
	public float Duration;

	public Character Character;
	public AnimationClip clip;
	public float startVoice;

	/// <summary>
	/// Returns NitePal in Nightmare mode, RegPal otherwise.
	/// </summary>
	public ColorPalette Palette {
		get {
			return MenuCam.Mode == GameMode.Nightmare ? NitePal : RegPal;
		}
	}
	
	public ColorPalette RegPal;
	public ColorPalette NitePal;

}
