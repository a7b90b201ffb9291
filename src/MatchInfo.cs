/// <summary>
/// One group of matched slots: a line of 3+, or lines joined into an L or T. specialSlot, when
/// set, is the slot that turns into specialType instead of being cleared (None there is the
/// line special of a line of four).
/// </summary>
public class MatchInfo
{
	public BetterList<M3Slot> slots = new BetterList<M3Slot>();
	public M3Slot specialSlot;
	public M3Slot.SpecialSlotType specialType = M3Slot.SpecialSlotType.None;
	public M3Slot.Shape shape = M3Slot.Shape.Horizontal;
}
