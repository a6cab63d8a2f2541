using System;
using UnityEngine;

/// <summary>
/// What a palette index means: its collision, its look and the automaton rules it grows by.
/// </summary>
[Serializable]
public class TileType {
	/// <summary>
	/// Slope bits of Rollider.Collide's result: bit n for a solid tile of Angle n.
	/// </summary>
	public const int SlopeA = 1 << 1;
	public const int SlopeB = 1 << 2;
	public const int SlopeC = 1 << 3;
	public const int SlopeD = 1 << 4;
	/// <summary>
	/// Interaction bit of a deadly tile (Interaction 1).
	/// </summary>
	public const int Death = 1 << 1;

	public int Sprite;
	public bool Solid;
	public bool Invisible;
	public bool Background;
	public bool Nightmare;
	public bool Baby;
	public bool TileClass;
	[Bitmask]
	public int SetField;
	/// <summary>
	/// 0 is a full block, 1 to 4 the four slopes.
	/// </summary>
	public int Angle;
	public int Interaction;
	public Rule[] rules = NewRules();

	static Rule[] NewRules() {
		var rules = new Rule[10];
		for (int i = 0; i < rules.Length; i++) {
			rules[i] = new Rule();
		}
		return rules;
	}
}

/// <summary>
/// One automaton rule: when the neighbours match N, S, E and W (with at most MissCount misses), the
/// tile becomes T and grows NT, ST, ET and WT into its neighbours. P is the chance a tile follows it.
/// </summary>
[Serializable]
public class Rule {
	public float P;
	public int N, S, E, W;
	public int T, NT, ST, ET, WT;
	public int MissCount;
	public bool NN, NS, NE, NW;
	public bool GrowInto;
	/// <summary>
	/// A prefab; when it holds a Runject, firing the rule places a Spawner for it.
	/// </summary>
	public UnityEngine.Object Particle;
	public Vector2 ParticleDirection;
}
