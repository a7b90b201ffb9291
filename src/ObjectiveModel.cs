/*
 * Plain data holder for one objective: type, clear type, gem, resource pairs, goal and turn and
 * time limits.
 */
using UnityEngine;

public class ObjectiveModel {
	public Objective.Type objectiveType;
	public Objective.ClearType objectiveClearType;
	public M3Slot.BasicSlotType gemType;
	public PuzzleCard.ResourcePair[] objective_resourcePairs;
	public int goal = 10;
	public int turnLimit = -1;
	public int timeLimit = -1;
}
