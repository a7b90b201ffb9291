/*
 * Holds the inspector-set definition of one level: crisis cards and decks, move and defeat rules,
 * text and art, three star thresholds and tutorial prefabs. GetModel copies the gameplay fields
 * into a LevelModel.
 */
using UnityEngine;

public class LevelGoalSet : MonoBehaviour
{	
	// Unique Objectives
	public CrisisCard[] primeCrisisSet;
	public CrisisDeck crisisDeck;
	public CrisisDeck crisisStartingHand;

	public bool fullMoves;
	public DefeatCondition defeatCondition;

	// messages, names, and stickers
	public string levelName;
	public string levelDescription;
	public Texture2D levelBackgroundArt;
	
	// star thresholds (3)
	public int[] starGoals = new int[3];
	public GameObject[] tutorialPrefabs;

	public LevelModel GetModel()
	{
		// The model receives the same starGoals and primeCrisisSet arrays rather than copies, so a
		// change through either object shows in both. Name, description, art and tutorials are
		// left out.
		return new LevelModel()  { 
			primeCrisisSet = primeCrisisSet, 
			crisisDeck = crisisDeck,
			crisisStartingHand = crisisStartingHand,

			starGoals = starGoals,
			fullMoves = fullMoves,

			defeatCondition = defeatCondition,
		};
	}

	[System.Serializable]
	public class LevelGoal
	{
		public Objective.Type objectiveType;
		public M3Slot.BasicSlotType gemType;
		public int limit;
	}

	public enum DefeatCondition
	{
		None,
		VIP,  // level is VIP
	}
}
