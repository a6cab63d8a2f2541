/*
 * Runs a cellular automaton over a 20 by 20 block of tiles and turns the result into meshes. Tiles
 * live in a 22 by 22 array whose outer ring is filled by stitch from the edges of the four
 * neighbouring chunks, so rules can look one cell past the chunk edge. Step reads tiles and writes
 * the next generation into a buffer of the same layout, and Swap moves it back, with the manager
 * stepping every chunk before swapping any. Setup, guarded by CheckSetup, rolls each tile's
 * per-rule mask, and UpdateChunk builds foreground and background quads from a sprite atlas.
 */
using System;

using UnityEngine;

[ExecuteInEditMode]
public class TileChunk : MonoBehaviour {
	/// <summary>
	/// Size of the random table shared by all chunks; each rule firing in Step reads 50 entries
	/// starting below 1062, so the highest index read is 1110.
	/// </summary>
	public const int NRAND = 1113; //Largest T output

	/// <summary>
	/// Chunk coordinate in chunk units; this chunk's first interior tile is world tile loc times
	/// count.
	/// </summary>
	[HideInInspector]
	public Coord loc;

	/// <summary>
	/// Padded grid indexed as (x + 1) * countPadded + (y + 1): x moves by 22 entries and y by 1,
	/// and indices 0 and 21 on each axis form the stitched border.
	/// </summary>
	[HideInInspector]
	public Tile[] tiles;
	Tile[] buffer;
	MeshFilter f;

	/// <summary>
	/// Set by TileManager.getChunkAt; when true, OnEnable reruns Init whenever the component is
	/// enabled again.
	/// </summary>
	public bool initialized = false;

	/// <summary>
	/// Neighbour links set by TileManager.activateChunks (N is +y, E is +x); stitch needs all four
	/// to be non-null.
	/// </summary>
	[NonSerialized]
	public TileChunk nc;
	[NonSerialized]
	public TileChunk sc;
	[NonSerialized]
	public TileChunk ec;
	[NonSerialized]
	public TileChunk wc;

	/// <summary>
	/// countPadded adds one border tile on each side, giving 22 and 484 entries; both are computed
	/// once when the class loads, so assigning count later leaves them unchanged.
	/// </summary>
	public static int count = 20;
	public static int countPadded = count + 2;
	public static int totalPadded = countPadded * countPadded;

	new Renderer renderer;
	/// <summary>
	/// Starts at -1, unlike mainRun's starting 0, so the first CheckSetup always runs Setup.
	/// </summary>
	[NonSerialized]
	public int currentRun = -1;
	int seedFrame = 0;
	/// <summary>
	/// Changing this static value makes every chunk rerun Setup on its next CheckSetup.
	/// </summary>
	public static int mainRun = 0;
	public static float[] rands = new float[NRAND];
	public bool empty = true;
	public bool marked;

	void OnEnable() {
		if (initialized) {
			Init();
		}
	}

	/// <summary>
	/// Returns early when no TileManager exists. Existing tiles of the right length are kept so
	/// serialized tile data survives, while buffer, being private and not serialized, is always
	/// rebuilt empty.
	/// </summary>
	public void Init() {
		TileManager tm = TileManager.Get();
		gameObject.isStatic = true;

		if (tm == null) {
			return;
		}

		tm.Register(this);

		if (tiles == null || tiles.Length != totalPadded) {
			tiles = new Tile[totalPadded];
			for (int i = 0; i < totalPadded; i++) {
				tiles[i] = new Tile();
			}
		}

		buffer = new Tile[totalPadded];
		for (int i = 0; i < totalPadded; i++) {
			buffer[i] = new Tile();
		}

		f = GetComponent<MeshFilter>();
		if (f == null) {
			f = gameObject.AddComponent<MeshFilter>();
		}


		// The Background child is only made when the chunk has no children, so repeated Init calls
		// add no more; UpdateChunk and DeleteMeshes look it up by this name.
		if (transform.childCount == 0) {
			var back = new GameObject("Background");
			back.transform.SetParent(transform, false);
			back.AddComponent<MeshFilter>();
			var mr = back.AddComponent<MeshRenderer>();
			mr.sortingLayerName = "BackgroundTiles";
			mr.sharedMaterial = tm.Material;
		}
		renderer = GetComponent<MeshRenderer>();
		if (renderer == null) {
			renderer = gameObject.AddComponent<MeshRenderer>();
		}
		renderer.sortingLayerName = "Tiles";
		renderer.sharedMaterial = tm.Material;
	}

	/// <summary>
	/// With w = 22, border x = 0 takes the west chunk's x = 20 (its last interior column), x = 21
	/// takes the east chunk's x = 1, y = 0 takes the south chunk's y = 20 and y = 21 takes the
	/// north chunk's y = 1.
	/// </summary>
	public void stitch() {
		int w = countPadded;

		// Each iteration updates one horizontal or vertical slice of a chunk.
		for (int i = 1; i < count + 1; i++) {
			tiles [i] = wc.tiles [(w- 2)*w + i];
			tiles [(w - 1)*w + i] = ec.tiles[w + i];
			tiles [i * w] = sc.tiles [i * w + w - 2];
			tiles [i * w + w - 1] = nc.tiles [i * w + 1];

			//Ignore the corner tiles.
			buffer [i] = wc.buffer [(w - 2)*w + i];
			buffer [(w - 1)*w + i] = ec.buffer[w + i];
			buffer [i * w] = sc.buffer [i * w + w - 2];
			buffer [i * w + w - 1] = nc.buffer [i * w + 1];
		}
	}

	/// <summary>
	/// Rolls each interior tile's follows mask from the global random stream: bit k is set when
	/// Random.value is at most rules[k].P of the tile's type, so P = 1 always sets it and P = 0.3
	/// sets it about 30% of the time.
	/// </summary>
	public void Setup() {
		var types = TileManager.Get().palette.types;

		for (int i = 0; i < count; i++) {
			for (int j = 0; j < count; j++) {
				int index = (i + 1) * countPadded + (j + 1);
				Tile t = tiles [index];
				TileType type = types[t.Sprite];

				bool good = false;
				int bits = 0;
				for (var k = 0; k < 10; k++) {
					good = UnityEngine.Random.value <= type.rules [k].P;
					bits |= (good ? 1 : 0) << k;
				}
				t.follows = bits; 
			}
		}
	}

	/// <summary>
	/// Moves buffer into tiles for interior cells and zeroes the buffer, so the next Step can treat
	/// Sprite 0 there as unclaimed.
	/// </summary>
	public void Swap() {
		for (int i = 0; i < count; i++) {
			for (int j = 0; j < count; j++) {
				int index = (i + 1) * countPadded + (j + 1);
				Tile t = tiles [index];
				Tile b = buffer [index];
				t.Sprite = b.Sprite;
				b.Sprite = 0;
				t.follows = b.follows;
				b.follows = 0;
			}
		}
	}

	//Gets a tile for the chunk.
	public Tile GetTile(Coord c) {
		// Accepts local coordinates 0 to 19; anything else, border included, gets a new blank Tile
		// that belongs to no grid.
		if (c.X >= 0 && c.X < count && c.Y >= 0 && c.Y < count) {
			return tiles [(c.X + 1) * countPadded + (c.Y + 1)];
		} else {
			return new Tile ();
		}
	}

	//Gets a buffered tile for the chunk.
	public Tile GetBuffer(Coord c) {
		// No range check: local -1 and 20 reach the border entries, so callers must stay within -1
		// to 20.
		return buffer [(c.X + 1) * countPadded + (c.Y + 1)];
	}


	public void Clear() {
		tiles = new Tile[totalPadded];
		for (int i = 0; i < totalPadded; i++) {
			tiles [i] = new Tile ();
		}

		buffer = new Tile[totalPadded];
		for (int i = 0; i < totalPadded; i++) {
			buffer [i] = new Tile ();
		}
	}

	public void DeleteMeshes() {
		DestroyImmediate(GetComponent<MeshFilter>().sharedMesh);

		var t = transform.Find("Background");
		var bmf = t.GetComponent<MeshFilter>();
		DestroyImmediate(bmf.sharedMesh);
	}

	public void CheckSetup() {
		// Runs Setup at most once per mainRun value and restarts seedFrame, so a new run replays
		// the same seed sequence.
		if (currentRun != mainRun) {
			Setup();
			seedFrame = 0;
			currentRun = mainRun;
		}
	}

	/// <summary>
	/// For each interior cell, rules 0 to 9 are tried in order and the first one that the tile
	/// follows and whose neighbour test passes fires: it claims the centre in buffer, writes
	/// products into neighbour buffer cells and may spawn a particle. A tile with no firing rule is
	/// carried over unless its buffer slot was already claimed.
	/// </summary>
	public void Step() {
		TileManager tm = TileManager.Get();

		CheckSetup();

		TileType[] types = tm.palette.types;

		var cc = loc.X * count;
		var rc = loc.Y * count;

		Vector3 v = new Vector3();

		// The global seed is saved, reseeded from seedFrame and loc so each chunk's sequence
		// repeats when a run is replayed, and restored at the end.
		int oldSeed = UnityEngine.Random.seed;
		int rand_index = 0;
		UnityEngine.Random.seed = (int)((Coord)seedFrame + this.loc);
		seedFrame++;
		for (int i = 0; i < NRAND; i++) {
			rands [i] = UnityEngine.Random.value;
		}
		for (int x = 1; x < count + 1; x++) {
			for (int y = 1; y < count + 1; y++) {
				int index = x * countPadded + y;
				Tile buff = buffer [index];
				Tile ct = tiles [index];

				// East and west are one column, 22 entries, away; north and south are one entry
				// away. For edge cells these indices land in the stitched border.
				var indexE = index + countPadded;
				var indexW = index - countPadded;
				var indexS = index - 1;
				var indexN = index + 1;

				var s = types[ct.Sprite];
				var rules = s.rules;

				var nt = tiles [indexN];
				var st = tiles [indexS];
				var et = tiles [indexE];
				var wt = tiles [indexW];

				var N = types [nt.Sprite];
				var S = types [st.Sprite];
				var E = types [et.Sprite];
				var W = types [wt.Sprite];

				bool stopped = false;

				for (int r = 0; r < 10; r++) {
					var ruleBit = 1 << r;
					var rule = rules[r];

					var rN = types[rule.N];
					var rS = types[rule.S];
					var rE = types[rule.E];
					var rW = types[rule.W];

					// A direction matches when the neighbour's sprite equals the rule's, or the
					// rule type is a TileClass and the neighbour's SetField holds every bit of the
					// rule's; the NN, NS, NE and NW flags invert the result. Example: rule
					// SetField 0b0101 matches neighbour 0b0111 but not 0b0100.
					bool NN = ((N.Sprite == rN.Sprite) | (rN.TileClass & ((rN.SetField & N.SetField) == rN.SetField))) ^ rule.NN;
					bool NS = ((S.Sprite == rS.Sprite) | (rS.TileClass & ((rS.SetField & S.SetField) == rS.SetField))) ^ rule.NS;
					bool NE = ((E.Sprite == rE.Sprite) | (rE.TileClass & ((rE.SetField & E.SetField) == rE.SetField))) ^ rule.NE;
					bool NW = ((W.Sprite == rW.Sprite) | (rW.TileClass & ((rW.SetField & W.SetField) == rW.SetField))) ^ rule.NW;

					// MissCount 0 requires all four directions to match; 4 ignores neighbours.
					int misses = 4 - ((NN ? 1 : 0) + (NS ? 1 : 0) + (NE ? 1 : 0) + (NW ? 1 : 0));

					//if match
					if ((ct.follows & ruleBit) == ruleBit &&
						misses <= rule.MissCount) {
						stopped = true;
						// Each firing reads 50 entries (10 bits for 5 products); wrapping at 1062
						// keeps the last read at 1061 + 49 = 1110, inside NRAND.
						rand_index %= 1062;
						var curRule = rules [r];
						bool good;
						int T_bits = 0;
						int NT_bits = 0;
						int ST_bits = 0;
						int ET_bits = 0;
						int WT_bits = 0;
						// The five masks draw in interleaved order, so reordering these lines
						// changes which random value each bit receives.
						for (var bit = 0; bit < 10; bit++) {
							good = (rands [rand_index++] <= types [curRule.T].rules [bit].P);
							T_bits |= (good ? 1 : 0) << bit;
							good = (rands [rand_index++] <= types [curRule.NT].rules [bit].P);
							NT_bits |= (good ? 1 : 0) << bit;
							good = (rands [rand_index++] <= types [curRule.ST].rules [bit].P);
							ST_bits |= (good ? 1 : 0) << bit;
							good = (rands [rand_index++] <= types [curRule.ET].rules [bit].P);
							ET_bits |= (good ? 1 : 0) << bit;
							good = (rands [rand_index++] <= types [curRule.WT].rules [bit].P);
							WT_bits |= (good ? 1 : 0) << bit;
						}

						if (curRule.Particle != null) {
							// x and y are padded indices, so subtracting 1 gives world tiles:
							// loc.X = 2, x = 1 and direction 0 give 40 + 1 + 0 - 1 = 40.
							v.x = cc + x + curRule.ParticleDirection.x - 1f;
							v.y = rc + y + curRule.ParticleDirection.y - 1f;

							var go = curRule.Particle as GameObject;
							if (go != null) {
								var runject = go.GetComponent<Runject>();
								if (runject != null) {
									var spawner = new GameObject(runject.name + " Spawner").AddComponent<Spawner>();
									spawner.Nightmare = s.Nightmare;
									spawner.Baby = s.Baby;
									spawner.runjectName = go.name;
									spawner.transform.position = v;
								}
							}
						}

						var NB = buffer [indexN];
						var SB = buffer [indexS];
						var EB = buffer [indexE];
						var WB = buffer [indexW];
						// The centre is taken only while empty, so a neighbour write from an
						// earlier cell keeps it; a rule whose T is 0 leaves the cell empty.
						if (buff.Sprite == 0) {
							buff.follows = T_bits;
							buff.Sprite = curRule.T;
						}
						// Neighbour products test the current tiles, not buffer: they go only into
						// cells empty now unless GrowInto is set, and they overwrite whatever
						// buffer already holds, so later cells win.
						if (curRule.NT != 0 && (N.Sprite == 0 || curRule.GrowInto)) {
							NB.Sprite = curRule.NT;
							NB.follows = NT_bits;
						}
						if (curRule.ST != 0 && (S.Sprite == 0 || curRule.GrowInto)) {
							SB.Sprite = curRule.ST;
							SB.follows = ST_bits;
						}
						if (curRule.ET != 0 && (E.Sprite == 0 || curRule.GrowInto)) {
							EB.Sprite = curRule.ET;
							EB.follows = ET_bits;
						}
						if (curRule.WT != 0 && (W.Sprite == 0 || curRule.GrowInto)) {
							WB.Sprite = curRule.WT;
							WB.follows = WT_bits;
						}
						break;
					}
				}

				if (ct.Sprite != 0 && !stopped
					&& buff.Sprite == 0
				) {
					buff.follows = ct.follows;
					buff.Sprite = ct.Sprite;
				}
			}
		}

		UnityEngine.Random.seed = oldSeed;
	}

	/// <summary>
	/// A first pass counts visible tiles so the arrays can be sized exactly. The second pass fills
	/// them and, in play mode, copies each tile and its Solid flag into the manager's active
	/// arrays; it returns the chunk itself.
	/// </summary>
	public TileChunk UpdateChunk(TileManager m) {
		TileType[] types = m.palette.types;

		var msh = new Mesh();
		var bmsh = new Mesh();

		int nt = 0;
		int nb = 0;

		for (int i = 0; i < count; i++) {
			for (int j = 0; j < count; j++) {
				int index = (i + 1) * countPadded + (j + 1);
				Tile t = tiles [index];
				TileType type = types [t.Sprite];


				// Invisible types are hidden only while playing, so they remain visible when
				// editing.
				int v = type.Invisible && UnityEngine.Application.isPlaying ? 0 : t.Sprite;


				if (v != 0) {
					if (type.Background)
						nb++;
					else
						nt++;
				}
			}
		}

		var verts = new Vector2[nt * 4];
		var vertices = new Vector3[nt * 4];
		var tris = new int[nt * 6];

		var bverts = new Vector2[nb * 4];
		var bvertices = new Vector3[nb * 4];
		var btris = new int[nb * 6];

		int offsetX = (loc.X - m.activeChunksLoc.X) * count;
		int offsetY = (loc.Y - m.activeChunksLoc.Y) * count;

		int kn = 0;
		int xn = 0;

		for (int x = 0; x < count; x++) {
			for (int y = 0; y < count; y++) {
				int index = (x + 1) * countPadded + (y + 1);
				Tile ct = tiles [index];
				TileType type = types [ct.Sprite];

				if (UnityEngine.Application.isPlaying) {
					// Row-major over the active area with width activeChunkHCount * count, the
					// layout getActive reads; offsetX and offsetY place this chunk relative to
					// activeChunksLoc.
					m.activeTiles [offsetX + x + (offsetY + y) * TileManager.activeChunkHCount * count] = ct;
					m.solids [offsetX + x + (offsetY + y) * TileManager.activeChunkHCount * count] = type.Solid;
				}

				int sprite = type.Invisible && UnityEngine.Application.isPlaying ? 0 : ct.Sprite;
				if (sprite == 0) continue;
				// Sprite indexes a 64 by 64 atlas, z the row and w the column: sprite 70 gives z =
				// 1 and w = 6.
				int z = sprite >> 6;
				int w = sprite - (z << 6);

				// Each UV rectangle is inset by 1/1024 on every side so sampling stays inside its
				// atlas cell.
				float pad = 1f / 1024f;
				float tileSize = 1f / 64f - pad * 2;

				//first the background tiles
				float b_uv_x = w / 64f, b_uv_y = z / 64f;
				// Atlas row 0 sits at the top of the texture, hence 63/64 minus the row offset for
				// v.
				if (type.Background) {
					int A = 4 * xn;

					for(int a = 0; a < 2; a++)
					for(int l = 0; l < 2; l++) {
						// Corners are stored as (x,y), (x,y+1), (x+1,y), (x+1,y+1), and triangles
						// (0,1,2) and (3,2,1) cover the quad; the foreground branch uses the same
						// layout.
						int B = A + a * 2 + l;
						bvertices [B] = new Vector3 (x+a, y+l);
						bverts [B] = new Vector2 (b_uv_x + pad + a*tileSize, 63 / 64f - b_uv_y + pad + l*tileSize);
					}

					int B_ = 6 * xn;
					btris [B_] = A + 0;
					btris [B_ + 1] = A + 1;
					btris [B_ + 2] = A + 2;
					btris [B_ + 3] = A + 3;
					btris [B_ + 4] = A + 2;
					btris [B_ + 5] = A + 1;
					xn++;
				} else {
					int A = 4 * kn;

					for(int a = 0; a < 2; a++)
						for(int l = 0; l < 2; l++) {
							int B = A + a * 2 + l;
							vertices [B] = new Vector3 (x+a, y+l);
							verts [B] = new Vector2 (b_uv_x + pad + a*tileSize, 63 / 64f - b_uv_y + pad + l*tileSize);
						}

					int B_ = 6 * kn;
					tris [B_] = A + 0;
					tris [B_ + 1] = A + 1;
					tris [B_ + 2] = A + 2;
					tris [B_ + 3] = A + 3;
					tris [B_ + 4] = A + 2;
					tris [B_ + 5] = A + 1;
					kn++;
				}
			}
		}
		msh.vertices = vertices;
		msh.triangles = tris;
		msh.uv = verts;
		bmsh.vertices = bvertices;
		bmsh.triangles = btris;
		bmsh.uv = bverts;


		// The meshes of the last build are replaced, so they are destroyed first.
		DeleteMeshes();
		GetComponent<MeshFilter> ().sharedMesh = msh;

		var bg = transform.Find("Background");
		var bmf = bg.GetComponent<MeshFilter> ();
		// The background mesh is kept only when it has quads; otherwise it is destroyed and the
		// Background child disabled.
		bmf.sharedMesh = nb > 0 ? bmsh : null;
		if (nb == 0) DestroyImmediate(bmsh);
		bg.gameObject.SetActive (nb > 0);
		return this;
	}
}
