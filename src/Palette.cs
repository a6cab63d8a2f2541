using System;

/// <summary>
/// The tile types of the 64x64 atlas, one per sprite index.
/// </summary>
[Serializable]
public class Palette {
	public const int Count = 64 * 64;
	public TileType[] types;

	public Palette() {
		types = new TileType[Count];
		for (int i = 0; i < Count; i++) {
			types[i] = new TileType { Sprite = i };
		}
	}
}
