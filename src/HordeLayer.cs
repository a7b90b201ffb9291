using UnityEngine;

/// <summary>
/// Brings the horde onto the board: each wave puts a zombie of each spawn tile's kind on the slot
/// under that tile. The spawn tiles sit in the level's puzzle, placed over the board like the
/// board's own slots; a tile over anything but a plain gem waits for the next wave.
/// </summary>
public class HordeLayer : MonoBehaviour
{
	static HordeLayer main = null;

	public static HordeLayer Main
	{
		get { return main; }
	}

	void Awake()
	{
		main = this;
	}

	public void SpawnHordeWave()
	{
		bool spawned = false;
		foreach (HordeSpawnTile tile in Puzzle.Main.GetComponentsInChildren<HordeSpawnTile>(true))
		{
			M3Slot slot = M3Board.Main.FindSlotAtPosition(tile.transform.localPosition);
			if (slot == null || !slot.Active || slot.Type != M3Slot.SlotType.Basic)
			{
				continue;
			}
			slot.timeBonus = false;
			slot.SpecialType = M3Slot.SpecialSlotType.None;
			slot.ConflictType = M3Slot.ConflictSlotType.Zombie;
			slot.ZombieType = tile.zombieType;
			slot.FireZombieAge = 0;
			slot.Type = M3Slot.SlotType.Conflict;
			spawned = true;
		}
		if (spawned)
		{
			AudioController.Main.PlaySound("zombie_growl");
		}
	}
}
