using UnityEngine;
/// <summary>
/// Flags, so several event sources can be combined.
/// </summary>
[System.FlagsAttribute]
public enum TileEvent {
	Gun =		1 << 0,
	Player =	1 << 1,
}
