/*
 * Finds the moves available on the match-three board, handles player input and power-ups, and runs
 * the fire, hint and end-of-game cascade routines. GetCandidateSlots scans the row-major sorted
 * slots for near-matches and for special-tile pairings. Its result feeds both the hint chosen by
 * ShowHint and the no-moves reshuffle in CheckForSlotRefreshing. Input flows from OnSlotInput or
 * OnStartInput into the AnimateSlots coroutine, which clears tiles, spreads fire and ends the
 * turn. AnimateSlots, ClearFire and the postgame cascade lower mWaitingForInput while they work
 * the board and raise it when they finish. currentCandidates holds the last scan and
 * currentHintSlots holds the hint on show.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public partial class M3Board : MonoBehaviour
{
	/// <summary>
	/// Builds the list of moves that would produce a match, in three passes: rows, then columns,
	/// then special tiles. Each CandidateMatch pairs the slot the player would move with the slots
	/// it would line up with. The row and column passes remember the two slots seen just before the
	/// current one. That lets a pair (previous and current) or a gapped pair (two back and current)
	/// be spotted in a single sweep.
	/// </summary>
	private BetterList<CandidateMatch> GetCandidateSlots()
	{
		BetterList<CandidateMatch> candidateMatches = new BetterList<CandidateMatch>();
		// Slots are indexed row-major as y * width + x, so on a width-8 board the slot at x=3, y=2
		// sits at index 19.
		var sortedSlots = GetSlotsSortedByPosition();
		M3Slot previousSlot = null;
		M3Slot previousSlot2 = null;
		for (float y = 0; y < boardDimensions.y; ++y)
		{
			for (float x = 0; x < boardDimensions.x; ++x)
			{
				M3Slot slot = sortedSlots[(int)(y * boardDimensions.x + x)];
				// The current slot and the one before it form a pair, and a third matching tile
				// moved into the cell just left of the pair (x-2) or just right of it (x+1)
				// completes a line of three. With a pair at x=4 and 5, the end cells are x=3 and
				// x=6. For each end cell, the tile beyond it in line and the two tiles beside it
				// are tested.
				if (previousSlot != null && DoSlotsMatch(slot, previousSlot))
				{
					//2 horizontal match
					//XX O XX
					// O    X
					// O    O
					var adjacentSlot = GetSlotAtOffset(sortedSlots, x, y, -2, 0);
					// Null means the pair touches the board edge on this side, so nothing can be
					// moved in here.
					if (adjacentSlot != null)
					{
						var beyondSlot = GetSlotAtOffset(sortedSlots, x, y, -3, 0);
						// The neighbour is tested for a matching colour only when
						// CheckForSlotInteraction accepts it together with the end cell.
						if (CheckForSlotInteraction(adjacentSlot, beyondSlot))
						{
							CheckPotentialSlotForCandidate(previousSlot, beyondSlot, slot, candidateMatches);
						}
						var topSlot = GetSlotAtOffset(sortedSlots, x, y, -2, -1);
						if (CheckForSlotInteraction(adjacentSlot, topSlot))
						{
							CheckPotentialSlotForCandidate(previousSlot, topSlot, slot, candidateMatches);
						}
						var bottomSlot = GetSlotAtOffset(sortedSlots, x, y, -2, 1);
						if (CheckForSlotInteraction(adjacentSlot, bottomSlot))
						{
							CheckPotentialSlotForCandidate(previousSlot, bottomSlot, slot, candidateMatches);
						}
					}
					// Same tests on the far side: the end cell is x+1, its in-line neighbour is
					// x+2, and its side neighbours sit at y-1 and y+1.
					adjacentSlot = GetSlotAtOffset(sortedSlots, x, y, 1, 0);
					if (adjacentSlot != null)
					{
						var beyondSlot = GetSlotAtOffset(sortedSlots, x, y, 2, 0);
						if (CheckForSlotInteraction(adjacentSlot, beyondSlot))
						{
							CheckPotentialSlotForCandidate(previousSlot, beyondSlot, slot, candidateMatches);
						}
						var topSlot = GetSlotAtOffset(sortedSlots, x, y, 1, -1);
						if (CheckForSlotInteraction(adjacentSlot, topSlot))
						{
							CheckPotentialSlotForCandidate(previousSlot, topSlot, slot, candidateMatches);
						}
						var bottomSlot = GetSlotAtOffset(sortedSlots, x, y, 1, 1);
						if (CheckForSlotInteraction(adjacentSlot, bottomSlot))
						{
							CheckPotentialSlotForCandidate(previousSlot, bottomSlot, slot, candidateMatches);
						}
					}
				}
				// A gapped pair: the tiles at x-2 and x match, with a different tile at x-1. Only
				// a tile beside the gap can fill it, since the tiles in line with the gap are the
				// pair themselves.
				if (previousSlot2 != null && DoSlotsMatch(slot, previousSlot2))
				{
					//1 horizontal skip match
					//XX O XX
					// O  O
					var adjacentSlot = GetSlotAtOffset(sortedSlots, x, y, -1, 0);
					if (adjacentSlot != null)
					{
						var topSlot = GetSlotAtOffset(sortedSlots, x, y, -1, -1);
						if (CheckForSlotInteraction(adjacentSlot, topSlot))
						{
							CheckPotentialSlotForCandidate(previousSlot2, topSlot, slot, candidateMatches);
						}
						var bottomSlot = GetSlotAtOffset(sortedSlots, x, y, -1, 1);
						if (CheckForSlotInteraction(adjacentSlot, bottomSlot))
						{
							CheckPotentialSlotForCandidate(previousSlot2, bottomSlot, slot, candidateMatches);
						}
					}
				}
				// Shifts the two-slot history one step along the row.
				previousSlot2 = previousSlot;
				previousSlot = slot;
			}
			// Clearing the history at each row end keeps the last tiles of one row from pairing
			// with the first tiles of the next.
			previousSlot = null;
			previousSlot2 = null;
		}
		// The column pass mirrors the row pass with x and y swapped in the offsets. The index
		// formula is unchanged, so the column is walked by stepping y.
		for (float x = 0; x < boardDimensions.x; ++x)
		{
			for (float y = 0; y < boardDimensions.y; ++y)
			{
				M3Slot slot = sortedSlots[(int)(y * boardDimensions.x + x)];
				// Pair in a column at y-1 and y; the end cells are y-2 and y+1.
				if (previousSlot != null && DoSlotsMatch(slot, previousSlot))
				{
					//2 vertical match
					//X       X
					//X       X
					//O       O
					// O     O
					// X     X
					// X     X
					var adjacentSlot = GetSlotAtOffset(sortedSlots, x, y, 0, -2);
					if (adjacentSlot != null)
					{
						var beyondSlot = GetSlotAtOffset(sortedSlots, x, y, 0, -3);
						if (CheckForSlotInteraction(adjacentSlot, beyondSlot))
						{
							CheckPotentialSlotForCandidate(previousSlot, beyondSlot, slot, candidateMatches);
						}
						var leftSlot = GetSlotAtOffset(sortedSlots, x, y, -1, -2);
						if (CheckForSlotInteraction(adjacentSlot, leftSlot))
						{
							CheckPotentialSlotForCandidate(previousSlot, leftSlot, slot, candidateMatches);
						}
						var rightSlot = GetSlotAtOffset(sortedSlots, x, y, 1, -2);
						if (CheckForSlotInteraction(adjacentSlot, rightSlot))
						{
							CheckPotentialSlotForCandidate(previousSlot, rightSlot, slot, candidateMatches);
						}
					}
					adjacentSlot = GetSlotAtOffset(sortedSlots, x, y, 0, 1);
					if (adjacentSlot != null)
					{
						var beyondSlot = GetSlotAtOffset(sortedSlots, x, y, 0, 2);
						if (CheckForSlotInteraction(adjacentSlot, beyondSlot))
						{
							CheckPotentialSlotForCandidate(previousSlot, beyondSlot, slot, candidateMatches);
						}
						var leftSlot = GetSlotAtOffset(sortedSlots, x, y, -1, 1);
						if (CheckForSlotInteraction(adjacentSlot, leftSlot))
						{
							CheckPotentialSlotForCandidate(previousSlot, leftSlot, slot, candidateMatches);
						}
						var rightSlot = GetSlotAtOffset(sortedSlots, x, y, 1, 1);
						if (CheckForSlotInteraction(adjacentSlot, rightSlot))
						{
							CheckPotentialSlotForCandidate(previousSlot, rightSlot, slot, candidateMatches);
						}
					}
				}
				// Gapped pair in a column at y-2 and y; only the tiles left and right of the gap
				// at y-1 can fill it.
				if (previousSlot2 != null && DoSlotsMatch(slot, previousSlot2))
				{
					//1 vertical skip match
					//X       X
					//O       O
					// O     O
					// X     X
					var adjacentSlot = GetSlotAtOffset(sortedSlots, x, y, 0, -1);
					if (adjacentSlot != null)
					{
						var leftSlot = GetSlotAtOffset(sortedSlots, x, y, -1, -1);
						if (CheckForSlotInteraction(adjacentSlot, leftSlot))
						{
							CheckPotentialSlotForCandidate(previousSlot2, leftSlot, slot, candidateMatches);
						}
						var rightSlot = GetSlotAtOffset(sortedSlots, x, y, 1, -1);
						if (CheckForSlotInteraction(adjacentSlot, rightSlot))
						{
							CheckPotentialSlotForCandidate(previousSlot2, rightSlot, slot, candidateMatches);
						}
					}
				}
				previousSlot2 = previousSlot;
				previousSlot = slot;
			}
			// The same reset per column, so one column's end does not pair with the next column's
			// start.
			previousSlot = null;
			previousSlot2 = null;
		}
		// Special-tile pass: each interactable special tile checks its four orthogonal neighbours
		// by type rather than by colour.
		for (int i = 0; i < sortedSlots.Length; ++i)
		{
			var slot = sortedSlots[i];
			if (!slot.Interactable)
			{
				continue;
			}
			// Modulo and integer division recover the grid position from the index: on a width-8
			// board, index 19 gives x=3, y=2.
			float x = i % (int)boardDimensions.x;
			float y = i / (int)boardDimensions.x;
			// Super tiles pair with any interactable basic neighbour, or with an Ammo, Platinum or
			// Super neighbour.
			if (slot.Type == M3Slot.SlotType.Special && slot.SpecialType == M3Slot.SpecialSlotType.Super)
			{
				M3Slot potentialSlot = GetSlotAtOffset(sortedSlots, x, y, 0, 1);
				CheckPotentialSlotForSuperCandidate(potentialSlot, slot, candidateMatches);
				potentialSlot = GetSlotAtOffset(sortedSlots, x, y, 0, -1);
				CheckPotentialSlotForSuperCandidate(potentialSlot, slot, candidateMatches);
				potentialSlot = GetSlotAtOffset(sortedSlots, x, y, 1, 0);
				CheckPotentialSlotForSuperCandidate(potentialSlot, slot, candidateMatches);
				potentialSlot = GetSlotAtOffset(sortedSlots, x, y, -1, 0);
				CheckPotentialSlotForSuperCandidate(potentialSlot, slot, candidateMatches);
			}
			else if (slot.Type == M3Slot.SlotType.Special)
			{
				// Platinum and Ammo tiles pair only with an Ammo, Platinum or Super neighbour;
				// plain basic neighbours are not candidates for them.
				if (slot.SpecialType == M3Slot.SpecialSlotType.Platinum ||
				    slot.SpecialType == M3Slot.SpecialSlotType.Ammo)
				{
					M3Slot potentialSlot = GetSlotAtOffset(sortedSlots, x, y, 0, 1);
					CheckPotentialSlotForGoldOrPlatinumCandidate(potentialSlot, slot, candidateMatches);
					potentialSlot = GetSlotAtOffset(sortedSlots, x, y, 0, -1);
					CheckPotentialSlotForGoldOrPlatinumCandidate(potentialSlot, slot, candidateMatches);
					potentialSlot = GetSlotAtOffset(sortedSlots, x, y, 1, 0);
					CheckPotentialSlotForGoldOrPlatinumCandidate(potentialSlot, slot, candidateMatches);
					potentialSlot = GetSlotAtOffset(sortedSlots, x, y, -1, 0);
					CheckPotentialSlotForGoldOrPlatinumCandidate(potentialSlot, slot, candidateMatches);
				}
			}
		}
		return candidateMatches;
	}

	/// <summary>
	/// Returns the slot at (x+xOffset, y+yOffset), or null when that cell falls outside the board
	/// on either axis. Each axis is checked on its own because a flat index alone would wrap: on a
	/// width-8 board, x=7 with offset +1 would otherwise land on x=0 of the next row.
	/// </summary>
	private M3Slot GetSlotAtOffset(M3Slot[] sortedSlots, float x, float y, int xOffset, int yOffset)
	{
		if (x + xOffset >= boardDimensions.x)
		{
			return null;
		}
		if (x + xOffset < 0)
		{
			return null;
		}
		if (y + yOffset >= boardDimensions.y)
		{
			return null;
		}
		if (y + yOffset < 0)
		{
			return null;
		}
		return sortedSlots[(int)((y + yOffset) * boardDimensions.x + x + xOffset)];
	}

	/// <summary>
	/// Adds potentialSlot only when it exists, is interactable and matches matchingSlot. The
	/// candidate records both matchingSlot and otherSlot, the two tiles it would join.
	/// </summary>
	private void CheckPotentialSlotForCandidate(M3Slot matchingSlot, M3Slot potentialSlot, M3Slot otherSlot, BetterList<CandidateMatch> candidates)
	{
		if (potentialSlot != null && DoSlotsMatch(potentialSlot, matchingSlot) && potentialSlot.Interactable)
		{
			AddCandidate(potentialSlot, candidates, matchingSlot, otherSlot);
		}
	}

	/// <summary>
	/// Candidate test for a neighbour of a Super tile; the recorded match holds only the Super
	/// tile.
	/// </summary>
	private void CheckPotentialSlotForSuperCandidate(M3Slot potentialSlot, M3Slot otherSlot, BetterList<CandidateMatch> candidates)
	{
		if (potentialSlot != null && potentialSlot.Interactable)
		{
			if (potentialSlot.Type == M3Slot.SlotType.Basic)
			{
				AddCandidate(potentialSlot, candidates, otherSlot);
			}
			else if (potentialSlot.Type == M3Slot.SlotType.Special)
			{
				if (potentialSlot.SpecialType == M3Slot.SpecialSlotType.Ammo ||
				    potentialSlot.SpecialType == M3Slot.SpecialSlotType.Platinum ||
				    potentialSlot.SpecialType == M3Slot.SpecialSlotType.Super)
				{
					AddCandidate(potentialSlot, candidates, otherSlot);
				}
			}
		}
	}

	/// <summary>
	/// Candidate test for a neighbour of a Platinum or Ammo tile; unlike the Super test, basic
	/// neighbours are rejected.
	/// </summary>
	private void CheckPotentialSlotForGoldOrPlatinumCandidate(M3Slot potentialSlot, M3Slot otherSlot, BetterList<CandidateMatch> candidates)
	{
		if (potentialSlot != null && potentialSlot.Interactable)
		{
			if (potentialSlot.Type == M3Slot.SlotType.Special)
			{
				if (potentialSlot.SpecialType == M3Slot.SpecialSlotType.Ammo ||
				    potentialSlot.SpecialType == M3Slot.SpecialSlotType.Platinum ||
				    potentialSlot.SpecialType == M3Slot.SpecialSlotType.Super)
				{
					AddCandidate(potentialSlot, candidates, otherSlot);
				}
			}
		}
	}

	/// <summary>
	/// The same move can be found more than once, for example by two special tiles or from both
	/// ends of a pair. Contains drops any candidate the list already holds, as far as
	/// CandidateMatch equality judges two candidates the same.
	/// </summary>
	private void AddCandidate(M3Slot potentialSlot, BetterList<CandidateMatch> candidates, params M3Slot[] matchingSlots)
	{
		CandidateMatch newCandidate = new CandidateMatch(potentialSlot, matchingSlots);
		if (!candidates.Contains(newCandidate))
		{
			candidates.Add(newCandidate);
		}
	}

	/// <summary>
	/// Coroutine run when a scan finds no moves: it pauses the objective controller, reshuffles
	/// basic tiles until a move exists, and then unpauses. If a move already exists, it ends at
	/// once.
	/// </summary>
	public IEnumerator CheckForSlotRefreshing()
	{
		int attempts = 0;
		currentCandidates = GetCandidateSlots();
		if (currentCandidates.size == 0)
		{
			ObjectiveController.Main.Paused = true;
			// hasFire records whether any active fire tile is on the board; it decides the outcome
			// if reshuffling gives up.
			bool hasFire = false;
			BetterList<M3Slot> basicSlots = new BetterList<M3Slot>();
			for (int i = 0, iMax = slots.Length; i < iMax; ++i)
			{
				if (slots[i].Active && slots[i].Type == M3Slot.SlotType.Basic)
				{
					basicSlots.Add(slots[i]);
				}
				if (slots[i].Active &&
				    slots[i].Type == M3Slot.SlotType.Conflict &&
				    slots[i].ConflictType == M3Slot.ConflictSlotType.Fire)
				{
					hasFire = true;
				}
			}
			// RefreshSlots is called with false before reshuffling and with true after it,
			// bracketing the reshuffle. The wait that follows lets its animations finish before
			// the tiles are randomised.
			RefreshSlots(basicSlots, false);
			while (ShouldWaitForAnimations())
			{
				yield return new WaitForEndOfFrame();
			}
			while (currentCandidates.size == 0)
			{
				RandomizeBasicSlots(true);
				currentCandidates = GetCandidateSlots();
				// The post-increment lets twelve reshuffles run before the limit is hit. The break
				// then leaves the board without a move, and the outcome is decided by the failure
				// call below.
				if (currentCandidates.size == 0 && attempts++ > 10)
				{
					if (hasFire)
					{
						// With fire on the board, the level fails only when its objective includes
						// clearing fire; otherwise the player gets a too-much-fire warning
						// instead.
						if (!Puzzle.Main.Card.ObjectiveMask[(int)PuzzleObjective.Type.Clear] || !Puzzle.Main.Card.ClearTypeMask[(int)PuzzleObjective.ClearType.Fire])
						{
							ObjectiveController.Main.WarningTooMuchFire();
						}
						else
						{
							ObjectiveController.Main.FailLevel(false);
						}
					}
					else
					{
						ObjectiveController.Main.FailLevel(false);
					}
					break;
				}
			}
			// Runs after the loop whether it found a move or gave up, so on this path the
			// objective controller is always unpaused.
			RefreshSlots(basicSlots, true);
			ObjectiveController.Main.Paused = false;
		}
	}

	/// <summary>
	/// Clears a share of the active fire tiles, starting with the highest on screen. clearFactor is
	/// that share: with 5 fires and 0.3, CeilToInt(1.5) clears 2 tiles. Any factor above zero
	/// clears at least one tile when fire exists. With no fire, clearCount is 0 and an empty match
	/// is passed on.
	/// </summary>
	public void ClearFire(float clearFactor)
	{
		BetterList<M3Slot> fireSlots = new BetterList<M3Slot>();
		foreach (M3Slot slot in slots)
		{
			if (slot.Active &&
			    slot.Type == M3Slot.SlotType.Conflict &&
			    slot.ConflictType == M3Slot.ConflictSlotType.Fire)
			{
				fireSlots.Add(slot);
			}
		}
		// Sorts by descending localPosition.y, so index 0 holds the highest fire.
		fireSlots.Sort((x, y) => y.transform.localPosition.y.CompareTo(x.transform.localPosition.y));
		int clearCount = Mathf.CeilToInt(fireSlots.size * clearFactor);
		MatchInfo matchInfo = new MatchInfo();
		for (int i = 0; i < clearCount; ++i)
		{
			matchInfo.slots.Add(fireSlots[i]);
		}
		BetterList<MatchInfo> matches = new BetterList<MatchInfo>();
		matches.Add(matchInfo);
		StartCoroutine(ClearFire(matches));
	}

	/// <summary>
	/// Input is held off while the clears run; afterwards the fire loop volume is recomputed from
	/// the tiles still burning.
	/// </summary>
	private IEnumerator ClearFire(BetterList<MatchInfo> matches)
	{
		mWaitingForInput = false;
		yield return StartCoroutine(PerformAllBoardClears(null, null, 1, matches));
		SetFireLoopVolume();
		mWaitingForInput = true;
	}
	
	/// <summary>
	/// The hint lists the tile to move first, followed by the tiles it would join.
	/// </summary>
	private BetterList<M3Slot> FindHintSlotsForCandidate(CandidateMatch candidate)
	{
		BetterList<M3Slot> hintSlots = new BetterList<M3Slot>();
		hintSlots.Add(candidate.candidateSlot);
		foreach (M3Slot matchingSlot in candidate.otherSlots)
		{
			hintSlots.Add(matchingSlot);
		}
		return hintSlots;
	}

	/// <summary>
	/// Starts a pulsing scale on each VIP tile that has an active zombie tile directly beside it.
	/// </summary>
	private void WiggleVIPs()
	{
		foreach (M3Slot slot in slots)
		{
			if (slot.Type == M3Slot.SlotType.Special && slot.SpecialType == M3Slot.SpecialSlotType.VIP)
			{
				CheckSlotAndWiggle(slot, FindAdjacentSlot(slot, Vector3.left));
				CheckSlotAndWiggle(slot, FindAdjacentSlot(slot, Vector3.right));
				CheckSlotAndWiggle(slot, FindAdjacentSlot(slot, Vector3.up));
				CheckSlotAndWiggle(slot, FindAdjacentSlot(slot, Vector3.down));
			}
		}
	}

	private void CheckSlotAndWiggle(M3Slot slot, M3Slot adjacentSlot)
	{
		if (adjacentSlot != null &&
		    adjacentSlot.Type == M3Slot.SlotType.Conflict &&
		    adjacentSlot.ConflictType == M3Slot.ConflictSlotType.Zombie && 
		    adjacentSlot.Active)
		{
			// A tween starts only when none is running, so a VIP with several zombie neighbours
			// gets one wiggle instead of having it restarted for each neighbour.
			if (slot.GetComponent<TweenScale>() == null || slot.GetComponent<TweenScale>().enabled == false)
			{
				TweenScale tween = TweenScale.Begin(slot.gameObject, SWAP_TWEEN_DURATION, new Vector3(1.5f, 1.5f, 1.0f));
				tween.method = UITweener.Method.EaseInOut;
				tween.style = UITweener.Style.PingPong;
			}
		}
	}
	
	/// <summary>
	/// Stops the scale tween on every VIP tile and sets its scale back to the standard slot scale.
	/// </summary>
	private void StopVIPWiggles()
	{
		foreach (M3Slot slot in slots)
		{
			if (slot.Type == M3Slot.SlotType.Special && slot.SpecialType == M3Slot.SpecialSlotType.VIP)
			{
				slot.StopTween<TweenScale>();
				slot.transform.localScale = M3Slot.SLOT_SCALE;
			}
		}
	}

	/// <summary>
	/// Shows a hint only when none is on show and the board is ready. The candidate list is
	/// rescanned each time, and an empty list starts the no-moves reshuffle instead. Otherwise one
	/// candidate is picked at random (the integer Random.Range excludes its upper bound), and its
	/// slots pulse in alpha towards 0.25.
	/// </summary>
	private void ShowHint()
	{
		if (currentHintSlots == null && IsReadyToAnimate())
		{
			currentCandidates = GetCandidateSlots();
			if (currentCandidates.size == 0)
			{
				StartCoroutine(CheckForSlotRefreshing());
				return;
			}
			currentHintSlots = FindHintSlotsForCandidate(currentCandidates[UnityEngine.Random.Range(0, currentCandidates.size)]);
			foreach (M3Slot slot in currentHintSlots)
			{
				//tween the slot alpha
				TweenSpriteAlpha tween = TweenSpriteAlpha.Begin(slot.gameObject, PULSE_DURATION, 0.25f);
				tween.method = UITweener.Method.Linear;
				tween.delay = 0;
				tween.style = UITweener.Style.PingPong;
			}
		}
	}

	/// <summary>
	/// Stops alpha tweens on every slot, not only the hinted ones, and clears currentHintSlots so
	/// ShowHint can pick a new hint.
	/// </summary>
	private void HideHint()
	{
		foreach (M3Slot slot in slots)
		{
			slot.StopTween<TweenSpriteAlpha>();
		}
		currentHintSlots = null;
	}

	/// <summary>
	/// Handles a tap on a slot. In every mode it records the input time and hides the hint, but it
	/// acts on the tile only in the Hammer and Bodyguard modes. The first tap after
	/// mUnpauseOnFirstMove is set unpauses the objective controller, once.
	/// </summary>
	private void OnStartInput(M3Slot slot)
	{
		lastSlotInputTime = DateTime.Now;
		HideHint();
		if (mUnpauseOnFirstMove)
		{
			mUnpauseOnFirstMove = false;
			ObjectiveController.Main.Paused = false;
		}
		// Hammer refuses blacked-out tiles, Ingredient, VIP and Protector tiles, and empty or
		// inactive slots. Any other slot is passed to AnimateSlots alone, with no neighbour.
		if (mPowerUpMode == PowerUp.Hammer)
		{
			if (BoardOverlayer.Main.SlotHasBlackoutTile(slot))
			{
				return;
			}
			if (slot.Type == M3Slot.SlotType.Special)
			{
				if (slot.SpecialType == M3Slot.SpecialSlotType.Ingredient ||
				    slot.SpecialType == M3Slot.SpecialSlotType.VIP ||
				    slot.SpecialType == M3Slot.SpecialSlotType.Protector)
				{
					return;
				}
			}
			if (!slot.NonEmpty || !slot.Active)
			{
				return;
			}
			StartCoroutine(AnimateSlots(slot, null, PowerUp.Hammer));
		}
		else if (mPowerUpMode == PowerUp.Bodyguard)
		{
			// Bodyguard applies the Hammer's rules and also refuses conflict tiles other than
			// zombies.
			if (BoardOverlayer.Main.SlotHasBlackoutTile(slot))
			{
				return;
			}
			if (slot.Type == M3Slot.SlotType.Special)
			{
				if (slot.SpecialType == M3Slot.SpecialSlotType.Ingredient ||
				    slot.SpecialType == M3Slot.SpecialSlotType.VIP ||
				    slot.SpecialType == M3Slot.SpecialSlotType.Protector)
				{
					return;
				}
			}
			if (slot.Type == M3Slot.SlotType.Conflict && slot.ConflictType != M3Slot.ConflictSlotType.Zombie)
			{
				return;
			}
			if (!slot.NonEmpty || !slot.Active)
			{
				return;
			}
			StartCoroutine(AnimateSlots(slot, null, PowerUp.Bodyguard));
		}
	}

	/// <summary>
	/// Handles a swipe: input.targetSlot moved in input.inputDirection. The time-bonus flag is
	/// cleared on every input, before any check can reject it.
	/// </summary>
	private void OnSlotInput(M3Input.M3InputInfo input)
	{
		if (ObjectiveController.Main != null)
		{
			ObjectiveController.Main.awardedTimeBonus = false;
		}

		if (ObjectiveController.Main != null && ObjectiveController.Main.IsTutorial() && ObjectiveController.Main.IsTutorialStep())
		{
			// In a tutorial step, a swipe is also accepted in its reversed form, with the
			// neighbour moved the opposite way, since that is the same swap: moving A right onto B
			// equals moving B left onto A.
			M3Input.M3InputInfo reverseInput = null;
			M3Slot adjacent = FindAdjacentSlot(input.targetSlot, input.inputDirection);
            
			if (adjacent != null)
			{
				reverseInput = new M3Input.M3InputInfo();
				reverseInput.targetSlot = adjacent;
				reverseInput.inputDirection = -input.inputDirection;
			}

			bool allowed;
            
			// Blacked-out tiles are never allowed. Otherwise an empty AllowedInputs list allows
			// any swipe, while a non-empty list allows only the swipes it holds, in either form.
			if (BoardOverlayer.Main.SlotHasBlackoutTile(input.targetSlot))
			{
				allowed = false;
			}
			else if (BoardOverlayer.Main.AllowedInputs.size > 0)
			{
				allowed = false;

				foreach (M3Input.M3InputInfo info in BoardOverlayer.Main.AllowedInputs)
				{
					if ((input.targetSlot == info.targetSlot && input.inputDirection == info.inputDirection) ||
                    	(reverseInput != null && reverseInput.targetSlot == info.targetSlot &&
					 reverseInput.inputDirection == info.inputDirection))
					{
						allowed = true;
						break;
					}
				}
			}
			else
			{
				allowed = true;
			}
            
			if (!allowed)
			{
				return;
			}
		}

		// The swap proceeds only when no animation is running and no bonus cascade is under way.
		// When an objective controller exists, it also needs no action lock or NPC wait, the
		// end-of-game phase not yet started, and time or turns remaining.
		if (!ShouldWaitForAnimations() && (ObjectiveController.Main == null ||
		                                   (!ObjectiveController.Main.ActionLock &&
		                                    !ObjectiveController.Main.WaitForNPC &&
		                                    !ObjectiveController.Main.MadnessStarted &&
		                                    ObjectiveController.Main.HasTimeOrTurns())) &&
		                                   !bonusCascading)
		{
			M3Slot targetSlot = input.targetSlot;
			M3Slot adjacentSlot = FindAdjacentSlot(targetSlot, input.inputDirection);

			// The current power-up mode is passed on, and AnimateSlots chooses its branch from it.
			if (CheckForValidSwap(targetSlot, adjacentSlot))
			{
				StartCoroutine(AnimateSlots(targetSlot, adjacentSlot, mPowerUpMode));
			}
		}
	}

	/// <summary>
	/// Coroutine that carries out one move and ends the turn. In the default mode it swaps the two
	/// tiles, waits for the swap animation and looks for matches. Hammer and Bodyguard act on
	/// targetSlot; for taps from OnStartInput, adjacentSlot is null.
	/// </summary>
	private IEnumerator AnimateSlots(M3Slot targetSlot, M3Slot adjacentSlot, PowerUp powerMode = default(PowerUp))
	{
		mWaitingForInput = false;
		targetSlot.ScoreDisplay = true;
		BetterList<MatchInfo> matches = null;
		MatchInfo powerUpMatch = null;
		bool hammerUsed = false;
		bool bodyguardUsed = false;
		if (powerMode == default(PowerUp))
		{
			SwapSlots(targetSlot, adjacentSlot, false);
			while (ShouldWaitForAnimations())
			{
				yield return new WaitForEndOfFrame();
			}
			matches = CheckForMatches(targetSlot, adjacentSlot);
		}
		else if (powerMode == PowerUp.Hammer)
		{
			// The hammer builds a one-slot match, so the clear step removes the tapped tile.
			powerUpMatch = new MatchInfo();
			powerUpMatch.slots.Add(targetSlot);
			ObjectiveController.Main.HammerUsed();
			hammerUsed = true;
			BoardAnimationController.Main.AddAnimation("bullet", targetSlot.transform.localPosition, 0, true, "BoardAnimations");
			AudioController.Main.PlaySound("gunshot_glass_nozombie", false);
		}
		else if (powerMode == PowerUp.Bodyguard)
		{
			// The bodyguard clears the tile and spawns a Protector in its place. It builds no
			// match, so it reaches the clearing branch below only when IgnoreSwapRestrictions
			// holds for a slot.
			AnimateSlotClear(targetSlot, 0);
			SpawnSpecialTile(M3Slot.SpecialSlotType.Protector, targetSlot);
			AudioController.Main.PlaySound("yup", false);
			ObjectiveController.Main.BodyguardUsed();
			bodyguardUsed = true;
		}
		// A move counts when it made matches, used the hammer, or involved a tile that
		// IgnoreSwapRestrictions accepts; any other move is swapped back below.
		if ((matches != null && matches.size > 0) || powerUpMatch != null || IgnoreSwapRestrictions(targetSlot) || IgnoreSwapRestrictions(adjacentSlot))
		{
			if ((IgnoreSwapRestrictions(targetSlot) || IgnoreSwapRestrictions(adjacentSlot)) && ObjectiveController.Main != null)
			{
				ObjectiveController.Main.SpecialSwap = true;
			}
			// Power-up uses do not take a turn on the objective controller, though mTurnCount is
			// still incremented.
			if (ObjectiveController.Main != null && !hammerUsed && !bodyguardUsed)
			{
				ObjectiveController.Main.TurnTaken();
			}
			BoardOverlayer.Main.UnblackoutTiles();
			mTurnCount++;
			BetterList<MatchInfo> specialMatches = null;
			if (powerUpMatch != null)
			{
				specialMatches = new BetterList<MatchInfo>();
				specialMatches.Add(powerUpMatch);
			}
			// Fire spreads once per counted move, after the clears coroutine finishes; a move that
			// is swapped back spreads no fire.
			yield return StartCoroutine(PerformAllBoardClears(targetSlot, adjacentSlot, 1, specialMatches));
			SpreadFire();
		}
		else
		{
			// Swapping the same two tiles again returns them to place, and no turn is spent.
			SwapSlots(targetSlot, adjacentSlot, true);
		}
		// On both branches, input reopens and the end-of-turn callback fires.
		mWaitingForInput = true;
		TriggerEndTurnCallback();
	}

	/// <summary>
	/// Scales the fire loop by the share of non-empty slots that are burning. The cast to float
	/// keeps the division fractional, so 3 fires among 60 tiles give 0.05 rather than an integer 0.
	/// </summary>
	public void SetFireLoopVolume()
	{
		int burningCount = 0;
		int slotCount = 0;
		foreach (M3Slot slot in slots)
		{
			if (slot.NonEmpty)
			{
				slotCount++;
			}
			if (slot.Active &&
			    slot.Type == M3Slot.SlotType.Conflict &&
			    slot.ConflictType == M3Slot.ConflictSlotType.Fire)
			{
				burningCount++;
			}
		}
		AudioController.Main.ScaleLoopVolume("fire_loop", (float)burningCount / slotCount);
	}

	/// <summary>
	/// Sends each water slot to a different random fire tile, skipping fires that clearSlots
	/// already holds. Pairing stops when either list runs out: 3 water slots and 2 fires yield 2
	/// pairs, and the third water slot goes unused.
	/// </summary>
	private void DouseFire(BetterList<M3Slot> waterSlots, BetterList<M3Slot> clearSlots)
	{
		BetterList<M3Slot> fireSlots = new BetterList<M3Slot>();
		foreach (M3Slot slot in slots)
		{
			if (slot.Active &&
			    slot.Type == M3Slot.SlotType.Conflict &&
			    slot.ConflictType == M3Slot.ConflictSlotType.Fire &&
			    !clearSlots.Contains(slot))
			{
				fireSlots.Add(slot);
			}
		}
		BetterList<M3Slot> waterSources = new BetterList<M3Slot>();
		BetterList<M3Slot> waterDestinations = new BetterList<M3Slot>();
		for (int i = 0; i < waterSlots.size && fireSlots.size > 0; ++i)
		{
			int rand = UnityEngine.Random.Range(0, fireSlots.size);
			waterSources.Add(waterSlots[i]);
			waterDestinations.Add(fireSlots[rand]);
			// Removing the chosen fire keeps two water slots from targeting the same tile.
			fireSlots.RemoveAt(rand);
		}
		WaterDouseSlots(waterSources, waterDestinations);
	}
	
	/// <summary>
	/// Runs after each counted move. Every active fire tile sets its wood and gas neighbours
	/// alight, then the fire spawn timer may start fire on a board that has none.
	/// </summary>
	private void SpreadFire()
	{
		BetterList<M3Slot> adjacentSlots = new BetterList<M3Slot>();
		System.Collections.Generic.Dictionary<M3Slot, bool> iceSlots = BoardOverlayer.Main.GetSlotsWithAttachType(AttachTile.Type.Ice);
		// hasFire reflects the board before this call spreads anything, so newly lit tiles affect
		// the spawn timer only from the next move.
		bool hasFire = false;
		bool didSpread = false;
		foreach (M3Slot slot in slots)
		{
			if (slot.Active &&
			    slot.Type == M3Slot.SlotType.Conflict &&
			    slot.ConflictType == M3Slot.ConflictSlotType.Fire)
			{
				hasFire = true;
				AdjacentBasicSlot(slot, adjacentSlots, M3Slot.BasicSlotType.Wood, Vector3.up);
				AdjacentBasicSlot(slot, adjacentSlots, M3Slot.BasicSlotType.Wood, Vector3.down);
				AdjacentBasicSlot(slot, adjacentSlots, M3Slot.BasicSlotType.Wood, Vector3.left);
				AdjacentBasicSlot(slot, adjacentSlots, M3Slot.BasicSlotType.Wood, Vector3.right);
				
				AdjacentBasicSlot(slot, adjacentSlots, M3Slot.BasicSlotType.Gas, Vector3.up);
				AdjacentBasicSlot(slot, adjacentSlots, M3Slot.BasicSlotType.Gas, Vector3.down);
				AdjacentBasicSlot(slot, adjacentSlots, M3Slot.BasicSlotType.Gas, Vector3.left);
				AdjacentBasicSlot(slot, adjacentSlots, M3Slot.BasicSlotType.Gas, Vector3.right);
			}
		}
		foreach (M3Slot slot in adjacentSlots)
		{
			// Tiles under ice are skipped, both here when spreading and later when spawning.
			if (iceSlots[slot])
			{
				continue;
			}
			// Wood and gas tiles are cleared with different AnimateSlotClear arguments before the
			// slot becomes a fire conflict tile.
			if (slot.BasicType == M3Slot.BasicSlotType.Wood)
			{
				AnimateSlotClear(slot, 0);
			}
			else if (slot.BasicType == M3Slot.BasicSlotType.Gas)
			{
				AnimateSlotClear(slot, 0, M3Slot.SlotType.Special, M3Slot.BasicSlotType.Ammo, M3Slot.SpecialSlotType.Super, M3Slot.ConflictSlotType.Wound, M3Slot.CrateConditionLevel.Cracked, false, false);
			}
			slot.Type = M3Slot.SlotType.Conflict;
			slot.ConflictType = M3Slot.ConflictSlotType.Fire;
			didSpread = true;
		}
		// mSpawnFireInterval counts moves without fire, with -1 meaning the countdown has not
		// started. With FireSpawnInterval 3, the first fire-free move sets 3 and the next ones
		// give 2, 1 and 0. On reaching 0, fire spawns and the counter returns to -1, so an
		// interval of 0 spawns on the first fire-free move. Any fire on the board resets the
		// counter to -1.
		if (Puzzle.Main.Card.FireSpawn)
		{
			if (!hasFire)
			{
				if (mSpawnFireInterval == -1)
				{
					mSpawnFireInterval = Puzzle.Main.Card.FireSpawnInterval;
				}
				else
				{
					mSpawnFireInterval = Mathf.Max(mSpawnFireInterval - 1, 0);
				}
				if (mSpawnFireInterval == 0)
				{
					BetterList<M3Slot> spawnableSlots = new BetterList<M3Slot>();
					foreach (M3Slot slot in slots)
					{
						if (slot.Active && slot.Coloured)
						{
							if (slot.BasicType == M3Slot.BasicSlotType.Wood || slot.BasicType == M3Slot.BasicSlotType.Gas)
							{
								if (!iceSlots[slot])
								{
									spawnableSlots.Add(slot);
								}
							}
						}
					}
					// Up to FireSpawnCount distinct tiles are lit. Each chosen tile is removed
					// from the pool, and the loop stops early if the pool runs out.
					for (int i = 0; i < Puzzle.Main.Card.FireSpawnCount && spawnableSlots.size > 0; ++i)
					{
						int rand = UnityEngine.Random.Range(0, spawnableSlots.size);
						M3Slot slot = spawnableSlots[rand];
						if (slot.BasicType == M3Slot.BasicSlotType.Gas)
						{
							AnimateSlotClear(slot, 0, M3Slot.SlotType.Special, M3Slot.BasicSlotType.Ammo, M3Slot.SpecialSlotType.Super, M3Slot.ConflictSlotType.Wound, M3Slot.CrateConditionLevel.Cracked, false, false);
						}
						else if (slot.BasicType == M3Slot.BasicSlotType.Wood)
						{
							AnimateSlotClear(slot, 0);
						}
						slot.Type = M3Slot.SlotType.Conflict;
						slot.ConflictType = M3Slot.ConflictSlotType.Fire;
						didSpread = true;
						spawnableSlots.RemoveAt(rand);
					}
					mSpawnFireInterval = -1;
				}
			}
			else
			{
				mSpawnFireInterval = -1;
			}
		}
		SetFireLoopVolume();
		if (didSpread)
		{
			AudioController.Main.PlaySound("fire_in", false);
		}
	}
	
	/// <summary>
	/// Adds the neighbour of fireSlot in the given direction when it is active, coloured and of
	/// basicType. The Contains check keeps a tile bordering two fires from being lit twice.
	/// </summary>
	private void AdjacentBasicSlot(M3Slot fireSlot, BetterList<M3Slot> adjacentSlotList, M3Slot.BasicSlotType basicType, Vector3 direction)
	{
		M3Slot adjacent = FindAdjacentSlot(fireSlot, direction);
		if (adjacent != null && adjacent.Active && adjacent.Coloured && adjacent.BasicType == basicType && !adjacentSlotList.Contains(adjacent))
		{
			adjacentSlotList.Add(adjacent);
		}
	}
	
	/// <summary>
	/// Repeats while ActivateCascadeGems reports more to do, resetting the cascade multiplier to 1
	/// each round; every round waits, collapses and refills the board, then runs the clears.
	/// Afterwards, input and the normal turn flow are restored and the end-game phase is marked as
	/// ended.
	/// </summary>
	private IEnumerator PostgameCascade()
	{
		while (ActivateCascadeGems())
		{
			ObjectiveController.Main.CascadeMultiplier = 1;
			yield return StartCoroutine(DelayedAction());
			while (ShouldWaitForAnimations())
			{
				yield return new WaitForEndOfFrame();
			}
			CollapseAndRefillSlots();
			while (ShouldWaitForAnimations())
			{
				yield return new WaitForEndOfFrame();
			}
			yield return StartCoroutine(PerformAllBoardClears(null, null, 2, null));
		}
		mWaitingForInput = true;
		bonusCascading = false;
		ObjectiveController.Main.MadnessEnded = true;
		TriggerEndTurnCallback();
	}

	/// <summary>
	/// Entry point for the end-of-game bonus: input is closed at once, before CreateCrucibles and
	/// the cascade run.
	/// </summary>
	public void TriggerPostgameCascade(int numBonusTiles)
	{
		mWaitingForInput = false;
		StartCoroutine(StartPostgameCascade(numBonusTiles));
	}
	
	/// <summary>
	/// CreateCrucibles is awaited before the cascade begins. The cascade itself is started without
	/// waiting, so this coroutine ends while the cascade still runs.
	/// </summary>
	private IEnumerator StartPostgameCascade(int numBonusTiles)
	{
		yield return StartCoroutine(CreateCrucibles(numBonusTiles));
		StartCoroutine(PostgameCascade());
	}
}
