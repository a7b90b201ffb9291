using UnityEngine;
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

/// <summary>
/// The play log sent to the server's Progress/UpdateProgress: finished sessions and plays, kept
/// in PlayerPrefs as JSON until the server accepts them.
/// </summary>
public class UpdateProgressData
{
	private const string PREFS_KEY = "UpdateProgressData";
	private const string TIME_FORMAT = "yyyy-MM-dd HH:mm:ss";

	/// <summary>
	/// Won and Victory are the same outcome: a cleared level.
	/// </summary>
	public enum PlayOutcome
	{
		Won,
		Victory = Won,
		Lost,
		Quit
	}

	[Serializable]
	public class ComboData
	{
		public int count;
		public int firstOrderTiles;		// normal tiles in the match
		public int secondOrderTiles;	// special tiles in the match
	}

	public class SessionData
	{
		public string start;	// UTC, yyyy-MM-dd HH:mm:ss
		public int duration;	// seconds
		public int boardsPlayed;
		public int levelsCompleted;
		public string clientVersion;
		public string osVersion;
	}

	public class PlayData
	{
		public string package;
		public int level;
		public string levelName;
		public string start;	// UTC, yyyy-MM-dd HH:mm:ss
		public int duration;	// seconds
		public int score;
		public int stars;
		public string outcome;	// "won", "lost" or "quit"
		public int moves;
		public int pauses;
		public List<string> powerups = new List<string>();
		public List<ComboData> combos = new List<ComboData>();
		public string gameplay;
	}

	public List<SessionData> sessions = new List<SessionData>();
	public List<PlayData> plays = new List<PlayData>();

	public void LogSession( DateTime start, int duration, int boardsPlayed, int levelsCompleted, string clientVersion, string osVersion )
	{
		SessionData session = new SessionData();
		session.start = start.ToUniversalTime().ToString( TIME_FORMAT );
		session.duration = duration;
		session.boardsPlayed = boardsPlayed;
		session.levelsCompleted = levelsCompleted;
		session.clientVersion = clientVersion;
		session.osVersion = osVersion;
		sessions.Add( session );
	}

	public void LogPlay( PuzzleData levelData, DateTime start, int duration, int score, int stars, PlayOutcome outcome, int moves, int pauses, List<string> powerups, List<ComboData> combos, string gameplay )
	{
		PlayData play = new PlayData();
		if ( levelData != null )
		{
			play.package = levelData.Package != null ? levelData.Package.name : string.Empty;
			play.level = levelData.Level;
			play.levelName = levelData.Name;
		}
		play.start = start.ToUniversalTime().ToString( TIME_FORMAT );
		play.duration = duration;
		play.score = score;
		play.stars = stars;
		play.outcome = outcome == PlayOutcome.Won ? "won" : outcome == PlayOutcome.Lost ? "lost" : "quit";
		play.moves = moves;
		play.pauses = pauses;
		// copies: the caller keeps reusing its lists
		play.powerups.AddRange( powerups );
		foreach ( ComboData combo in combos )
		{
			ComboData copy = new ComboData();
			copy.count = combo.count;
			copy.firstOrderTiles = combo.firstOrderTiles;
			copy.secondOrderTiles = combo.secondOrderTiles;
			play.combos.Add( copy );
		}
		play.gameplay = gameplay;
		plays.Add( play );
	}

	/// <summary>
	/// The log saved by SaveToPrefs, or null when there is none or it cannot be read.
	/// </summary>
	public static UpdateProgressData LoadFromPrefs()
	{
		string json = PlayerPrefs.GetString( PREFS_KEY );
		if ( string.IsNullOrEmpty( json ) )
			return null;
		try
		{
			return JsonConvert.DeserializeObject<UpdateProgressData>( json );
		}
		catch ( JsonException )
		{
			return null;
		}
	}

	public static void SaveToPrefs( UpdateProgressData data )
	{
		PlayerPrefs.SetString( PREFS_KEY, JsonConvert.SerializeObject( data ) );
		PlayerPrefs.Save();
	}
}
