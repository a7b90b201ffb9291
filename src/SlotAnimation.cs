using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// What one board animation works on: the slots, and the extra data of its kind (fall paths, the
/// origin of a purge, vault targets, water sources).
/// </summary>
public class SlotAnimation
{
	public enum ClearType
	{
		Normal,
		Radiating,
		Purge
	}

	public M3Slot[] slots = new M3Slot[0];
	public M3Slot clearOriginSlot;
	public Vector3[][] collapsePositions = new Vector3[0][];
	public BetterList<M3Slot> igniteSlots = new BetterList<M3Slot>();
	public bool invertRefresh;
	public Dictionary<M3Slot, BetterList<M3Slot>> vaultDisperseSlots = new Dictionary<M3Slot, BetterList<M3Slot>>();
	public BetterList<M3Slot> waterSlots = new BetterList<M3Slot>();
}
