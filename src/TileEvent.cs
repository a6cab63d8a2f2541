using UnityEngine;
[System.FlagsAttribute]
public enum TileEvent {
	/// <summary>
	/// Flags, so several event sources can be combined.
	/// </summary>
	Gun =		1 << 0,
	Player =	1 << 1,
}
