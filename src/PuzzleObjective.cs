using System;

/// <summary>
/// One goal of a level's PuzzleCard. goal is set on the card; progress is counted during play by
/// ObjectiveController (cleared when the level starts).
/// </summary>
[Serializable]
public class PuzzleObjective
{
	/// <summary>
	/// Indexes PuzzleCard.ObjectiveMask. Color is the gem-collecting goal seen from the board
	/// (ObjectiveController counts it); Gem is the same goal seen from its icon (Objective).
	/// </summary>
	public enum Type
	{
		Gem,
		Score,
		Kill,
		Ingredient,
		Survive,
		Clear,
		Cache,
		Boss,
		NoLimit,
		Color = Gem
	}

	/// <summary>
	/// Indexes PuzzleCard.ClearTypeMask. Paint is the slime the brush clears (BrushClear counts it).
	/// </summary>
	public enum ClearType
	{
		Slime,
		Brick,
		Fence,
		Crate,
		Vault,
		Fire,
		Ice,
		Paint = Slime
	}

	public Type type = Type.Score;
	public ClearType clearType = ClearType.Slime;
	public M3Slot.BasicSlotType gemType;
	public int goal;
	/// <summary>
	/// Clear goals for fire or ice: met when none is left on the board rather than by goal.
	/// </summary>
	public bool clearAll;

	public int progress;
}
