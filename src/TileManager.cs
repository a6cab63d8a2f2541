/*
 * Owns every TileChunk by chunk coordinate and drives them as one world. activateChunks fixes the
 * active area to the chunks' bounding box, links and stitches neighbours, and sizes the flat
 * activeTiles and solids arrays that UpdateChunk fills and getActive reads. Step advances the
 * automaton in two passes, and getChunkAt creates and registers a chunk for any missing location.
 * Cleanup removes unregistered or empty chunks and merges duplicate holders.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

using UnityEngine;

[ExecuteInEditMode]
public class TileManager : MonoBehaviour {

	public GameObject talkyprefab;
	
	public static int fast = 128;
	public static int BrushSize;

	[HideInInspector]
	public Palette palette;

	public static int activeZone = 2;
	/// <summary>
	/// Static, so all managers share these; activateChunks replaces the starting 4 with the
	/// bounding box size.
	/// </summary>
	public static int activeChunkHCount = 4;
	public static int activeChunkVCount = 4;

	[NonSerialized]
	public int activeX;
	[NonSerialized]
	public int activeY;
	[NonSerialized]
	public int sizeX;
	[NonSerialized]
	public int sizeY;

	[NonSerialized]
	public Vector3 editing = new Vector3(0,0,0);
	/// <summary>
	/// Row-major with width activeChunkHCount * count; these first sizes hold until activateChunks
	/// reallocates.
	/// </summary>
	[NonSerialized]
	public Tile[] activeTiles = new Tile[activeChunkHCount * TileChunk.count * activeChunkVCount * TileChunk.count];
	[NonSerialized]
	public bool[] solids = new bool[activeChunkHCount * TileChunk.count * activeChunkVCount * TileChunk.count];
	[NonSerialized]
	public Coord activeChunksLoc = Coord.zero;
	public Dictionary<Coord, TileChunk> chunks = new Dictionary<Coord, TileChunk>();

	public static int ntiles = 64;
	[HideInInspector]
	public static int numTiles = 64;
	[HideInInspector]
	public Material Material;
	/// <summary>
	/// Returned by getActive for positions outside the active area.
	/// </summary>
	public static Tile airTile = new Tile ();
	public static TileChunk air = new TileChunk ();

	Transform _chunkHolder;

	IEnumerator automata = null;

	float time = 0;
	long avg_frame = 0;
	long worst = 0;

	CameraMan _man;
	public CameraMan man { 
		get {
			if (_man != null) return _man;
			return _man = CameraMan.Get ();
		} 
	}

	Player _player;
	public Player player {
		get {
			if (_player != null) return _player;
			return _player = Player.Get ();
		}
	}

	[NonSerialized]
	public int frame = 0;
	[NonSerialized]
	public int stepper = 0;

	static TileManager _instance;

	int resetting = 0;

	/// <summary>
	/// Caches the first TileManager found; returns null while none exists and searches again on
	/// each call.
	/// </summary>
	public static TileManager Get() {
		if (_instance == null) {
			_instance = (TileManager) FindObjectOfType(typeof(TileManager));
		}

		return _instance;
	}

	public Rect ActiveZone { get { 
			return new Rect (activeChunksLoc.X * TileChunk.count, activeChunksLoc.Y * TileChunk.count,
					activeChunkHCount * TileChunk.count, activeChunkVCount * TileChunk.count); }  }

	public Transform chunkHolder { 
		get
		{ 
			if (_chunkHolder == null) {
				GameObject go = GameObject.Find ("Chunks");
				if (go == null) {
					go = new GameObject ("Chunks");
				}
				_chunkHolder = go.transform;
			}
			return _chunkHolder;
		} 
	}


	void Start() {
		if (palette == null) {
			palette = new Palette();
		}
		air.Clear ();
	}

	/// <summary>
	/// Keeps the first chunk for a location; a duplicate returns false and is not stored.
	/// </summary>
	public bool Register(TileChunk chunk) {
		if(!chunks.ContainsKey(chunk.loc)) {
			chunks[chunk.loc] = chunk;
			return true;
		}
		return false;
	}

	/// <summary>
	/// Destroys chunk objects not registered under their own loc, then chunks whose 20 by 20
	/// interior is all Sprite 0, then merges several Chunks holders into one.
	/// </summary>
	public void Cleanup() {
		var destroyed = new HashSet<TileChunk>();
		var actual = new HashSet<TileChunk>(chunks.Values);
		foreach(var c in FindObjectsOfType<TileChunk>()) {
			if(!(actual.Contains(c) && chunks.ContainsKey(c.loc) && chunks[c.loc] == c)) {
				DestroyImmediate(c.gameObject);
			}
		}
		foreach(var ch in chunks.Values) {
			bool empty = true;
			for (int i = 1; i < TileChunk.count + 1; i++) {
				for (int j = 1; j < TileChunk.count + 1; j++) {
					int index = i * TileChunk.countPadded + j;
					Tile c = ch.tiles [index];
					if (c.Sprite != 0)
						empty = false;
				}
			}
			if (empty)
				destroyed.Add(ch);
		}
		// Empty chunks are collected first because removing from chunks while iterating its Values
		// would throw.
		foreach(var ch in destroyed) {
			chunks.Remove(ch.loc);
			if (ch != null && ch.gameObject != null)
				DestroyImmediate (ch.gameObject);
		}

        GameObject primary = null;
        // Holders without children are destroyed; the first non-empty one is kept and the others
        // hand it their children. ToList snapshots the children because reparenting changes the
        // collection being walked.
        foreach (var found in Resources.FindObjectsOfTypeAll<GameObject>())
        {
            if(found.name == "Chunks") {
                if (found.transform.childCount == 0)
                    DestroyImmediate(found);
                else if (primary == null)
                {
                    primary = found;
                } else {
                    foreach (Transform child in found.transform.Cast<Transform>().ToList())
                        child.parent = primary.transform;
                    DestroyImmediate(found);
                }
            }
        }
	}

	/// <summary>
	/// Sets the active area to the bounding box of all chunks. With no chunks the area is empty.
	/// </summary>
	void activateChunks() {
		// The starting values let the first chunk set both bounds; with no chunks they are
		// replaced so both counts become -1 - 0 + 1 = 0.
		var minX = int.MaxValue;
		var minY = int.MaxValue;
		var maxX = int.MinValue;
		var maxY = int.MinValue;

		foreach (var c in chunks) {
			minX = Mathf.Min(minX, c.Value.loc.X);
			minY = Mathf.Min(minY, c.Value.loc.Y);
			maxX = Mathf.Max(maxX, c.Value.loc.X);
			maxY = Mathf.Max(maxY, c.Value.loc.Y);
		}
		if (chunks.Count == 0) {
			minX = minY = 0;
			maxX = maxY = -1;
		}
		activeChunksLoc = new Coord(minX, minY);
		activeChunkHCount = maxX - minX + 1;
		activeChunkVCount = maxY - minY + 1;
		activeTiles = new Tile[activeChunkHCount * TileChunk.count * activeChunkVCount * TileChunk.count];
		solids = new bool[activeChunkHCount * TileChunk.count * activeChunkVCount * TileChunk.count];
		activeX = TileChunk.count * activeChunksLoc.X;
		activeY = TileChunk.count * activeChunksLoc.Y;
		sizeX = activeChunkHCount * TileChunk.count;
		sizeY = activeChunkVCount * TileChunk.count;
		// getChunkAt creates any missing chunk, so gaps in the box and the ring of neighbours just
		// outside it get empty chunks; neighbours run CheckSetup so their masks exist before
		// stitching.
		for (int i = 0; i < activeChunkHCount; i++) {
			for (int j = 0; j < activeChunkVCount; j++) {
				var loc = new Coord(activeChunksLoc.X + i, activeChunksLoc.Y + j);

				var c = getChunkAt(loc);

				c.nc= getChunkAt (loc + Coord.N);
				c.nc.CheckSetup ();
				c.sc= getChunkAt (loc + Coord.S);
				c.sc.CheckSetup ();
				c.ec= getChunkAt (loc + Coord.E);
				c.ec.CheckSetup ();
				c.wc= getChunkAt (loc + Coord.W);
				c.wc.CheckSetup ();

				c.stitch ();
			}
		}
	}

	/// <summary>
	/// All chunks step before any swaps, so every Step reads the same generation and all buffer
	/// writes finish before they become tiles.
	/// </summary>
	public void Step() {
		for (int i = 0; i < activeChunkHCount; i++) {
			for (int j = 0; j < activeChunkVCount; j++) {
				var loc = new Coord(activeChunksLoc.X + i, activeChunksLoc.Y + j);
				var c = getChunkAt(loc);
				c.Step ();
			}
		}

		for (int i = 0; i < activeChunkHCount; i++) {
			for (int j = 0; j < activeChunkVCount; j++) {
				var loc = new Coord(activeChunksLoc.X + i, activeChunksLoc.Y + j);
				var c = getChunkAt(loc);
				c.Swap ();
			}
		}
	}

	/// <summary>
	/// Only in the editor, marker tiles become checkpoint objects, the first and last get palettes
	/// from the current conversation's act, and 25 steps are run ahead.
	/// </summary>
	public void SetInitialState(LevelConvo current) {
		activateChunks();

		if (Application.isEditor) {
            Debug.Log("INITIALIZING TILES");
			// Find all checkpoints
			var checkPoints = new List<POI> ();
			// Existing POIs are gathered before new checkpoints are made, so only the old ones are
			// destroyed below.
			var existing = FindObjectsOfType<POI>().ToList();
			foreach (TileChunk ch in chunks.Values) {
				Tile[] ctiles = ch.tiles;
				int X = ch.loc.X * TileChunk.count;
				int Y = ch.loc.Y * TileChunk.count;
				for (int i = 1; i < TileChunk.count + 1; i++) {
					for (int j = 1; j < TileChunk.count + 1; j++) {
						int index = i * TileChunk.countPadded + j;
						Tile c = ctiles [index];
						// Sprite 7 makes a plain checkpoint, 3590 a Baby one and 3591 a Nightmare
						// one, each placed at X + i, Y + j with i and j counted from 1.
						if (c.Sprite == 7) {
							var pos = new Vector3 (X + i, Y + j);
							var cp = new GameObject ("Checkpoint").AddComponent<POI> ();
							cp.Checkpoint = true;
							cp.transform.position = pos;
							checkPoints.Add (cp);
						}
						if (c.Sprite == 3590) {
							var pos = new Vector3 (X + i, Y + j);
							var cp = new GameObject ("Checkpoint").AddComponent<POI> ();
							cp.Baby = true;
							cp.Checkpoint = true;
							cp.transform.position = pos;
							checkPoints.Add (cp);
						}
						if (c.Sprite == 3591) {
							var pos = new Vector3 (X + i, Y + j);
							var cp = new GameObject ("Checkpoint").AddComponent<POI> ();
							cp.Nightmare = true;
							cp.Checkpoint = true;
							cp.transform.position = pos;
							checkPoints.Add (cp);
						}
					}
				}
			}
			checkPoints.Sort ((a, b) => a.transform.position.x.CompareTo (b.transform.position.x));
			var convo = talkyprefab.GetComponent<Talky> ();
			if (checkPoints.Count > 1 && current != null && convo.Texts.Length >= 5) {
				// The act entry is the conversation's index divided by Talky.actCount: index 7
				// with actCount 3 selects entry 2.
				var directory = convo.Texts [convo.IndexOf (current) / Talky.actCount].Palette;

				foreach (var e in existing)
					DestroyImmediate (e.gameObject);

				checkPoints[0].RegPal = checkPoints.Last().RegPal = directory.GetComponent<POI>().RegPal;
				checkPoints[0].NitePal = checkPoints.Last().NitePal = directory.GetComponent<POI>().NitePal;
			}
			for (int i = 0; i < 25; i++)
				Step ();
		}
	}

	public void UpdateChunks()
	{
		for (int i = 0; i < activeChunkHCount; i++) {
			for (int j = 0; j < activeChunkVCount; j++) {
				var loc = new Coord(activeChunksLoc.X + i, activeChunksLoc.Y + j);
				var c = getChunkAt(loc);
				if(c!=null) c.UpdateChunk (this);
			}
		}
	}

	void Update () {
	}

	/// <summary>
	/// Converts a world tile coordinate to chunk-local and may create the chunk: (-1, 5) falls in
	/// chunk (-1, 0) at local (19, 5).
	/// </summary>
	public Tile get(Coord coord) {
		var chunk = getChunkFor (coord);
		Coord delta = coord - chunk.loc * TileChunk.count;
		return chunk.GetTile (delta);
	}

	/// <summary>
	/// Floors the position, so x 41.7 with activeX 40 gives column 1; outside the active area the
	/// shared airTile comes back.
	/// </summary>
	public Tile getActive(Vector3 pos) {
		var xr = Mathf.FloorToInt(pos.x);
		var yr = Mathf.FloorToInt(pos.y);

		int x = xr - activeX;
		int y = yr - activeY;

		if (x < 0 || x >= sizeX || y < 0 || y >= sizeY)
			return airTile;
		else
			return activeTiles [x + y * sizeX];
	}

	public Tile getActive(Coord pos) {
		int x = pos.X - activeX;
		int y = pos.Y - activeY;

		if (x < 0 || x >= activeChunkHCount * TileChunk.count || y < 0 || y >= activeChunkVCount * TileChunk.count)
			return airTile;
		else
			return activeTiles [x + y * TileChunk.count * activeChunkHCount];
	}

	/// <summary>
	/// Same index as getActive but without a range check, so callers must keep pos inside the
	/// active area.
	/// </summary>
	public int getIndex(Coord pos) {
		int x = pos.X - activeX;
		int y = pos.Y - activeY;

		return x + y * TileChunk.count * activeChunkHCount;
	}

	public TileChunk getChunkFor(Coord c) {
		// Float division then floor rounds negatives down: x = -1 gives -0.05 and chunk -1, where
		// integer division would give 0.
		var chunkLoc = new Coord(Mathf.FloorToInt((float)c.X / TileChunk.count), Mathf.FloorToInt((float)c.Y / TileChunk.count));
		return getChunkAt(chunkLoc);
	}

	public TileChunk getChunkAt(Coord pos) {
		TileChunk value;
		chunks.TryGetValue (pos, out value);
		if (value == null)
		 {
			// AddComponent runs OnEnable while initialized is still false, so Init is called here
			// after loc is set; storing the chunk first makes Init's Register return false, and
			// initialized lets later OnEnable calls redo Init.
			var go = new GameObject ("Chunk");
			go.transform.parent = chunkHolder;

			var tile = go.AddComponent<TileChunk> ();
			tile.loc = pos;
			chunks [pos] = tile;

			tile.initialized = true;
			tile.Init ();
			value = tile;
		}
		return value;
	}
}
