/*
 * Static game settings shared across scenes, plus the serializable tile and game-state records
 * that ChallengeManager sends to and reads from the server as JSON.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
public class GameGlobal{
	public enum GameModes{
		BLOCK = 0 , DRAW = 1
	}
	public enum ScoreModes{
		ROUND = 0 , POINT = 1
	}
	public enum GameTypes{
		PRACTICE = 0 , QUICK = 1, QUICK_SERVER = 2, MULTIPLAYER = 3
	}
	public enum CPULevels{
		BEGINNER = 0, ADVANCE = 1
	}
	public enum Doubles{
		/// <summary>
		/// Each value equals its highest pip, so casting to int gives 6 or 9.
		/// </summary>
		Six = 6, Nine = 9
	}
	/// <summary>
	/// Static properties keep their values across scene loads until something sets them again.
	/// </summary>
	public static Doubles MaxDouble {get;set;}

	public static CPULevels CPULevel {get;set;}

	public static int NumberOfPlayers { get; set;}

	public static bool IsPlayingWithTeams { get; set; }

	public static List<string> Players { get; set; } 
	public static bool IsLoadGame { get; set; }

	public static int MaxScore {get;set;}
	public static int BidAmount {get;set;}
	public static bool IsInvitation {get;set;}

	public static GameTypes GameType {get;set;}
	public static GameModes GameMode {get;set;}
	public static ScoreModes ScoreMode {get;set;}
}
[System.Serializable]
public class SerializableTile{
	public Vector3 position;
	public Vector3 rotation;
	public string name;
}
[System.Serializable]
public class SerializableGameData{
	public int maxValue;
	public int gameMaxScore;
	public string myDisplayName;
	public string opponentDisplayName;
	public int myScore;
	public int opponentScore;
	public bool isFirstRound;
	public GameGlobal.CPULevels cpuLevel;
	public int valueFirst;
	public int valueLast;
	public bool isPlayingWithTeams;
	public int numberOfPlayers;
	/// <summary>
	/// Null until a tile is placed.
	/// </summary>
	public string centerTile = null;
	public string lastMovedTileName = null;
	public GameStatus status;
	public EndPlayed endPlayed;
	/// <summary>
	/// The four lists start empty, so a new record serializes as empty arrays.
	/// </summary>
	public List<SerializableTile> myTiles = new List<SerializableTile>();
	public List<SerializableTile> opponentTiles = new List<SerializableTile>();
	public List<SerializableTile> tableTiles = new List<SerializableTile>();
	public List<SerializableTile> boneyardTiles = new List<SerializableTile>();

}
