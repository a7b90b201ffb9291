using UnityEngine;
using System;
using System.Collections.Generic;

/// <summary>
/// Session and play logger. Previous session is rebuilt from the start and end times and counts
/// stored in PlayerPrefs and appended to the log on startup; play results are appended as they
/// end and the whole log is persisted after each change.
/// </summary>
public class LoggingManager : SingletonMonoBehaviour<LoggingManager>
{

	/// <summary>
	/// Operating system strings longer than this are cut to this many characters before logging.
	/// </summary>
	public const int MAX_SYSTEM_STRING_LENGTH = 30;

	private const string LAST_SESSION_START_TIME	= "LastSessionStartTime";
	private const string LAST_SESSION_END_TIME		= "LastSessionEndTime";
	private const string LAST_SESSION_BOARDS_PLAYED		= "LastSessionBoardsPlayed";
	private const string LAST_SESSION_LEVELS_COMPLETED	= "LastSessionLevelsCompleted";

	/// <summary>
	/// The running session end time is written to prefs at most once per this many seconds, so a
	/// session killed without warning loses at most about this much duration.
	/// </summary>
	private const float SESSION_SAVE_PERIOD = 5.0f; // seconds to wait between save points

	// log session vars
	private UpdateProgressData	mLogData;
	private DateTime	mSessionStartTime;
	private int			mSessionDuration;
	private int			mSessionBoardsPlayed;
	private int			mSessionLevelsCompleted;
	private string		mSessionClientVersion;
	private string		mSessionOSVersion;

	// log play vars
	private PuzzleData	mPlayLevelData;
	private DateTime	mPlayStartTime;
	private int			mPlayDuration;
	private int			mPlayScore;
	private int			mPlayStars;
	private UpdateProgressData.PlayOutcome	mPlayOutcome;
	private int			mPlayMoves;
	private int			mPlayPauses;
	private List<string>	mPlayPowerups = new List<string>();
	private List<UpdateProgressData.ComboData> mPlayCombos = new List<UpdateProgressData.ComboData>();
	private string		mPlayGameplay = string.Empty;

	// running session data save timestamp
	private DateTime	mRunningSessionTimestamp = DateTime.MinValue;

	public delegate void SendCompleteDelegate( bool success );
	private BetterList<SendCompleteDelegate> callbackList = new BetterList<SendCompleteDelegate>();

	protected override void Init()
	{
		// if previous session info exists, log it
		if ( PlayerPrefs.HasKey( LAST_SESSION_START_TIME ) && 
			 PlayerPrefs.HasKey( LAST_SESSION_END_TIME ) )
		{
			// Both times are stored in UTC with this exact format; a stored value in any other
			// format makes ParseExact throw here.
			DateTime sessionStartTime = DateTime.ParseExact( PlayerPrefs.GetString( LAST_SESSION_START_TIME ), 
															 "yyyy-MM-dd HH:mm:ss", 
															 null, 
															 System.Globalization.DateTimeStyles.AssumeUniversal );
			// Client and OS version recorded for the previous session are the current ones, since
			// only its times were saved.
			StartSession( sessionStartTime );

			DateTime sessionEndTime = DateTime.ParseExact( PlayerPrefs.GetString( LAST_SESSION_END_TIME ), 
														   "yyyy-MM-dd HH:mm:ss", 
														   null, 
														   System.Globalization.DateTimeStyles.AssumeUniversal );
			mSessionBoardsPlayed	= PlayerPrefs.GetInt( LAST_SESSION_BOARDS_PLAYED );
			mSessionLevelsCompleted	= PlayerPrefs.GetInt( LAST_SESSION_LEVELS_COMPLETED );
			// Duration is end minus start in whole seconds, e.g. 10:00:00 to 10:03:20 gives 200.
			EndSession( sessionEndTime );
			mSessionBoardsPlayed = mSessionLevelsCompleted = 0;
		}

		// store session start time, which is also its end time until the first save point
		string sessionStart = DateTime.Now.ToUniversalTime().ToString("yyyy-MM-dd HH:mm:ss");
		PlayerPrefs.SetString( LAST_SESSION_START_TIME, sessionStart );
		PlayerPrefs.SetString( LAST_SESSION_END_TIME, sessionStart );
		PlayerPrefs.SetInt( LAST_SESSION_BOARDS_PLAYED, 0 );
		PlayerPrefs.SetInt( LAST_SESSION_LEVELS_COMPLETED, 0 );
		// The new start time is written only after the previous session has been logged, so the
		// old pair is read before being overwritten.
		PlayerPrefs.Save();

		// mark initial point for session end detection
		mRunningSessionTimestamp = DateTime.Now;
	}

	private void Update()
	{
		// detect timeout for periodic storage of running session end time
		DateTime currentTime = DateTime.Now;
		// Compares local times; the stored value is converted to UTC only when written.
		TimeSpan elapsedTime = currentTime - mRunningSessionTimestamp;
		if ( elapsedTime.TotalSeconds > SESSION_SAVE_PERIOD )
		{
			mRunningSessionTimestamp = currentTime;
			PlayerPrefs.SetString( LAST_SESSION_END_TIME, currentTime.ToUniversalTime().ToString("yyyy-MM-dd HH:mm:ss") );
			PlayerPrefs.Save();
		}
	}

	// get current log data
	private UpdateProgressData LogData
	{
		// Lazily loads the persisted log; falls back to an empty log if nothing could be loaded,
		// so this never returns null.
		get 
		{
			if ( mLogData == null )
				mLogData = UpdateProgressData.LoadFromPrefs();
			if ( mLogData == null )
				mLogData = new UpdateProgressData();
			return mLogData; 
		}
	}


	// cancel a pending send
	public void CancelCallback( SendCompleteDelegate onSendComplete )
	{
		callbackList.Remove( onSendComplete );
	}

	// send data as is
	public void SendLogData( SendCompleteDelegate onSendComplete = null )
	{
		// manage the onSendComplete callback
		if ( onSendComplete != null )
		{
			// Callbacks are only invoked while still in this list, so CancelCallback before the
			// response suppresses the call.
			callbackList.Add( onSendComplete );
		}

		List<UpdateProgressData.SessionData> sentSessions = new List<UpdateProgressData.SessionData>( LogData.sessions );
		List<UpdateProgressData.PlayData> sentPlays = new List<UpdateProgressData.PlayData>( LogData.plays );
		WebServiceManager.Instance.SendRequest( 	"Progress", 
												   	"UpdateProgress", 
												   	LogData, 
										   		(bool success, WebServiceResponse data) =>
											   	{
													if ( success )
													{
														WebServiceResponse response = data[ "response" ];
														// The log is cleared only when both the request and
														// the server reply report success; otherwise it is
														// kept and sent again next time.
														if ( response[ "success" ].BoolValue )
														{
															// success: erase the log data that was sent
															LogData.sessions.RemoveAll( sentSessions.Contains );
															LogData.plays.RemoveAll( sentPlays.Contains );
															UpdateProgressData.SaveToPrefs( mLogData );
													   	}
												   }
												   
												   // always trigger send complete event
												   TriggerSendComplete( onSendComplete, success );
											   } );
	}

	private void TriggerSendComplete( SendCompleteDelegate onSendComplete, bool success )
	{
		if ( onSendComplete != null && callbackList.Contains( onSendComplete ) )
		{
			callbackList.Remove( onSendComplete );
			onSendComplete( success );
		}
	}

	private void StartSession( DateTime sessionStartTime )
	{
		mSessionStartTime 		= sessionStartTime;
		mSessionClientVersion	= GameInfo.Version;				
		// Trimmed to MAX_SYSTEM_STRING_LENGTH, e.g. a 45 character string keeps its first 30.
		mSessionOSVersion		= SystemInfo.operatingSystem.Length > MAX_SYSTEM_STRING_LENGTH ? SystemInfo.operatingSystem.Substring( 0, MAX_SYSTEM_STRING_LENGTH ) : SystemInfo.operatingSystem;
	}

	private void EndSession( DateTime sessionEndTime )
	{
		// compute duration
		mSessionDuration = ( int )( sessionEndTime - mSessionStartTime ).TotalSeconds;

		LogData.LogSession( mSessionStartTime, mSessionDuration, mSessionBoardsPlayed, mSessionLevelsCompleted, mSessionClientVersion, mSessionOSVersion );

		// store into prefs
		UpdateProgressData.SaveToPrefs( LogData );
	}

	public void StartPlay( PuzzleData levelData )
	{
		mPlayLevelData	= levelData;
		mPlayStartTime 	= DateTime.Now;
	}

	public void EndPlay( int score, int stars, UpdateProgressData.PlayOutcome outcome, int moves, int pauses )
	{
		// update session
		++mSessionBoardsPlayed;

		// update levels completed
		if ( outcome == UpdateProgressData.PlayOutcome.Victory )
			++mSessionLevelsCompleted;
		PlayerPrefs.SetInt( LAST_SESSION_BOARDS_PLAYED, mSessionBoardsPlayed );
		PlayerPrefs.SetInt( LAST_SESSION_LEVELS_COMPLETED, mSessionLevelsCompleted );

		// compute duration
		DateTime endTime = DateTime.Now;
		// Truncated to whole seconds; a 59.9 second play counts as 59.
		mPlayDuration 	= ( int )( endTime - mPlayStartTime ).TotalSeconds;
		mPlayScore		= score;
		mPlayStars		= stars;
		mPlayOutcome	= outcome;
		mPlayMoves 		= moves;
		mPlayPauses 	= pauses;

		// append play log
		LogData.LogPlay( mPlayLevelData, mPlayStartTime, mPlayDuration, mPlayScore, mPlayStars, mPlayOutcome, mPlayMoves, mPlayPauses, mPlayPowerups, mPlayCombos, mPlayGameplay );

		// clear data that are per-play
		mPlayPowerups.Clear();
		mPlayCombos.Clear();

		// store into prefs
		UpdateProgressData.SaveToPrefs( LogData );
	}

	public void LogPowerup( string powerup )
	{
		mPlayPowerups.Add( powerup );
	}

	public void LogMatch( int normalTileCount, int specialTileCount )
	{
		UpdateProgressData.ComboData comboData = null;
		// Combos are keyed by the pair of tile counts; a repeated pair increments the existing
		// entry instead of adding a duplicate.
		for ( int i = 0, count = mPlayCombos.Count; i < count; ++i )
		{
			// look for an existing combo of equal first and second order tile counts
			if ( mPlayCombos[ i ].firstOrderTiles == normalTileCount && mPlayCombos[ i ].secondOrderTiles == specialTileCount )
			{
				// found
				comboData = mPlayCombos[ i ];
				break;
			}
		}

		// if none was found, create one
		if ( comboData == null )
		{
			comboData = new UpdateProgressData.ComboData();
			comboData.firstOrderTiles = normalTileCount;
			comboData.secondOrderTiles = specialTileCount;

			mPlayCombos.Add( comboData );
		}

		// increment its count
		++comboData.count;
	}
}
