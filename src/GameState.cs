/*
 * Keeps player progress per level and per world in one shared instance, loaded from and saved to a
 * JSON file, along with leaderboard data fetched through Unity's Social API. Each change method
 * edits the dictionaries through Level or World, which create missing entries, and then writes the
 * whole state back. The query methods use Find and FindWorld, which never create entries and
 * return defaults for unknown names.
 */
using UnityEngine;
using UnityEngine.SocialPlatforms;
using System.Collections.Generic;
using System.Linq;
using System;

/// <summary>
/// Concrete dictionary subclasses give JsonUtility non-generic types to serialize.
/// </summary>
[Serializable]
public class WorldDictionary : SerializableDictionary<string,WorldState> { 
}

[Serializable]
public class LevelDictionary : SerializableDictionary<string,LevelState> { 
}

[Serializable]
public class WorldState {
		/// <summary>
		/// Full name of the level to resume in Normal mode, with the Nightmare-mode one below.
		/// </summary>
		public string CurrentLevel;
		public string CurrentNightmareLevel;
		/// <summary>
		/// Filled from the leaderboard by SetScores and saved with the file, unlike the rank fields
		/// below.
		/// </summary>
		public int HighScore;
		public string Session;
		
		// these values are not serialized
		[NonSerialized]
		public int Rank;
		[NonSerialized]
		public int FriendsRank;
		[NonSerialized]
		public bool HasRank;
		[NonSerialized]
		public List<Score> GlobalScores;
		[NonSerialized]
		public List<Score> FriendScores;
}

[Serializable]
public class LevelState  { 		
		public int CoinCount;
		public bool Beaten;
		public int DeathCount;
		public bool NightmareBeaten;
		public int NightmareCoinCount;
}

public class Score {
		public string Name;
		public int Value;
		public int Rank;
		public bool IsPlayer;
		
}

/// <summary>
/// Saved progress: levels by LevelConvo.FullName, worlds by name and the unlock-everything flag,
/// written as JSON to gamestate.json in Application.persistentDataPath on every change (apart from
/// PlayerPrefs, so resetting the keys keeps it). Leaderboard data is loaded by SetScores.
/// </summary>
[Serializable]
public class GameState {
	/// <summary>
	/// Set by each leaderboard callback and never cleared here.
	/// </summary>
	public static bool NewScores;
	public LevelDictionary levels = new LevelDictionary();
	public WorldDictionary worlds = new WorldDictionary();
	public bool unlocked;

	static GameState instance;
	/// <summary>
	/// Path the instance was read from; it is compared with FilePath on every access.
	/// </summary>
	static string loadedFrom;
	static string FilePath { get { return System.IO.Path.Combine(Application.persistentDataPath, "gamestate.json"); } }

	/// <summary>Loaded on first use, and again when persistentDataPath changes; a missing or unreadable file gives empty progress.</summary>
	public static GameState Instance { get {
		if (instance == null || loadedFrom != FilePath) {
			loadedFrom = FilePath;
			try {
				// Any read or parse failure, including a missing file, falls through to empty
				// progress.
				instance = JsonUtility.FromJson<GameState>(System.IO.File.ReadAllText(loadedFrom));
			} catch (Exception) {
				instance = null;
			}
			if (instance == null) instance = new GameState();
			// Guards against JSON that lacks either dictionary.
			if (instance.levels == null) instance.levels = new LevelDictionary();
			if (instance.worlds == null) instance.worlds = new WorldDictionary();
		}
		return instance;
	}}

	void Save() {
		// Creates the folder first so the write succeeds on a fresh install.
		System.IO.Directory.CreateDirectory(Application.persistentDataPath);
		System.IO.File.WriteAllText(FilePath, JsonUtility.ToJson(this, true));
	}

	LevelState Find(string fullName) {
		LevelState s;
		// Returns null for a null name, an unknown name or a stored null entry, and never adds an
		// entry.
		return fullName != null && levels.TryGetValue(fullName, out s) && s != null ? s : null;
	}

	LevelState Level(string fullName) {
		LevelState s = Find(fullName);
		// Also replaces a stored null entry with a fresh one.
		if (s == null) levels[fullName] = s = new LevelState();
		return s;
	}

	WorldState World(string world) {
		WorldState s;
		if (!worlds.TryGetValue(world, out s) || s == null) worlds[world] = s = new WorldState();
		return s;
	}

	WorldState FindWorld(string world) {
		WorldState s;
		return world != null && worlds.TryGetValue(world, out s) ? s : null;
	}

	public bool Unlocked { get { return unlocked; } }

	/// <summary>Marks the level beaten in the mode and keeps the higher coin count.</summary>
	public void Update(LevelConvo level, int coins, bool nightmare) {
		LevelState s = Level(level.FullName);
		if (nightmare) {
			s.NightmareBeaten = true;
			// Math.Max keeps the best run: a run with 3 coins after one with 5 leaves 5.
			s.NightmareCoinCount = Math.Max(s.NightmareCoinCount, coins);
		} else {
			s.Beaten = true;
			s.CoinCount = Math.Max(s.CoinCount, coins);
		}
		Save();
	}

	public int CoinCount(LevelConvo level, bool nightmare) {
		LevelState s = Find(level.FullName);
		return s == null ? 0 : nightmare ? s.NightmareCoinCount : s.CoinCount;
	}

	public int CoinCount(string fullName) {
		LevelState s = Find(fullName);
		return s == null ? 0 : s.CoinCount;
	}

	public bool Beaten(LevelConvo level, bool nightmare) {
		LevelState s = Find(level.FullName);
		return s != null && (nightmare ? s.NightmareBeaten : s.Beaten);
	}

	public bool Beaten(string fullName) {
		LevelState s = Find(fullName);
		return s != null && s.Beaten;
	}

	public int DeathCount(LevelConvo level) {
		LevelState s = Find(level.FullName);
		return s == null ? 0 : s.DeathCount;
	}

	/// <summary>Counts a death; true when it brings the deaths over all levels to exactly 100.</summary>
	public bool Die(LevelConvo level) {
		Level(level.FullName).DeathCount ++;
		Save();
		// Only an exact total of 100 counts: the death taking the total from 99 to 100 returns
		// true, and the next returns false.
		return levels.Values.Where(s => s != null).Sum(s => s.DeathCount) == 100;
	}

	public string GetCurrent(string world, bool nightmare) {
		WorldState s = FindWorld(world);
		return s == null ? null : nightmare ? s.CurrentNightmareLevel : s.CurrentLevel;
	}

	public void SetCurrent(LevelConvo level, bool nightmare) {
		WorldState s = World(level.WorldName);
		if (nightmare) {
			s.CurrentNightmareLevel = level.FullName;
		} else {
			s.CurrentLevel = level.FullName;
		}
		Save();
	}

	/// <summary>Every level beaten in both modes with all its coins.</summary>
	public void UnlockEverything(LevelConvo[] levels) {
		foreach (LevelConvo level in levels) {
			LevelState s = Level(level.FullName);
			// Coin counts rise to the level's totals but are never lowered.
			s.Beaten = s.NightmareBeaten = true;
			s.CoinCount = Math.Max(s.CoinCount, level.TotalCoins);
			s.NightmareCoinCount = Math.Max(s.NightmareCoinCount, level.NightmareCoins);
		}
		unlocked = true;
		Save();
	}

	public void Clear() {
		// The file is then overwritten with empty progress.
		levels.Clear();
		worlds.Clear();
		unlocked = false;
		Save();
	}

	/// <summary>Levels beaten in Normal and their Normal coins, over all levels.</summary>
	public void Stats(ref int beaten, ref int coins) {
		beaten = levels.Values.Count(s => s != null && s.Beaten);
		coins = levels.Values.Where(s => s != null).Sum(s => s.CoinCount);
	}

	/// <summary>Loads each world's leaderboard (Player.GoogleBoards) and sets NewScores when one has come in.</summary>
	public void SetScores() {
		foreach (KeyValuePair<string, string> board in Player.GoogleBoards) {
			string world = board.Key;
			// Each board's callback runs when its scores arrive and writes to the world it
			// captured.
			Social.LoadScores(board.Value, (IScore[] scores) => {
				WorldState w = World(world);
				ILocalUser user = Social.localUser;
				// Null friend or score arrays are treated as empty.
				IUserProfile[] friends = user.friends ?? new IUserProfile[0];
				scores = scores ?? new IScore[0];
				w.GlobalScores = Ranked(scores, user, friends);
				// The friends board keeps the player's own score as well as those of friends.
				w.FriendScores = Ranked(scores.Where(s => s.userID == user.id || friends.Any(f => f.id == s.userID)), user, friends);
				Score mine = w.GlobalScores.FirstOrDefault(s => s.IsPlayer);
				Score mineAmongFriends = w.FriendScores.FirstOrDefault(s => s.IsPlayer);
				// Rank and high score are 0 when the player has no score on the board.
				w.Rank = mine == null ? 0 : mine.Rank;
				w.FriendsRank = mineAmongFriends == null ? 0 : mineAmongFriends.Rank;
				w.HasRank = mine != null;
				w.HighScore = mine == null ? 0 : mine.Value;
				Save();
				NewScores = true;
			});
		}
	}

	static List<Score> Ranked(IEnumerable<IScore> scores, ILocalUser user, IUserProfile[] friends) {
		// Ranks follow descending value and ties are not shared: values 500, 300 and 300 get ranks
		// 1, 2 and 3.
		return scores.OrderByDescending(s => s.value).Select((s, i) => {
			IUserProfile friend = friends.FirstOrDefault(f => f.id == s.userID);
			bool isPlayer = s.userID == user.id;
			// The name falls back from the player's name, to a friend's name, to the raw user id;
			// the value is cast to int.
			return new Score { Name = isPlayer ? user.userName : friend != null ? friend.userName : s.userID, Value = (int)s.value, Rank = i + 1, IsPlayer = isPlayer };
		}).ToList();
	}

	public List<Score> GetScores(string world, bool global) {
		WorldState s = FindWorld(world);
		List<Score> scores = s == null ? null : global ? s.GlobalScores : s.FriendScores;
		// Returns an empty list, not null, before any scores have loaded.
		return scores ?? new List<Score>();
	}

	public int GetRank(string world) {
		WorldState s = FindWorld(world);
		return s == null ? 0 : s.Rank;
	}

	public int FriendRank(string world) {
		WorldState s = FindWorld(world);
		return s == null ? 0 : s.FriendsRank;
	}

	public bool HasRank(string world) {
		WorldState s = FindWorld(world);
		return s != null && s.HasRank;
	}

	public int GetScore(string world) {
		WorldState s = FindWorld(world);
		return s == null ? 0 : s.HighScore;
	}
}
