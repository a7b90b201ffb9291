/*
 * Holds editor-set data for one crisis card: its type, the linked chain and spawn cards, horde
 * stats, spawn rules for ingredients, bonuses and caches, and the objective settings.
 */
using UnityEngine;

[ExecuteInEditMode]
public class CrisisCard:MonoBehaviour {

	public enum CardType { Collect, EnemySpawn, Horde, Bleed, Fire, Fortify, HordePieceSpawn, HordePiece }

	[System.Serializable]
	public class ResourcePair {
		/// <summary>
		/// Each pair sets one slot type and the count needed for it, defaulting to water and 10.
		/// </summary>
		public M3Slot.BasicSlotType ResourceType = M3Slot.BasicSlotType.Water;
		public int ResourceGoal = 10;
	}

	public CardType Type;
	public string CardName = string.Empty;
	public string Description = string.Empty;
	public bool Persistent;
	public CrisisCard ChainCard;
	public CrisisCard SpawnCard;
	public bool Endless;
	
	public UnityEngine.GameObject BrushTemplate;
	public UnityEngine.GameObject HordeTemplate;
	
	public int SpawnRate = 10;
	public int Lives = 10;
	public int Damage = 6;
	public int AttackSpeed = 5;
	
	public int Rank = 1;
	public int Cycles = 3;
	
	// Ingredient Rules
	public int IngredientCap = 2;
	public float IngredientSpawnChance = 20.0f;
	// Bonus Rules
	public int TimedBonusCap = 4;
	public float TimedBonusChance = 10.0f;
	// Supply Rules
	public int CacheCap = 2;
	public float CacheSpawnChance = 20.0f;

	/// <summary>
	/// The objective fields default to a score objective, with turn and time limits preset to -1.
	/// </summary>
	public Objective.Type Objective_Type = Objective.Type.Score;
	public int Objective_ResourceGoal;
	public ResourcePair[] Objective_ResourcePairs;
	public int Objective_TurnLimit = -1;
	public int Objective_TimeLimit = -1;
}
