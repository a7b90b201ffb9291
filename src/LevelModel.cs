/*
 * Plain data carrier for a level's gameplay rules, filled by LevelGoalSet.GetModel.
 */
using UnityEngine;

public class LevelModel
{
	// Unique Objectives
	public CrisisCard[] primeCrisisSet;
	public CrisisDeck crisisDeck;
	public CrisisDeck crisisStartingHand;
	
	public bool fullMoves;	
	public LevelGoalSet.DefeatCondition defeatCondition;
				
	// star thresholds (3)
	public int[] starGoals    = new int[3];
}
