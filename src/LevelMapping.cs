/*
 * Links a level ID to a board and a goal set that are loaded lazily from Resources by their stored
 * names. Each getter loads only while its cached field is null, so after the first access the same
 * component is returned.
 */
using UnityEngine;

[System.Serializable]
public class LevelMapping
{
	public int levelID;

	public M3Board board;
	public string boardName;
		
	public LevelGoalSet goalset;
	public string goalsetName;
	
	// -------------------
	//  Resources Sync
	// -------------------

	public M3Board Board
	{
		get
		{
			if (board == null)
			{
				if (Debug.isDebugBuild)
				{
					Debug.Log( "Loading Board: " + boardName );
				}
				
				GameObject boardGO = Resources.Load( "MapList/"+boardName, typeof(GameObject) ) as GameObject;
				board = boardGO.GetComponent<M3Board>();
			}
			
			return board;
		}
		
		set
		{
			// Only the name is stored; if a board is already cached, the getter keeps returning
			// that board.
			boardName = value.name;
		}
	}
		
	public LevelGoalSet Goalset
	{
		get
		{
			if (goalset == null)
			{
				GameObject goalsetGO = Resources.Load( "GoalSetList/"+goalsetName, typeof(GameObject) ) as GameObject;
				goalset = goalsetGO.GetComponent<LevelGoalSet>();
			}
			
			return goalset;
		}
		
		set
		{
			goalsetName = value.name;
		}
	}		
}
