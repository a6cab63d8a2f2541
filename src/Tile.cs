using System;

/// <summary>
/// One cell of a chunk: its palette index and the bit mask of the rules it follows. A class, so the
/// chunk arrays, the stitched padding and the active array share one instance.
/// </summary>
[Serializable]
public class Tile {
	public int Sprite;
	public int follows;
}
