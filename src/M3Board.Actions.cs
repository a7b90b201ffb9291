/*
 * Resolves queued board actions and builds the sets of slots they act on. ProcessAction handles a
 * Clear action by clearing its slots, spreading fire to their neighbours, dispersing vaults,
 * purging or clearing, then dousing fire from water tiles. A Trigger action instead computes a
 * target set with LineClear, CrucibleSlash, Explosion or CacheGlobal and inserts new Clear and
 * Wait actions into this.queue, so a later ProcessAction call resolves the blast. The remaining
 * methods place special tiles and wounds, spread conflict tiles, and move zombies in a coroutine
 * that waits for board animations between moves.
 */
using System;
using System.Collections;

using UnityEngine;

public partial class M3Board : MonoBehaviour
{
	/// <summary>
	/// Handles one dequeued action. A Clear action is resolved at once, and clearSlots, passed by
	/// ref, collects every slot cleared, fire spread included. A Trigger action clears nothing
	/// itself: it builds the detonation's targets, inserts a new Clear action at index 1 of
	/// this.queue and queues a Wait for the origin, so a later call resolves the blast.
	/// </summary>
	private void ProcessAction(M3Action action, ref BetterList<M3Slot> clearSlots)
	{
		if (action.AType == M3Action.ActionType.Clear)
		{
			// These caches are shared by the direct pass and the fire pass, so both feed one vault
			// set and one clearSlots list.
			BetterList<M3Slot> cacheAbove = new BetterList<M3Slot>();
			BetterList<M3Slot> candidateIce = new BetterList<M3Slot>();
			BetterList<M3Slot> fireSlots = new BetterList<M3Slot>();
			BetterList<BetterList<M3Slot>> fireNeighbours = new BetterList<BetterList<M3Slot>>();
			BetterList<M3Slot> vaultSlots = new BetterList<M3Slot>();
			foreach (M3Slot current in action.Slots)
			{
				if (current.Active)
				{
					bool spreadsFire;
					// The trailing false and null mark the direct pass; the fire pass below
					// repeats the call with true and the burning source slot. spreadsFire comes
					// back true when this slot's clear should reach its neighbours.
					ProcessSlotClear(cacheAbove, candidateIce, vaultSlots, clearSlots, current, action.IsColorBound, action.ColorBound, action.ClearOriginSlot, out spreadsFire, false, null);
					if (spreadsFire)
					{
						fireSlots.Add(current);
						// Collects up to four orthogonal neighbours and drops null results, so
						// edge slots get fewer. The list goes into fireNeighbours at the same
						// moment the slot goes into fireSlots, which keeps the two lists
						// index-aligned.
						BetterList<M3Slot> neighbours = new BetterList<M3Slot>();
						fireNeighbours.Add(neighbours);
						M3Slot above = FindAdjacentSlot(current, Vector3.up);
						if (above != null)
						{
							neighbours.Add(above);
						}
						M3Slot below = FindAdjacentSlot(current, Vector3.down);
						if (below != null)
						{
							neighbours.Add(below);
						}
						M3Slot leftSlot = FindAdjacentSlot(current, Vector3.left);
						if (leftSlot != null)
						{
							neighbours.Add(leftSlot);
						}
						M3Slot rightSlot = FindAdjacentSlot(current, Vector3.right);
						if (rightSlot != null)
						{
							neighbours.Add(rightSlot);
						}
					}
				}
			}
			for (int i = 0; i < fireNeighbours.size; i++)
			{
				for (int j = 0; j < fireNeighbours[i].size; j++)
				{
					// Inactive neighbours are skipped. A neighbour shared by two burning slots is
					// visited once for each source.
					if (fireNeighbours[i][j].Active)
					{
						bool neighbourFire;
						// Fire spreads only after every slot in the action has been cleared.
						// fireSlots[i] and fireNeighbours[i] are added together, so index i
						// pairs each burning slot with its own neighbours. Ammo is only a
						// placeholder colour here, because the colour bound is off.
						ProcessSlotClear(cacheAbove, candidateIce, vaultSlots, clearSlots, fireNeighbours[i][j], false, M3Slot.BasicSlotType.Ammo, action.ClearOriginSlot, out neighbourFire, true, fireSlots[i]);
					}
				}
			}
			// Started as a coroutine and not awaited, so vault dispersal runs while the clear
			// below proceeds.
			StartCoroutine(DisperseAllVaults(vaultSlots, clearSlots));
			// Purge is the clear type the colour-purge triggers set; every other type goes through
			// ClearSlots with the action's animation and sound.
			if (action.ClearType == SlotAnimation.ClearType.Purge)
			{
				PurgeSlots(clearSlots, action.ClearOriginSlot);
			}
			else
			{
				ClearSlots(clearSlots, action.ClearType, action.ClearOriginSlot, action.TriggerAnimation, action.TriggerSound);
			}
			// Runs after the clear. Each coloured water tile in the final clearSlots that is
			// neither enhanced nor suppressed is passed to DouseFire together with the full
			// cleared set.
			BetterList<M3Slot> waterSlots = new BetterList<M3Slot>();
			foreach (M3Slot cleared in clearSlots)
			{
				if (cleared.Coloured && cleared.BasicType == M3Slot.BasicSlotType.Water && !cleared.enhanced && !cleared.suppressed)
				{
					waterSlots.Add(cleared);
				}
			}
			DouseFire(waterSlots, clearSlots);
			// Optional board-wide animation, such as the firestorm attached by the Global trigger;
			// it is added after the clear has been issued.
			if (action.AnimationData != null)
			{
				BoardAnimationController.Main.AddAnimation(action.AnimationData.prefix, action.AnimationData.location, action.AnimationData.delay, true, "BoardAnimations");
			}
		}
		else if (action.AType == M3Action.ActionType.Trigger && action.Slots.Length > 0 && !action.Slots[0].suppressed)
		{
			// The first slot is the detonating tile. Its enhanced flag is reset before the blast;
			// Explosion5x5 and the bound ColorDoublePurge set it again afterwards. Each branch
			// checks the returned action for null before configuring it and queues the origin's
			// Wait only when the Clear was added. ColorOverload and Global queue the Wait in every
			// case.
			M3Slot origin = action.Slots[0];
			origin.enhanced = false;
			if (action.Detonate == M3Action.DetonateType.Line)
			{
				// Range is the larger board dimension, so the beam reaches the far edge from any
				// origin; an 8x9 board gives offsets -9..9. Width 1 means a single lane.
				M3Action lineAction = M3Action.AddActionAtIndex(this.queue, LineClear(origin, origin.DetonationShape, (int)Mathf.Max(boardDimensions.x, boardDimensions.y), 1).ToArray(), M3Action.ActionType.Clear, 1, 0.15f, null);
				if (lineAction != null)
				{
					lineAction.ClearType = SlotAnimation.ClearType.Radiating;
					lineAction.ClearOriginSlot = origin;
					M3Action.AddAction(this.queue, origin, M3Action.ActionType.Wait, false, M3Slot.BasicSlotType.Ammo);
					// LineClear with a Horizontal shape walks the y offsets and so clears a
					// column, which is why it gets the vertical beam animation; Vertical does the
					// reverse.
					if (origin.DetonationShape == M3Slot.Shape.Horizontal)
					{
						lineAction.TriggerAnimation = "beam_vert";
					}
					else if (origin.DetonationShape == M3Slot.Shape.Vertical)
					{
						lineAction.TriggerAnimation = "beam_horz";
					}
					lineAction.TriggerSound = "line_clear";
				}
			}
			else if (action.Detonate == M3Action.DetonateType.Crucible)
			{
				// CrucibleSlash covers both the column and the row through the origin, each
				// reaching the whole board.
				M3Action slashAction = M3Action.AddActionAtIndex(this.queue, CrucibleSlash(origin, (int)Mathf.Max(boardDimensions.x, boardDimensions.y), 1, false).ToArray(), M3Action.ActionType.Clear, 1, 0.15f, null);
				if (slashAction != null)
				{
					slashAction.ClearType = SlotAnimation.ClearType.Radiating;
					slashAction.ClearOriginSlot = origin;
					slashAction.TriggerAnimation = "slash";
					slashAction.TriggerSound = "line_clear";
					M3Action.AddAction(this.queue, origin, M3Action.ActionType.Wait, false, M3Slot.BasicSlotType.Ammo);
				}
			}
			else if (action.Detonate == M3Action.DetonateType.TinyCrucible)
			{
				// Range 1 and width 1 give only the four orthogonal neighbours, leaving out other
				// Crucible specials. These targets score nothing, and this branch sets no trigger
				// animation or sound.
				M3Slot[] slashSlots = CrucibleSlash(origin, 1, 1, true).ToArray();
				M3Action tinySlashAction = M3Action.AddActionAtIndex(this.queue, slashSlots, M3Action.ActionType.Clear, 1, 0.15f, null);
				if (tinySlashAction != null)
				{
					foreach (M3Slot slashSlot in slashSlots)
					{
						if (slashSlot != null)
						{
							slashSlot.suppressScore = true;
						}
					}
					tinySlashAction.ClearType = SlotAnimation.ClearType.Radiating;
					tinySlashAction.ClearOriginSlot = origin;
					M3Action.AddAction(this.queue, origin, M3Action.ActionType.Wait, false, M3Slot.BasicSlotType.Ammo);
				}
			}
			else if (action.Detonate == M3Action.DetonateType.CrucibleMega)
			{
				// Two three-lane sweeps. Width 3 gives lane offsets -1..1, so the horizontal-shape
				// call clears the three columns around the origin and the vertical-shape call
				// clears the three rows. A PULSE_DURATION Wait is inserted between them.
				M3Action horizontalAction = M3Action.AddActionAtIndex(this.queue, LineClear(origin, M3Slot.Shape.Horizontal, (int)Mathf.Max(boardDimensions.x, boardDimensions.y), 3).ToArray(), M3Action.ActionType.Clear, 1, 0.15f, null);
				if (horizontalAction != null)
				{
					horizontalAction.ClearType = SlotAnimation.ClearType.Radiating;
					horizontalAction.ClearOriginSlot = origin;
					horizontalAction.TriggerAnimation = "3slash_vert";
					horizontalAction.TriggerSound = "line_clear";
					M3Action.AddActionAtIndex(this.queue, origin, M3Action.ActionType.Wait, 1, PULSE_DURATION, null);
					M3Action verticalAction = M3Action.AddActionAtIndex(this.queue, LineClear(origin, M3Slot.Shape.Vertical, (int)Mathf.Max(boardDimensions.x, boardDimensions.y), 3).ToArray(), M3Action.ActionType.Clear, 1, 0.15f, null);
					if (verticalAction != null)
					{
						verticalAction.ClearType = SlotAnimation.ClearType.Radiating;
						verticalAction.ClearOriginSlot = origin;
						verticalAction.TriggerAnimation = "3slash_horz";
						verticalAction.TriggerSound = "line_clear";
						M3Action.AddAction(this.queue, origin, M3Action.ActionType.Wait, false, M3Slot.BasicSlotType.Ammo);
					}
				}
			}
			else if (action.Detonate == M3Action.DetonateType.Explosion3x3)
			{
				// Range 1 covers the 3x3 block around the origin: up to 8 targets, since the
				// centre is excluded.
				M3Action smallExplosionAction = M3Action.AddActionAtIndex(this.queue, Explosion(origin, 1).ToArray(), M3Action.ActionType.Clear, 1, 0.15f, null);
				if (smallExplosionAction != null)
				{
					smallExplosionAction.ClearType = SlotAnimation.ClearType.Radiating;
					smallExplosionAction.ClearOriginSlot = origin;
					smallExplosionAction.TriggerAnimation = "pulse_ring_small";
					smallExplosionAction.TriggerSound = "match5_clear";
					M3Action.AddAction(this.queue, origin, M3Action.ActionType.Wait, false, M3Slot.BasicSlotType.Ammo);
				}
			}
			else if (action.Detonate == M3Action.DetonateType.Explosion5x5)
			{
				// Range 2 covers the 5x5 block: up to 24 targets.
				M3Action largeExplosionAction = M3Action.AddActionAtIndex(this.queue, Explosion(origin, 2).ToArray(), M3Action.ActionType.Clear, 1, 0.15f, null);
				if (largeExplosionAction != null)
				{
					largeExplosionAction.ClearType = SlotAnimation.ClearType.Radiating;
					largeExplosionAction.ClearOriginSlot = origin;
					largeExplosionAction.TriggerAnimation = "pulse_ring_large";
					largeExplosionAction.TriggerSound = "match5_clear";
					// Unlike the other branches, this one marks the origin as enhanced again after
					// queuing the blast.
					origin.enhanced = true;
					M3Action.AddAction(this.queue, origin, M3Action.ActionType.Wait, false, M3Slot.BasicSlotType.Ammo);
				}
			}
			else if (action.Detonate == M3Action.DetonateType.ColorPurge)
			{
				// With no bound colour, the most common basic type is chosen and written back into
				// the action, so this purge is always colour-filtered.
				if (!action.IsColorBound)
				{
					action.ColorBound = FindMostCommonBasicSlotType();
				}
				M3Action purgeAction = M3Action.AddActionAtIndex(this.queue, CacheGlobal(true, action.ColorBound).ToArray(), M3Action.ActionType.Clear, 1, 0.15f, null);
				if (purgeAction != null)
				{
					purgeAction.ClearType = SlotAnimation.ClearType.Purge;
					purgeAction.ClearOriginSlot = origin;
					M3Action.AddAction(this.queue, origin, M3Action.ActionType.Wait, false, M3Slot.BasicSlotType.Ammo);
				}
			}
			else if (action.Detonate == M3Action.DetonateType.ColorOverload)
			{
				// Uses action.ColorBound as stored, whether or not IsColorBound is set. This
				// branch queues no Clear action.
				OverloadAndDetonateBasicSlots(action.ColorBound);
				M3Action.AddAction(this.queue, origin, M3Action.ActionType.Wait, false, M3Slot.BasicSlotType.Ammo);
			}
			else if (action.Detonate == M3Action.DetonateType.ColorDoublePurge)
			{
				// Chooses on the origin slot's own isColorBound, not the action's. A bound origin
				// purges the action's colour and then becomes an unbound, enhanced Platinum tile.
				// An unbound origin purges the most common type and is left as it is.
				if (origin.isColorBound)
				{
					M3Action boundPurgeAction = M3Action.AddActionAtIndex(this.queue, CacheGlobal(true, action.ColorBound).ToArray(), M3Action.ActionType.Clear, 1, 0.15f, null);
					if (boundPurgeAction != null)
					{
						boundPurgeAction.ClearType = SlotAnimation.ClearType.Purge;
						boundPurgeAction.ClearOriginSlot = origin;
						origin.isColorBound = false;
						origin.enhanced = true;
						origin.enhancedType = M3Slot.SpecialSlotType.Platinum;
						M3Action.AddAction(this.queue, origin, M3Action.ActionType.Wait, false, M3Slot.BasicSlotType.Ammo);
					}
				}
				else
				{
					M3Action commonPurgeAction = M3Action.AddActionAtIndex(this.queue, CacheGlobal(true, FindMostCommonBasicSlotType()).ToArray(), M3Action.ActionType.Clear, 1, 0.15f, null);
					if (commonPurgeAction != null)
					{
						commonPurgeAction.ClearType = SlotAnimation.ClearType.Purge;
						commonPurgeAction.ClearOriginSlot = origin;
						M3Action.AddAction(this.queue, origin, M3Action.ActionType.Wait, false, M3Slot.BasicSlotType.Ammo);
					}
				}
			}
			else if (action.Detonate == M3Action.DetonateType.Global)
			{
				// Each slot except the origin and Ingredient, VIP or Protector specials gets its
				// own score-less Clear action followed by a GLOBAL_CLEAR_DELAY Wait. Slots are
				// taken from the global-clear order, last to first.
				M3Slot[] slotsSortedByPosition = GetSlotsSortedByPosition(new Comparison<M3Slot>(this.CompareSlotPositionsForGlobalClear));
				// Counts queued clears down from the board height. Each time the count hits zero,
				// the next clear carries a firestorm animation and the animation x moves one slot
				// left. With a height of 9, clears 1, 10, 19 and so on carry it.
				int columnCountdown = 0;
				// Start x of the firestorm animation. For a board 7 wide, Floor(3.5) = 3 gives 3 *
				// SLOT_SIZE + 45.
				float animationX = Mathf.Floor(boardDimensions.x * 0.5f) * SLOT_SIZE + 45f;
				int index = slotsSortedByPosition.Length - 1;
				while (index >= 0)
				{
					if (!(slotsSortedByPosition[index] == action.Slots[0]))
					{
						if (slotsSortedByPosition[index].Type != M3Slot.SlotType.Special || (slotsSortedByPosition[index].SpecialType != M3Slot.SpecialSlotType.Ingredient && slotsSortedByPosition[index].SpecialType != M3Slot.SpecialSlotType.VIP && slotsSortedByPosition[index].SpecialType != M3Slot.SpecialSlotType.Protector))
						{
							slotsSortedByPosition[index].suppressScore = true;
							M3Action clearAction;
							if (columnCountdown == 0)
							{
								BoardAnimation.PackedData packedData = new BoardAnimation.PackedData();
								packedData.prefix = "firestorm";
								packedData.location = new Vector2(animationX, 0f);
								columnCountdown = (int)boardDimensions.y;
								animationX -= SLOT_SIZE;
								clearAction = M3Action.AddActionAtIndex(this.queue, slotsSortedByPosition[index], M3Action.ActionType.Clear, 1, 0.15f, packedData);
							}
							else
							{
								clearAction = M3Action.AddActionAtIndex(this.queue, slotsSortedByPosition[index], M3Action.ActionType.Clear, 1, 0.15f, null);
							}
							if (clearAction != null)
							{
								// An empty sound means the individual clears play no trigger
								// sound.
								clearAction.TriggerSound = string.Empty;
								M3Action.AddActionAtIndex(this.queue, slotsSortedByPosition[index], M3Action.ActionType.Wait, 1, GLOBAL_CLEAR_DELAY, null);
								// Decremented only when a clear was actually queued, so rejected
								// slots don't shift the animation spacing.
								columnCountdown--;
							}
						}
					}
					index--;
				}
				M3Action.AddAction(this.queue, origin, M3Action.ActionType.Wait, false, M3Slot.BasicSlotType.Ammo);
			}
		}
	}
	
    /// <summary>
    /// Coroutine that clears the minTurnDelay flag after delay seconds; the flag stays set until
    /// then.
    /// </summary>
    private IEnumerator MinimumTurnDelay (float delay)
    {
        yield return new WaitForSeconds(delay);
        minTurnDelay = false;
    }

	/// <summary>
	/// Collects slots along a line through matchSlot, matchSlot excluded. Offsets run -range..range
	/// along the line and -(width-1)/2..(width-1)/2 across it. Integer division means width 1 or 2
	/// gives one lane and width 3 gives three. A slot is kept if it is interactable, has an Ice or
	/// Brush joint tile, is a conflict tile or is imprisoned, and is not indestructible; Contains
	/// prevents duplicates.
	/// </summary>
	private BetterList<M3Slot> LineClear(M3Slot matchSlot, M3Slot.Shape shape, int range, int width)
	{
		BetterList<M3Slot> targets = new BetterList<M3Slot>();
		Vector2 slotBoardPosition = GetSlotBoardPosition(matchSlot);
		if (shape == M3Slot.Shape.Horizontal)
		{
			// Horizontal shape: range goes into the offset's y component and width into x.
			for (int i = -range; i <= range; i++)
			{
				for (int j = -((width - 1) / 2); j <= (width - 1) / 2; j++)
				{
					if (j != 0 || i != 0)
					{
						M3Slot slot = FindAdjacentSlot(matchSlot, new Vector3(j, i, 0f));
						// Called for every offset, before the null test and before the target
						// filter.
						NpcBrushClear(slot);
						if (!(slot == null))
						{
							bool interactable = slot.Interactable;
							bool hasJointTile = BoardOverlayer.Main.HasJointTile(slot, new AttachTile.Type[] { AttachTile.Type.Ice, AttachTile.Type.Brush });
							bool isConflict = slot.Type == M3Slot.SlotType.Conflict;
							bool isImprisoned = slot.AfflictionStatus == M3Slot.Affliction.Imprisoned;
							if ((interactable || hasJointTile || isConflict || isImprisoned) && !targets.Contains(slot))
							{
								if (!slot.Indestructible)
								{
									targets.Add(slot);
								}
							}
						}
					}
				}
			}
		}
		else
		{
			// Any other shape: range goes into x and width into y.
			for (int k = -range; k <= range; k++)
			{
				for (int l = -((width - 1) / 2); l <= (width - 1) / 2; l++)
				{
					if (l != 0 || k != 0)
					{
						M3Slot slot = FindAdjacentSlot(matchSlot, new Vector3(k, l, 0f));
						NpcBrushClear(slot);
						if (!(slot == null))
						{
							bool interactable = slot.Interactable;
							bool hasJointTile = BoardOverlayer.Main.HasJointTile(slot, new AttachTile.Type[] { AttachTile.Type.Ice, AttachTile.Type.Brush });
							bool isConflict = slot.Type == M3Slot.SlotType.Conflict;
							bool isImprisoned = slot.AfflictionStatus == M3Slot.Affliction.Imprisoned;
							if ((interactable || hasJointTile || isConflict || isImprisoned) && !targets.Contains(slot))
							{
								if (!slot.Indestructible)
								{
									targets.Add(slot);
								}
							}
						}
					}
				}
			}
		}
		return targets;
	}

	/// <summary>
	/// Builds a plus-shaped target set. The first pass walks offsets along y and the second along
	/// x, both with the same range and lane width; range 1 and width 1 give the four orthogonal
	/// neighbours. When ignorePartyZombies is true, Crucible specials are left out. Otherwise the
	/// filter matches LineClear, and Contains stops a slot found by both passes from being added
	/// twice.
	/// </summary>
	private BetterList<M3Slot> CrucibleSlash(M3Slot matchSlot, int range, int width, bool ignorePartyZombies = false)
	{
		BetterList<M3Slot> targets = new BetterList<M3Slot>();
		for (int i = -range; i <= range; i++)
		{
			for (int j = -((width - 1) / 2); j <= (width - 1) / 2; j++)
			{
				if (j != 0 || i != 0)
				{
					M3Slot slot = FindAdjacentSlot(matchSlot, new Vector3(j, i, 0f));
					NpcBrushClear(slot);
					if (!(slot == null))
					{
						bool interactable = slot.Interactable;
						bool hasJointTile = BoardOverlayer.Main.HasJointTile(slot, new AttachTile.Type[] { AttachTile.Type.Ice, AttachTile.Type.Brush });
						bool isConflict = slot.Type == M3Slot.SlotType.Conflict;
						bool isImprisoned = slot.AfflictionStatus == M3Slot.Affliction.Imprisoned;
						if ((interactable || hasJointTile || isConflict || isImprisoned) && !targets.Contains(slot) && !slot.Indestructible && (!ignorePartyZombies || (!(slot.Type == M3Slot.SlotType.Special)|| slot.SpecialType != M3Slot.SpecialSlotType.Crucible)))
						{
							targets.Add(slot);
						}
					}
				}
			}
		}
		for (int k = -range; k <= range; k++)
		{
			for (int l = -((width - 1) / 2); l <= (width - 1) / 2; l++)
			{
				if (l != 0 || k != 0)
				{
					M3Slot slot = FindAdjacentSlot(matchSlot, new Vector3(k, l, 0f));
					NpcBrushClear(slot);
					if (!(slot == null))
					{
						bool interactable = slot.Interactable;
						bool hasJointTile = BoardOverlayer.Main.HasJointTile(slot, new AttachTile.Type[] { AttachTile.Type.Ice, AttachTile.Type.Brush });
						bool isConflict = slot.Type == M3Slot.SlotType.Conflict;
						bool isImprisoned = slot.AfflictionStatus == M3Slot.Affliction.Imprisoned;
						if ((interactable || hasJointTile || isConflict || isImprisoned) && !targets.Contains(slot) && !slot.Indestructible && (!ignorePartyZombies || (!(slot.Type == M3Slot.SlotType.Special)|| slot.SpecialType != M3Slot.SpecialSlotType.Crucible)))
						{
							targets.Add(slot);
						}
					}
				}
			}
		}
		return targets;
	}

	/// <summary>
	/// Square blast over every offset whose x and y are both within range, minus the centre. Range
	/// 1 gives up to 8 slots and range 2 up to 24, filtered as in LineClear.
	/// </summary>
	private BetterList<M3Slot> Explosion(M3Slot matchSlot, int range)
	{
		BetterList<M3Slot> targets = new BetterList<M3Slot>();
		for (int i = -range; i <= range; i++)
		{
			for (int j = -range; j <= range; j++)
			{
				if (j != 0 || i != 0)
				{
					M3Slot slot = FindAdjacentSlot(matchSlot, new Vector3(i, j, 0f));
					NpcBrushClear(slot);
					if (!(slot == null))
					{
						bool interactable = slot.Interactable;
						bool hasJointTile = BoardOverlayer.Main.HasJointTile(slot, new AttachTile.Type[] { AttachTile.Type.Ice, AttachTile.Type.Brush });
						bool isConflict = slot.Type == M3Slot.SlotType.Conflict;
						bool isImprisoned = slot.AfflictionStatus == M3Slot.Affliction.Imprisoned;
						if ((interactable || hasJointTile || isConflict || isImprisoned) && !targets.Contains(slot) && !slot.Indestructible)
						{
							targets.Add(slot);
						}
					}
				}
			}
		}
		return targets;
	}

	/// <summary>
	/// Gathers the coloured slots of one basic type in row-major order over the position-sorted
	/// array. Without a bound colour, the type comes from RandomAvailableType. The index i * width
	/// + j expects the sorted array to hold at least width * height slots.
	/// </summary>
	private BetterList<M3Slot> CacheChain(M3Slot matchSlot, bool isColorBound, M3Slot.BasicSlotType colorBound)
	{
		BetterList<M3Slot> targets = new BetterList<M3Slot>();
		M3Slot.BasicSlotType basicSlotType = M3Slot.BasicSlotType.Ammo;
		if (isColorBound)
		{
			basicSlotType = colorBound;
		}
		else
		{
			basicSlotType = M3Board.Main.RandomAvailableType();
		}
		M3Slot[] slotsSortedByPosition = GetSlotsSortedByPosition();
		for (int i = 0; i < (int)boardDimensions.y; i++)
		{
			for (int j = 0; j < (int)boardDimensions.x; j++)
			{
				int index = i * (int)boardDimensions.x + j;
				bool interactable = slotsSortedByPosition[index].Interactable;
				bool hasJointTile = BoardOverlayer.Main.HasJointTile(slotsSortedByPosition[index], new AttachTile.Type[] { AttachTile.Type.Ice, AttachTile.Type.Brush });
				bool isConflict = slotsSortedByPosition[index].Type == M3Slot.SlotType.Conflict;
				bool isImprisoned = slotsSortedByPosition[index].AfflictionStatus == M3Slot.Affliction.Imprisoned;
				if ((interactable || hasJointTile || isConflict || isImprisoned) && !targets.Contains(slotsSortedByPosition[index]) && slotsSortedByPosition[index].Coloured && slotsSortedByPosition[index].BasicType == basicSlotType)
				{
					targets.Add(slotsSortedByPosition[index]);
				}
			}
		}
		return targets;
	}

	/// <summary>
	/// Walks all active slots in the global-clear order, keeping those that pass the
	/// LineClear-style filter and are not indestructible. The colour test applies only when
	/// isColorBound is true; otherwise every qualifying slot is returned.
	/// </summary>
	private BetterList<M3Slot> CacheGlobal(bool isColorBound, M3Slot.BasicSlotType colorBound)
	{
		BetterList<M3Slot> targets = new BetterList<M3Slot>();
		M3Slot[] slotsSortedByPosition = GetSlotsSortedByPosition(new Comparison<M3Slot>(this.CompareSlotPositionsForGlobalClear));
		for (int i = 0; i < slotsSortedByPosition.Length; i++)
		{
			M3Slot slot = slotsSortedByPosition[i];
			if (slot.Active)
			{
				bool interactable = slot.Interactable;
				bool hasJointTile = BoardOverlayer.Main.HasJointTile(slot, new AttachTile.Type[] { AttachTile.Type.Ice, AttachTile.Type.Brush });
				bool isConflict = slot.Type == M3Slot.SlotType.Conflict;
				bool isImprisoned = slot.AfflictionStatus == M3Slot.Affliction.Imprisoned;
				if ((interactable || hasJointTile || isConflict || isImprisoned) && !targets.Contains(slot) && !slot.Indestructible && (!isColorBound || (slot.Coloured && slot.BasicType == colorBound)))
				{
					targets.Add(slot);
				}
			}
		}
		return targets;
	}

    /// <summary>
    /// Turns up to numBonusTiles random slots into specials of the given type. Candidates are
    /// active Basic slots with no Ice or Prison joint tile, gathered in row-major order.
    /// </summary>
    public void CreateSpecialTiles(M3Slot.SpecialSlotType type, int numBonusTiles, bool isPowerup = false, int tutorialStep = 1)
    {
        BetterList<M3Slot> candidates = new BetterList<M3Slot>();
        M3Slot[] slotsSortedByPosition = GetSlotsSortedByPosition();
        for (int j = 0; j < (int)boardDimensions.y; j++)
        {
            for (int i = 0; i < (int)boardDimensions.x; i++)
            {
                int index = j * (int)boardDimensions.x + i;
                if (slotsSortedByPosition[index].Type == M3Slot.SlotType.Basic && slotsSortedByPosition[index].Active && !BoardOverlayer.Main.HasJointTile(slotsSortedByPosition[index], new AttachTile.Type[] { AttachTile.Type.Ice }) && !BoardOverlayer.Main.HasJointTile(slotsSortedByPosition[index], new AttachTile.Type[] { AttachTile.Type.Prison }))
                {
                    candidates.Add(slotsSortedByPosition[index]);
                }
            }
        }
        for (int i = 0; i < numBonusTiles; i++)
        {
            int attempts = 0;

            // In a tutorial, the first candidate marked for tutorialStep is converted directly and
            // the method returns, so only that tile is created. If no candidate matches, random
            // placement follows.
            if (tutorial != null)
            {
                foreach (M3Slot candidate in candidates)
                {
                    if (candidate.TutorialTile && candidate.TutorialStep == tutorialStep)
                    {
                        candidate.Type = M3Slot.SlotType.Special;
                        candidate.SpecialType = type;

                        if (candidate.SpecialType == M3Slot.SpecialSlotType.Super)
                        {
                            candidate.GoldType = (UnityEngine.Random.Range(0, 2) == 1 ? M3Slot.Shape.Horizontal : M3Slot.Shape.Vertical);
                        }

                        if (candidate.SpecialType == M3Slot.SpecialSlotType.Platinum)
                            candidate.Immune = 1;

                        TweenScale scale = UITweener.Begin<TweenScale>(candidate.gameObject, 1f);
                        scale.method = UITweener.Method.EaseInOut;
                        scale.delay = 0f;
                        scale.from = new Vector3(2, 2, 1);
                        scale.to = M3Slot.SLOT_SCALE;
                        scale.style = UITweener.Style.Once;
                        return;
                    }
                }
            }

            // At most 51 random draws per tile, because the post-increment tests the values 0
            // through 50. If every draw is rejected, no tile is placed for this round.
            while (attempts++ <= 50)
            {
                if (candidates.size == 0)
                    break;

                M3Slot slot = candidates[UnityEngine.Random.Range(0, candidates.size)];
                

                // cancel spawning in prison (but try anything last just in case something goes horribly wrong
                if (slot.Type == M3Slot.SlotType.Special || slot.Type == M3Slot.SlotType.Conflict || BoardOverlayer.Main.HasJointTile(slot, new AttachTile.Type[] { AttachTile.Type.Prison }) && attempts < 50)
                {
                    continue;
                }

                // Grenade and bodyguard powerups show an indicator first and spawn the tile in its
                // callback. slot is declared inside the loop, so each callback captures its own
                // slot.
                if (isPowerup && type == M3Slot.SpecialSlotType.Super)
                {
                    BoardIndicatorLayer.Main.DisplayGrenadePowerup(slot,
                        () =>
                        {
                            SpawnSpecialTile(type, slot);
                        }
                    );
                }
                else if (isPowerup && type == M3Slot.SpecialSlotType.Protector)
                {
                    BoardIndicatorLayer.Main.DisplayBodyguardPowerup(slot,
                        () =>
                        {
                            SpawnSpecialTile(type, slot);
                        }
                    );
                }
                else
                {
                    SpawnSpecialTile(type, slot);
                }
                // Removed at once, even when the spawn is deferred, so a later round can't pick
                // the same slot.
                candidates.Remove(slot);
                break;
            }
        }
    }

    /// <summary>
    /// Converts slot to the given special type with a one-second scale tween from double size.
    /// Super gets a random line shape, since Random.Range(0, 2) returns 0 or 1. Platinum gets
    /// Immune = 1, and Protector runs its action half a second later.
    /// </summary>
    void SpawnSpecialTile(M3Slot.SpecialSlotType type, M3Slot slot)
    {
        slot.Type = M3Slot.SlotType.Special;
        slot.SpecialType = type;

        if (slot.SpecialType == M3Slot.SpecialSlotType.Super)
        {
            slot.GoldType = (UnityEngine.Random.Range(0, 2) == 1 ? M3Slot.Shape.Horizontal : M3Slot.Shape.Vertical);
        }
        if (slot.SpecialType == M3Slot.SpecialSlotType.Platinum)
            slot.Immune = 1;

        TweenScale scale = UITweener.Begin<TweenScale>(slot.gameObject, 1f);
        scale.method = UITweener.Method.EaseInOut;
        scale.delay = 0f;
        scale.from = new Vector3(2, 2, 1);
        scale.to = M3Slot.SLOT_SCALE;
        scale.style = UITweener.Style.Once;

        if (type == M3Slot.SpecialSlotType.Protector)
        {
            StartCoroutine(DelayedProtectorAction(slot));
        }
    }
    IEnumerator DelayedProtectorAction(M3Slot slot)
    {
        yield return new WaitForSeconds(.5f);
        ProtectorsAction(slot, 255f);
    }
    /// <summary>
    /// Picks random slots until numWounds interactable ones have become Wound conflicts.
    /// Non-interactable picks are retried and don't count. A numWounds of zero or less does
    /// nothing.
    /// </summary>
    public void CreateWounds(int numWounds)
    {
        M3Slot[] slotsSortedByPosition = GetSlotsSortedByPosition();
        while (numWounds > 0)
        {
            M3Slot slot = slotsSortedByPosition[UnityEngine.Random.Range(0, slotsSortedByPosition.Length)];
            if (slot.Interactable)
            {
                slot.Type = M3Slot.SlotType.Conflict;
                slot.ConflictType = M3Slot.ConflictSlotType.Wound;
                numWounds--;
            }
            // The level fails as soon as no candidate slots remain, checked after every attempt, and
            // no more wounds are placed.
            if (GetCandidateSlots().size == 0)
            {
                if (ObjectiveController.Main != null)
                    ObjectiveController.Main.FailLevel(false);
                break;
            }
        }
    }
    /// <summary>
    /// Turns every Wound conflict into Bleed. The loop takes its bound from the sorted array's
    /// length but reads the slots field by index.
    /// </summary>
    public void UpgradeWounds()
    {
        M3Slot[] slotsSortedByPosition = GetSlotsSortedByPosition();
        for (int i = 0; i < slotsSortedByPosition.Length; i++)
            if (slots[i].Type == M3Slot.SlotType.Conflict && slots[i].ConflictType == M3Slot.ConflictSlotType.Wound)
                slots[i].ConflictType = M3Slot.ConflictSlotType.Bleed;
    }


    /// <summary>
    /// Spreads conflict tiles of the given type. Hosts are the matching tiles present at the start,
    /// and each cycle tries one random host, repeats allowed. Tiles converted during the cycles
    /// don't become hosts until the next call. With no hosts, the method returns before the failure
    /// check.
    /// </summary>
    public void PropagateConflictTile(M3Slot.ConflictSlotType type, int cycles = 1)
    {
        M3Slot[] slotsSortedByPosition = GetSlotsSortedByPosition();
        BetterList<M3Slot> hosts = new BetterList<M3Slot>();
        for (int i = 0; i < slotsSortedByPosition.Length; i++)
        {
            if (slotsSortedByPosition[i].Type == M3Slot.SlotType.Conflict && slotsSortedByPosition[i].ConflictType == type)
            {
                hosts.Add(slotsSortedByPosition[i]);
            }
        }
        if (hosts.size == 0)
        {
            return;
        }
        for (int j = 0; j < cycles; j++)
        {
            this.AttemptPropagation(hosts[UnityEngine.Random.Range(0, hosts.size)], type);
        }
        if (GetCandidateSlots().size == 0 && ObjectiveController.Main != null)
        {
            ObjectiveController.Main.FailLevel(false);
        }
    }
    /// <summary>
    /// Picks one of four directions with equal odds, since Random.Range(0, 4) returns 0..3. Nothing
    /// happens off the board or on a slot that isn't NonEmpty. Otherwise the target is overwritten,
    /// even if it is already a conflict tile.
    /// </summary>
    private void AttemptPropagation(M3Slot host, M3Slot.ConflictSlotType conflictType)
    {
        int index = UnityEngine.Random.Range(0, 4);
        M3Slot target;
        if (index == 0)
        {
            target = FindAdjacentSlot(host, Vector3.up);
        }
        else if (index == 1)
        {
            target = FindAdjacentSlot(host, Vector3.down);
        }
        else if (index == 2)
        {
            target = FindAdjacentSlot(host, Vector3.right);
        }
        else
        {
            target = FindAdjacentSlot(host, Vector3.left);
        }
        if (target == null || !target.NonEmpty)
        {
            return;
        }
        target.Type = M3Slot.SlotType.Conflict;
        target.ConflictType = conflictType;
    }
    public void MoveZombies()
    {
        StartCoroutine(MoveZombiesCoroutine());
    }
    /// <summary>
    /// Snapshots the active zombie slots, then moves them one at a time, each only after board
    /// animations finish. After the moves, the slot-refresh check starts without being awaited, one
    /// frame passes, and animations are awaited again.
    /// </summary>
    private IEnumerator MoveZombiesCoroutine()
    {
        M3Slot[] sortedSlots = GetSlotsSortedByPosition();
        BetterList<M3Slot> zombies = new BetterList<M3Slot>();
        for (int i = 0; i < sortedSlots.Length; i++)
        {
            if ( sortedSlots[i].Active && sortedSlots[i].Type == M3Slot.SlotType.Conflict && sortedSlots[i].ConflictType == M3Slot.ConflictSlotType.Zombie)
            {
                zombies.Add(sortedSlots[i]);
            }
        }
        if (zombies.size > 0)
        {
            AudioController.Main.PlaySound("zombie_growl", false);
            foreach (M3Slot zombie in zombies)
            {
                while (ShouldWaitForAnimations())
                {
                    yield return new WaitForEndOfFrame();
                }
                AttemptZombieMove(zombie);
            }
            StartCoroutine(CheckForSlotRefreshing());
            yield return new WaitForEndOfFrame();
            while (ShouldWaitForAnimations())
            {
                yield return new WaitForEndOfFrame();
            }
            // Fire zombies aged 3 or more are cleared and deactivated. Board clears then run with
            // mWaitingForInput false, and it is set back to true once they finish.
            var deadFireZombies = new BetterList<M3Slot>();
            foreach (M3Slot zombie in zombies)
            {
                if (zombie.ZombieType == HordeSpawnTile.ZombieType.Fire && zombie.FireZombieAge >= 3)
                    deadFireZombies.Add(zombie);
            }
            if (deadFireZombies.size > 0)
            {
                foreach (M3Slot deadZombie in deadFireZombies)
                {
                    AnimateSlotClear(deadZombie, 0f);
                    deadZombie.Deactivate(0f);
                }
                mWaitingForInput = false;
                yield return StartCoroutine(PerformAllBoardClears(null, null, 1, null));
                mWaitingForInput = true;
            }
        }
        yield break;
    }
}
