/// <summary>
/// One step of the board's action queue: clear some slots, detonate a special, or wait. The board
/// runs the queue front to back; the action at index 0 is the one running, so index 1 is "next".
/// </summary>
public class M3Action
{
	public enum ActionType
	{
		Clear,
		Trigger,
		Wait
	}

	public enum DetonateType
	{
		None,
		Line,
		Crucible,
		TinyCrucible,
		CrucibleMega,
		Explosion3x3,
		Explosion5x5,
		ColorPurge,
		ColorOverload,
		ColorDoublePurge,
		Global
	}

	public ActionType AType;
	public M3Slot[] Slots = new M3Slot[0];
	public DetonateType Detonate = DetonateType.None;
	public bool IsColorBound;
	public M3Slot.BasicSlotType ColorBound;
	public M3Slot ClearOriginSlot;
	public SlotAnimation.ClearType ClearType = SlotAnimation.ClearType.Normal;
	public string TriggerAnimation = string.Empty;
	public string TriggerSound;
	public BoardAnimation.PackedData AnimationData;
	/// <summary>Seconds the queue waits after running this action.</summary>
	public float Duration;

	public const float DEFAULT_WAIT = 0.1f;

	/// <summary>
	/// Appends an action for one slot. A Trigger takes the slot's own detonation.
	/// </summary>
	public static M3Action AddAction(BetterList<M3Action> queue, M3Slot slot, ActionType type, bool isColorBound, M3Slot.BasicSlotType colorBound)
	{
		if (slot == null)
		{
			return null;
		}
		M3Action action = Create(new M3Slot[] { slot }, type, type == ActionType.Wait ? DEFAULT_WAIT : 0f, null);
		action.IsColorBound = isColorBound;
		action.ColorBound = colorBound;
		if (type == ActionType.Trigger)
		{
			action.Detonate = slot.Detonation;
		}
		queue.Add(action);
		return action;
	}

	public static M3Action AddActionAtIndex(BetterList<M3Action> queue, M3Slot slot, ActionType type, int index, float duration, BoardAnimation.PackedData animationData)
	{
		if (slot == null)
		{
			return null;
		}
		return AddActionAtIndex(queue, new M3Slot[] { slot }, type, index, duration, animationData);
	}

	/// <summary>
	/// Inserts an action at index (clamped to the queue). Returns null, adding nothing, when there
	/// are no slots.
	/// </summary>
	public static M3Action AddActionAtIndex(BetterList<M3Action> queue, M3Slot[] slots, ActionType type, int index, float duration, BoardAnimation.PackedData animationData)
	{
		if (slots == null || slots.Length == 0)
		{
			return null;
		}
		M3Action action = Create(slots, type, duration, animationData);
		if (index >= queue.size)
		{
			queue.Add(action);
		}
		else
		{
			// Added at the end, then moved down to index.
			int at = index < 0 ? 0 : index;
			queue.Add(action);
			for (int i = queue.size - 1; i > at; i--)
			{
				queue.buffer[i] = queue.buffer[i - 1];
			}
			queue.buffer[at] = action;
		}
		return action;
	}

	static M3Action Create(M3Slot[] slots, ActionType type, float duration, BoardAnimation.PackedData animationData)
	{
		M3Action action = new M3Action();
		action.AType = type;
		action.Slots = slots;
		action.Duration = duration;
		action.AnimationData = animationData;
		return action;
	}
}
