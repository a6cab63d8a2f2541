using UnityEngine;
using System.Collections.Generic;
using System;

[Serializable]
public class WorldDictionary : SerializableDictionary<string,WorldState> { 
}

[Serializable]
public class LevelDictionary : SerializableDictionary<string,LevelState> { 
}

/// <summary>
/// Per-world progress; the fields marked NonSerialized hold leaderboard data that is rebuilt at
/// runtime and never saved.
/// </summary>
[Serializable]
public class WorldState {
		public string CurrentLevel;
		public string CurrentNightmareLevel;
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

/// <summary>
/// Progress for one level, with normal and nightmare results kept apart.
/// </summary>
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
