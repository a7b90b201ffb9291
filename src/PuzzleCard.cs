using UnityEngine;

/// <summary>
/// The rules of one level: its objectives, limits, star goals and spawn rules. The spawn and limit
/// rules are the CrisisCard ones (SpawnRate, the ingredient, bonus and cache rules,
/// Objective_TurnLimit and Objective_TimeLimit); a limit of -1 or 0 means none.
/// </summary>
[ExecuteInEditMode]
public class PuzzleCard : CrisisCard
{
	public PuzzleObjective[] objectives = new PuzzleObjective[0];
	/// <summary>
	/// Scores for one, two and three stars, rising.
	/// </summary>
	public int[] starGoals = new int[] { 1000, 2000, 3000 };

	// Horde rules: a wave every SpawnRate turns, sooner when the board has no zombie left.
	public bool ZombieHorde;
	public int MaxInstantSpawn = 2;

	// Fire rules: FireSpawnCount new fires every FireSpawnInterval turns.
	public bool FireSpawn;
	public int FireSpawnCount = 1;
	public int FireSpawnInterval = 3;

	/// <summary>
	/// Name of the texture under Resources/Background shown behind the board.
	/// </summary>
	public string levelBackgroundArtName = string.Empty;

	/// <summary>
	/// Which objective types the card holds, indexed by PuzzleObjective.Type. NoLimit is set when
	/// the card has neither a turn nor a time limit.
	/// </summary>
	public bool[] ObjectiveMask
	{
		get
		{
			bool[] mask = new bool[(int)PuzzleObjective.Type.NoLimit + 1];
			foreach (PuzzleObjective objective in objectives)
			{
				mask[(int)objective.type] = true;
			}
			mask[(int)PuzzleObjective.Type.NoLimit] = Objective_TurnLimit <= 0 && Objective_TimeLimit <= 0;
			return mask;
		}
	}

	/// <summary>
	/// Which clear kinds the card's Clear objectives ask for, indexed by PuzzleObjective.ClearType.
	/// </summary>
	public bool[] ClearTypeMask
	{
		get
		{
			bool[] mask = new bool[(int)PuzzleObjective.ClearType.Ice + 1];
			foreach (PuzzleObjective objective in objectives)
			{
				if (objective.type == PuzzleObjective.Type.Clear)
				{
					mask[(int)objective.clearType] = true;
				}
			}
			return mask;
		}
	}

	/// <summary>
	/// The first objective of this type, or null.
	/// </summary>
	public PuzzleObjective GetObjectiveForType(PuzzleObjective.Type type)
	{
		foreach (PuzzleObjective objective in objectives)
		{
			if (objective.type == type)
			{
				return objective;
			}
		}
		return null;
	}

	public int GetGoalForType(PuzzleObjective.Type type)
	{
		PuzzleObjective objective = GetObjectiveForType(type);
		return objective != null ? objective.goal : 0;
	}

	public int GetProgressForType(PuzzleObjective.Type type)
	{
		PuzzleObjective objective = GetObjectiveForType(type);
		return objective != null ? objective.progress : 0;
	}
}
