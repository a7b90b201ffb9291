using UnityEngine;

/// <summary>
/// A spot where a horde wave puts a zombie on the board, and the kinds of zombie there are.
/// </summary>
public class HordeSpawnTile : MonoBehaviour
{
	public enum ZombieType
	{
		Walker,
		Limping,
		Armored,
		Fire,
		Frost
	}

	public ZombieType zombieType = ZombieType.Walker;
}
