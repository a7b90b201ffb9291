using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The layer over (and under) the board's slots: the attach tiles (ice and prison over a slot,
/// brush under it) and the tutorial's blackout, which dims every slot but the step's own and lets
/// through only the step's move. Tiles belong to a board cell; the layer sits at the board's
/// origin, so a tile's local position is its cell's.
/// </summary>
public class BoardOverlayer : MonoBehaviour
{
	private static BoardOverlayer main;

	private BetterList<AttachTile> mTiles = new BetterList<AttachTile>();
	private HashSet<M3Slot> mBlackout = new HashSet<M3Slot>();
	private BetterList<M3Input.M3InputInfo> mAllowedInputs = new BetterList<M3Input.M3InputInfo>();

	public static BoardOverlayer Main
	{
		get { return main; }
	}

	void Awake()
	{
		main = this;
	}

	/// <summary>
	/// The moves the current tutorial step accepts; empty means any.
	/// </summary>
	public BetterList<M3Input.M3InputInfo> AllowedInputs
	{
		get { return mAllowedInputs; }
	}

	public int TileCount
	{
		get { return mTiles.size; }
	}

	public AttachTile AddTile(AttachTile.Type type, M3Slot slot)
	{
		GameObject go = new GameObject(type.ToString());
		go.transform.parent = transform;
		go.transform.localPosition = slot.transform.localPosition;
		go.transform.localScale = Vector3.one;
		go.AddComponent<SpriteRenderer>();
		AttachTile tile = go.AddComponent<AttachTile>();
		tile.AttachType = type;
		tile.HostTile = slot.gameObject;
		if (type == AttachTile.Type.Prison)
		{
			tile.HostSlot = slot;
			slot.AfflictionStatus = M3Slot.Affliction.Imprisoned;
		}
		mTiles.Add(tile);
		return tile;
	}

	AttachTile FindTile(M3Slot slot, AttachTile.Type type)
	{
		if (slot == null)
		{
			return null;
		}
		for (int i = 0; i < mTiles.size; i++)
		{
			AttachTile tile = mTiles[i];
			if (tile != null && tile.AttachType == type && SameCell(tile, slot))
			{
				return tile;
			}
		}
		return null;
	}

	bool SameCell(AttachTile tile, M3Slot slot)
	{
		Vector3 delta = tile.transform.localPosition - M3Board.Main.GetCellPosition(slot.column, slot.row);
		return Mathf.Abs(delta.x) < 1f && Mathf.Abs(delta.y) < 1f;
	}

	/// <summary>
	/// True when the slot's cell holds a tile of any of the given types.
	/// </summary>
	public bool HasJointTile(M3Slot slot, AttachTile.Type[] types)
	{
		foreach (AttachTile.Type type in types)
		{
			if (FindTile(slot, type) != null)
			{
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// Every board slot, true when its cell holds a tile of the type.
	/// </summary>
	public Dictionary<M3Slot, bool> GetSlotsWithAttachType(AttachTile.Type type)
	{
		Dictionary<M3Slot, bool> result = new Dictionary<M3Slot, bool>();
		foreach (M3Slot slot in M3Board.Main.Slots)
		{
			result[slot] = FindTile(slot, type) != null;
		}
		return result;
	}

	public int CountTiles(AttachTile.Type type)
	{
		int count = 0;
		for (int i = 0; i < mTiles.size; i++)
		{
			if (mTiles[i] != null && mTiles[i].AttachType == type)
			{
				count++;
			}
		}
		return count;
	}

	/// <summary>
	/// Breaks the slot's tile of this type, if any, and counts it for the objectives: ice, a
	/// prison (fence) or brush (paint). A broken prison frees its slot.
	/// </summary>
	public bool BreakTile(M3Slot slot, AttachTile.Type type)
	{
		AttachTile tile = FindTile(slot, type);
		if (tile == null)
		{
			return false;
		}
		mTiles.Remove(tile);
		if (tile.HostSlot != null && type == AttachTile.Type.Prison)
		{
			tile.HostSlot.AfflictionStatus = M3Slot.Affliction.None;
		}
		if (ObjectiveController.Main != null)
		{
			if (type == AttachTile.Type.Ice)
			{
				ObjectiveController.Main.IceClear();
			}
			else if (type == AttachTile.Type.Prison)
			{
				ObjectiveController.Main.FenceClear();
			}
			else
			{
				ObjectiveController.Main.BrushClear();
			}
		}
		if (BoardAnimationController.Main != null)
		{
			BoardAnimationController.Main.AddAnimation(type == AttachTile.Type.Ice ? "ice_break" : type == AttachTile.Type.Prison ? "fence_break" : "brush_clear", tile.transform.localPosition, 0f, true);
		}
		Destroy(tile.gameObject);
		return true;
	}

	/// <summary>Takes every tile off (a new layout), counting none.</summary>
	public void RemoveAllTiles()
	{
		for (int i = 0; i < mTiles.size; i++)
		{
			if (mTiles[i] != null)
			{
				Destroy(mTiles[i].gameObject);
			}
		}
		mTiles.Clear();
		UnblackoutTiles();
	}

	public void AttachTileDestroyed(AttachTile tile)
	{
		mTiles.Remove(tile);
	}

	// ---- tutorial ----

	int CurrentTurn
	{
		get { return M3Board.Main != null ? M3Board.Main.TurnCount + 1 : 1; }
	}

	TutorialInfo.Step CurrentStep
	{
		get { return TutorialInfo.Main != null ? TutorialInfo.Main.GetStep(CurrentTurn) : null; }
	}

	public bool NoTutorialStep()
	{
		return CurrentStep == null;
	}

	public bool SlotHasBlackoutTile(M3Slot slot)
	{
		return slot != null && mBlackout.Contains(slot);
	}

	/// <summary>
	/// Shows the current tutorial step: the guy says its speech, every slot but the highlighted
	/// ones (or the step's slot and its swap partner) is dimmed, and only the step's move is
	/// accepted.
	/// </summary>
	public void BlackoutTiles()
	{
		UnblackoutTiles();
		TutorialInfo.Step step = CurrentStep;
		if (step == null || M3Board.Main == null)
		{
			return;
		}
		HashSet<M3Slot> lit = new HashSet<M3Slot>();
		foreach (Vector2 position in step.highlight)
		{
			M3Slot slot = M3Board.Main.GetSlot((int)position.x, (int)position.y);
			if (slot != null)
			{
				lit.Add(slot);
			}
		}
		M3Slot stepSlot = M3Board.Main.GetSlot((int)step.slot.x, (int)step.slot.y);
		if (step.direction != Vector2.zero && stepSlot != null)
		{
			M3Input.M3InputInfo input = new M3Input.M3InputInfo();
			input.targetSlot = stepSlot;
			input.inputDirection = step.direction;
			mAllowedInputs.Add(input);
			if (lit.Count == 0)
			{
				lit.Add(stepSlot);
				M3Slot partner = M3Board.Main.FindAdjacentSlot(stepSlot, step.direction);
				if (partner != null)
				{
					lit.Add(partner);
				}
			}
		}
		if (lit.Count > 0)
		{
			foreach (M3Slot slot in M3Board.Main.Slots)
			{
				if (!lit.Contains(slot))
				{
					mBlackout.Add(slot);
					slot.Renderer.color = new Color(0.3f, 0.3f, 0.3f, slot.Renderer.color.a);
				}
			}
		}
		ObjectiveController controller = ObjectiveController.Main;
		if (controller != null && !string.IsNullOrEmpty(step.speech))
		{
			if (controller.tutorialGuy != null)
			{
				NGUITools.SetActive(controller.tutorialGuy, true);
			}
			if (controller.speechLabel != null)
			{
				controller.speechLabel.text = step.speech;
			}
		}
		if (TutorialSystem.Main != null && !string.IsNullOrEmpty(step.command))
		{
			TutorialSystem.Main.Command(step.command);
		}
	}

	public void UnblackoutTiles()
	{
		foreach (M3Slot slot in mBlackout)
		{
			if (slot != null)
			{
				slot.Renderer.color = new Color(1f, 1f, 1f, slot.Renderer.color.a);
			}
		}
		mBlackout.Clear();
		mAllowedInputs.Clear();
	}

	/// <summary>
	/// The tutorial guy leaves once the player has read him (sent with the current turn).
	/// </summary>
	public void DismissGuy(int turn)
	{
		ObjectiveController controller = ObjectiveController.Main;
		if (controller != null && controller.tutorialGuy != null)
		{
			NGUITools.SetActive(controller.tutorialGuy, false);
		}
	}
}
