/// <summary>
/// A possible move: candidateSlot swapped next to otherSlots makes a match. Two candidates are equal
/// when they hold the same slots.
/// </summary>
public class CandidateMatch
{
	public M3Slot candidateSlot;
	public M3Slot[] otherSlots;

	public CandidateMatch(M3Slot candidate, M3Slot[] others)
	{
		candidateSlot = candidate;
		otherSlots = others ?? new M3Slot[0];
	}

	bool Holds(M3Slot slot)
	{
		if (slot == candidateSlot)
		{
			return true;
		}
		foreach (M3Slot other in otherSlots)
		{
			if (other == slot)
			{
				return true;
			}
		}
		return false;
	}

	public override bool Equals(object obj)
	{
		CandidateMatch other = obj as CandidateMatch;
		if (other == null || other.otherSlots.Length != otherSlots.Length)
		{
			return false;
		}
		if (!Holds(other.candidateSlot))
		{
			return false;
		}
		foreach (M3Slot slot in other.otherSlots)
		{
			if (!Holds(slot))
			{
				return false;
			}
		}
		return true;
	}

	public override int GetHashCode()
	{
		int hash = candidateSlot != null ? candidateSlot.GetHashCode() : 0;
		foreach (M3Slot slot in otherSlots)
		{
			hash ^= slot != null ? slot.GetHashCode() : 0;
		}
		return hash;
	}
}
