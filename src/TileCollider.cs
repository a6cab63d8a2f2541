using UnityEngine;

public class TileCollider : MonoBehaviour {
	/// <summary>
	/// Position used with owner.
	/// </summary>
	public Coord loc;
	public TileChunk owner;
}
