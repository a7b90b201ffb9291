using System;
using UnityEngine;

/// <summary>
/// Sits on a tutorial level's puzzle next to its PuzzleCard: the guided steps of the level and the
/// special power-up tutorial with the free items it hands out once (FreebieString names the deal in
/// the save). The puzzle instance in the scene registers itself as Main.
/// </summary>
public class TutorialInfo : MonoBehaviour
{
	public enum SpecialTutorial
	{
		None,
		HammerTutorial,
		GrenadeTutorial,
		ProtectorTutorial
	}

	/// <summary>
	/// One guided turn: the tutorial guy says speech, every slot but the highlighted ones is
	/// blacked out, and only the move of slot in direction is accepted (any move when direction is
	/// zero). Positions are board column and row, row 0 at the top as in Puzzle.layout.
	/// </summary>
	[Serializable]
	public class Step
	{
		public int turn = 1;
		public string speech = string.Empty;
		public Vector2[] highlight = new Vector2[0];
		public Vector2 slot;
		public Vector2 direction;
		/// <summary>
		/// Code sent to TutorialSystem when the step shows (its TutorialPieces show or hide on it).
		/// </summary>
		public string command = string.Empty;
	}

	static TutorialInfo main = null;

	public SpecialTutorial specialTutorial = SpecialTutorial.None;
	public string FreebieString = string.Empty;
	public int FreeItems = 1;
	public Step[] steps = new Step[0];

	public static TutorialInfo Main
	{
		get { return main; }
	}

	void Awake()
	{
		main = this;
	}

	void OnDestroy()
	{
		if (main == this)
		{
			main = null;
		}
	}

	/// <summary>
	/// The step shown on this turn (ObjectiveController's global turn, from 1), or null.
	/// </summary>
	public Step GetStep(int turn)
	{
		foreach (Step step in steps)
		{
			if (step.turn == turn)
			{
				return step;
			}
		}
		return null;
	}
}
