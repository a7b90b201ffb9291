using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using UnityEngine;
using Random = UnityEngine.Random;

/// <summary>
/// The board's state and turn: the slots laid out from Puzzle.Main, input, matching, the action
/// queue that clears, the collapse and refill, cascades, hints and the reshuffle, and the hazards
/// (zombies, fire, vaults, bosses, protectors) that the objective controller drives.
/// Cells are (column, row) with row 0 at the top; Vector3.up points at the row above.
/// </summary>
public partial class M3Board : MonoBehaviour
{
	public enum PowerUp
	{
		None,
		Hammer,
		Grenade,
		Bodyguard
	}

	/// <summary>
	/// Spawn rules for refills, set by the objective controller from the card (chances 0..1).
	/// </summary>
	public class IngredientSpawnModifier
	{
		public float IngredientSpawnChance;
		public int IngredientCap;
		public float TimeBonusChance;
		public int TimeBonusCap;
		public float CacheSpawnChance;
		public int CacheCap;
	}

	public const float SLOT_SIZE = 90f;
	public const float SWAP_TWEEN_DURATION = 0.2f;
	public const float REFRESH_TWEEN_DURATION = 0.3f;
	public const float PULSE_DURATION = 0.5f;
	public const float PURGE_TWEEN_STAGGER = 0.03f;
	public const float GLOBAL_CLEAR_DELAY = 0.02f;
	public const float MIN_COLLAPSE_SPEED = 900f;
	public const float MAX_COLLAPSE_SPEED = 1800f;
	public const float COLLAPSE_THRESHOLD = 6f * SLOT_SIZE;
	public const float COLLAPSE_BOUNCE_SPEED = 450f;
	public const float HINT_DELAY = 5f;
	public const float MIN_TURN_DELAY = 0.25f;
	public const int BOSS_ATTACK_INTERVAL = 3;
	public const int BOSS_ATTACK_TARGETS = 3;

	private static M3Board main;

	public M3Slot[] slots = new M3Slot[0];
	public Vector2 boardDimensions = Vector2.zero;
	public BetterList<M3Action> queue = new BetterList<M3Action>();
	public TutorialInfo tutorial;
	public IngredientSpawnModifier ingredientSpawnMod = new IngredientSpawnModifier();
	/// <summary>Basic types that refills use, indexed by BasicSlotType.</summary>
	public bool[] availableTileSet = new bool[6];

	private BetterList<M3Slot.BasicSlotType> availableSlotType = new BetterList<M3Slot.BasicSlotType>();
	private M3Slot[] mGrid = new M3Slot[0];
	private bool mLaidOut;
	private int animationWaitCounter;
	private int mClearDepth;
	private bool bonusCascading;
	private BetterList<CandidateMatch> currentCandidates = new BetterList<CandidateMatch>();
	private BetterList<M3Slot> currentHintSlots;
	private DateTime lastSlotInputTime = DateTime.Now;
	private DateTime mSeenInputTime;
	private float mIdleSince;
	private bool mNeedsMoveCheck = true;
	private bool minTurnDelay;
	private PowerUp mPowerUpMode = PowerUp.None;
	private int mSpawnFireInterval = -1;
	private int mTurnCount;
	private bool mBloodCleared;
	private int mPauseCount;
	private bool mWasPaused;
	private bool mUnpauseOnFirstMove = true;
	private bool mWaitingForInput;
	private GameObject mBackTiles;

	public static M3Board Main
	{
		get { return main; }
	}

	public M3Slot[] Slots
	{
		get { EnsureLayout(); return slots; }
	}

	public int TurnCount
	{
		get { return mTurnCount; }
	}

	/// <summary>How many times the level was paused.</summary>
	public int PauseCount
	{
		get { return mPauseCount; }
	}

	public PowerUp PowerUpMode
	{
		get { return mPowerUpMode; }
		set { mPowerUpMode = value; }
	}

	public bool BonusCascading
	{
		get { return bonusCascading; }
		set { bonusCascading = value; }
	}

	public bool WaitingForInput
	{
		get { return mWaitingForInput; }
	}

	#region Life cycle

	void Awake()
	{
		main = this;
		if (BoardOverlayer.Main == null || BoardOverlayer.Main.gameObject == null)
		{
			AddLayer<BoardOverlayer>("Overlay");
		}
		if (BoardIndicatorLayer.Main == null || BoardIndicatorLayer.Main.gameObject == null)
		{
			AddLayer<BoardIndicatorLayer>("Indicators");
		}
		if (BoardAnimationController.Main == null || BoardAnimationController.Main.gameObject == null)
		{
			AddLayer<BoardAnimationController>("BoardAnimations");
		}
		// The level being played comes in with the board.
		if (Puzzle.Main == null)
		{
			Puzzle.Open();
		}
		EnsureLayout();
	}

	void OnDestroy()
	{
		if (main == this)
		{
			main = null;
		}
	}

	T AddLayer<T>(string name) where T : Component
	{
		GameObject go = new GameObject(name);
		go.transform.parent = transform;
		go.transform.localPosition = Vector3.zero;
		go.transform.localScale = Vector3.one;
		return go.AddComponent<T>();
	}

	void Start()
	{
		EnsureLayout();
		mWaitingForInput = true;
		mIdleSince = Time.time;
	}

	void Update()
	{
		EnsureLayout();
		if (!mLaidOut)
		{
			return;
		}
		if (ObjectiveController.Main != null)
		{
			bool paused = ObjectiveController.Main.Paused;
			if (paused && !mWasPaused && !mUnpauseOnFirstMove)
			{
				mPauseCount++;
			}
			mWasPaused = paused;
		}
		// Input time is wall-clock; idle time is measured in game time from the last input seen.
		if (lastSlotInputTime != mSeenInputTime)
		{
			mSeenInputTime = lastSlotInputTime;
			mIdleSince = Time.time;
		}
		if (mWaitingForInput && !bonusCascading && !ShouldWaitForAnimations() && ObjectiveController.Main != null)
		{
			if (mNeedsMoveCheck)
			{
				mNeedsMoveCheck = false;
				StartCoroutine(CheckForSlotRefreshing());
			}
			else if (Time.time - mIdleSince > HINT_DELAY)
			{
				ShowHint();
			}
			WiggleVIPs();
		}
	}

	#endregion

	#region Layout

	void EnsureLayout()
	{
		if (!mLaidOut && Puzzle.Main != null && Puzzle.Main.Height > 0 && Puzzle.Main.Width > 0)
		{
			Layout(Puzzle.Main);
		}
	}

	/// <summary>
	/// Builds the slots from the puzzle's layout and overlay (see Puzzle for the legend).
	/// </summary>
	public void Layout(Puzzle puzzle)
	{
		HideHint();
		foreach (M3Slot old in slots)
		{
			if (old != null)
			{
				Destroy(old.gameObject);
			}
		}
		BoardOverlayer.Main.RemoveAllTiles();
		mLaidOut = true;
		int width = puzzle.Width;
		int height = puzzle.Height;
		boardDimensions = new Vector2(width, height);

		availableTileSet = new bool[Enum.GetValues(typeof(M3Slot.BasicSlotType)).Length];
		if (puzzle.availableTypes != null && puzzle.availableTypes.Length > 0)
		{
			foreach (M3Slot.BasicSlotType type in puzzle.availableTypes)
			{
				availableTileSet[(int)type] = true;
			}
		}
		else
		{
			for (int i = 0; i < availableTileSet.Length; i++)
			{
				availableTileSet[i] = (M3Slot.BasicSlotType)i != M3Slot.BasicSlotType.Gas;
			}
		}
		SetAvailibleTypes(availableTileSet);

		slots = new M3Slot[width * height];
		mGrid = new M3Slot[width * height];
		for (int y = 0; y < height; y++)
		{
			for (int x = 0; x < width; x++)
			{
				GameObject go = new GameObject("Slot " + x + "," + y);
				go.transform.parent = transform;
				go.transform.localPosition = GetCellPosition(x, y);
				go.transform.localScale = M3Slot.SLOT_SCALE;
				go.AddComponent<SpriteRenderer>();
				M3Slot slot = go.AddComponent<M3Slot>();
				slot.column = x;
				slot.row = y;
				slots[y * width + x] = slot;
				mGrid[y * width + x] = slot;
				char c = puzzle.LayoutAt(x, y);
				slot.NonEmpty = c != ' ' && c != '_';
				if (slot.NonEmpty)
				{
					ApplyLegend(slot, c);
				}
				else
				{
					slot.Deactivate(0f);
				}
			}
		}

		LayBackTiles(width, height);

		for (int y = 0; y < height; y++)
		{
			for (int x = 0; x < width; x++)
			{
				M3Slot slot = mGrid[y * width + x];
				char o = puzzle.OverlayAt(x, y);
				if (!slot.NonEmpty)
				{
					continue;
				}
				if (o == 'i')
				{
					BoardOverlayer.Main.AddTile(AttachTile.Type.Ice, slot);
				}
				else if (o == 'b')
				{
					BoardOverlayer.Main.AddTile(AttachTile.Type.Brush, slot);
				}
				else if (o == 'p' || o == 'f')
				{
					BoardOverlayer.Main.AddTile(AttachTile.Type.Prison, slot);
				}
			}
		}

		tutorial = puzzle.GetComponent<TutorialInfo>();
		if (tutorial == null)
		{
			tutorial = TutorialInfo.Main;
		}
		if (tutorial != null && tutorial.steps.Length == 0 && tutorial.specialTutorial == TutorialInfo.SpecialTutorial.None)
		{
			tutorial = null;
		}
		if (tutorial != null)
		{
			foreach (TutorialInfo.Step step in tutorial.steps)
			{
				MarkTutorialTile(GetSlot((int)step.slot.x, (int)step.slot.y), step.turn);
				foreach (Vector2 position in step.highlight)
				{
					MarkTutorialTile(GetSlot((int)position.x, (int)position.y), step.turn);
				}
			}
		}
		mNeedsMoveCheck = true;
	}

	void MarkTutorialTile(M3Slot slot, int step)
	{
		if (slot != null && !slot.TutorialTile)
		{
			slot.TutorialTile = true;
			slot.TutorialStep = step;
		}
	}

	void ApplyLegend(M3Slot slot, char c)
	{
		slot.Reset(RandomAvailableType());
		switch (c)
		{
			case '.': slot.BasicType = RandomTypeWithoutMatch(slot); break;
			case 'a': slot.BasicType = M3Slot.BasicSlotType.Ammo; break;
			case 'r': slot.BasicType = M3Slot.BasicSlotType.Armor; break;
			case 'f': slot.BasicType = M3Slot.BasicSlotType.Food; break;
			case 'g': slot.BasicType = M3Slot.BasicSlotType.Gas; break;
			case 'w': slot.BasicType = M3Slot.BasicSlotType.Water; break;
			case 'o': slot.BasicType = M3Slot.BasicSlotType.Wood; break;
			case 'G': SetSpecial(slot, M3Slot.SpecialSlotType.Gold); slot.GoldType = Random.Range(0, 2) == 1 ? M3Slot.Shape.Horizontal : M3Slot.Shape.Vertical; break;
			case 'P': SetSpecial(slot, M3Slot.SpecialSlotType.Platinum); slot.Immune = 1; break;
			case 'S': SetSpecial(slot, M3Slot.SpecialSlotType.Super); break;
			case 'H': SetSpecial(slot, M3Slot.SpecialSlotType.Ghost); break;
			case 'M': SetSpecial(slot, M3Slot.SpecialSlotType.Ammo); break;
			case 'C': SetSpecial(slot, M3Slot.SpecialSlotType.Crucible); break;
			case 'I': SetSpecial(slot, M3Slot.SpecialSlotType.Ingredient); break;
			case 'T': SetSpecial(slot, M3Slot.SpecialSlotType.Protector); break;
			case 'V': SetSpecial(slot, M3Slot.SpecialSlotType.VIP); break;
			case 'z': SetZombie(slot, HordeSpawnTile.ZombieType.Walker); break;
			case 'l': SetZombie(slot, HordeSpawnTile.ZombieType.Limping); break;
			case 'k': SetZombie(slot, HordeSpawnTile.ZombieType.Armored); break;
			case 'x': SetZombie(slot, HordeSpawnTile.ZombieType.Fire); break;
			case 'q': SetZombie(slot, HordeSpawnTile.ZombieType.Frost); break;
			case '^': SetConflict(slot, M3Slot.ConflictSlotType.Fire); break;
			case '+': SetConflict(slot, M3Slot.ConflictSlotType.Wound); break;
			case '!': SetConflict(slot, M3Slot.ConflictSlotType.Bleed); break;
			case '#': SetConflict(slot, M3Slot.ConflictSlotType.Crate); slot.CrateCondition = M3Slot.CrateConditionLevel.Pristine; break;
			case '%': SetConflict(slot, M3Slot.ConflictSlotType.Debris); break;
			case '=': slot.VaultColor = RandomAvailableType(); SetConflict(slot, M3Slot.ConflictSlotType.Vault); break;
			case 'B': SetBoss(slot, M3Slot.BossEnemyType.Zombie); break;
			case 'Y': SetBoss(slot, M3Slot.BossEnemyType.Icy); break;
			case 'D': SetBoss(slot, M3Slot.BossEnemyType.Drake); break;
			case 'N': SetBoss(slot, M3Slot.BossEnemyType.Stone); break;
			case 'E': SetBoss(slot, M3Slot.BossEnemyType.Grampa); break;
			default: slot.BasicType = RandomTypeWithoutMatch(slot); break;
		}
	}

	void SetSpecial(M3Slot slot, M3Slot.SpecialSlotType type)
	{
		slot.Type = M3Slot.SlotType.Special;
		slot.SpecialType = type;
	}

	void SetConflict(M3Slot slot, M3Slot.ConflictSlotType type)
	{
		slot.Type = M3Slot.SlotType.Conflict;
		slot.ConflictType = type;
	}

	/// <summary>
	/// Puts a zombie of the kind in the slot (also what a horde wave does). Armored zombies take
	/// two hits.
	/// </summary>
	public void SetZombie(M3Slot slot, HordeSpawnTile.ZombieType type)
	{
		slot.ZombieType = type;
		slot.FireZombieAge = 0;
		slot.Immune = type == HordeSpawnTile.ZombieType.Armored ? 1 : 0;
		SetConflict(slot, M3Slot.ConflictSlotType.Zombie);
	}

	void SetBoss(M3Slot slot, M3Slot.BossEnemyType type)
	{
		slot.BossType = type;
		slot.AssociatedBossSlot = slot;
		slot.BossHealth = type == M3Slot.BossEnemyType.Icy ? 3 : type == M3Slot.BossEnemyType.Drake ? 4 : 5;
		slot.BossAttack = type == M3Slot.BossEnemyType.Icy ? M3Slot.BossAttackType.CastIce : type == M3Slot.BossEnemyType.Drake ? M3Slot.BossAttackType.CastFire : M3Slot.BossAttackType.CastRock;
		SetConflict(slot, M3Slot.ConflictSlotType.Boss);
	}

	/// <summary>
	/// A random available type that does not complete a line of three with the two slots to the
	/// left or the two above.
	/// </summary>
	M3Slot.BasicSlotType RandomTypeWithoutMatch(M3Slot slot)
	{
		M3Slot.BasicSlotType type = RandomAvailableType();
		for (int attempt = 0; attempt < 20; attempt++)
		{
			if (!MakesLine(slot, type))
			{
				return type;
			}
			type = RandomAvailableType();
		}
		return type;
	}

	bool MakesLine(M3Slot slot, M3Slot.BasicSlotType type)
	{
		int[,] pairs = { { -1, 0, -2, 0 }, { 1, 0, 2, 0 }, { -1, 0, 1, 0 }, { 0, -1, 0, -2 }, { 0, 1, 0, 2 }, { 0, -1, 0, 1 } };
		for (int i = 0; i < pairs.GetLength(0); i++)
		{
			M3Slot a = GetSlot(slot.column + pairs[i, 0], slot.row + pairs[i, 1]);
			M3Slot b = GetSlot(slot.column + pairs[i, 2], slot.row + pairs[i, 3]);
			if (IsMatchable(a) && IsMatchable(b) && a.BasicType == type && b.BasicType == type)
			{
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// Lays a back tile under each playable slot, with a line on each side that faces the board's
	/// edge or a hole, so that the tiles draw the board's outline.
	/// </summary>
	void LayBackTiles(int width, int height)
	{
		if (mBackTiles != null)
		{
			Destroy(mBackTiles);
		}
		mBackTiles = NGUITools.AddChild(gameObject);
		mBackTiles.name = "Back Tiles";
		GameObject prefab = Resources.Load<GameObject>("BackTile");
		for (int y = 0; y < height; y++)
		{
			for (int x = 0; x < width; x++)
			{
				if (!mGrid[y * width + x].NonEmpty)
				{
					continue;
				}
				BackTile tile = NGUITools.AddChild(mBackTiles, prefab).GetComponent<BackTile>();
				tile.name = "Back Tile " + x + "," + y;
				tile.transform.localPosition = GetCellPosition(x, y);
				tile.LineTop = !IsPlayable(x, y - 1);
				tile.LineBottom = !IsPlayable(x, y + 1);
				tile.LineLeft = !IsPlayable(x - 1, y);
				tile.LineRight = !IsPlayable(x + 1, y);
			}
		}
	}

	bool IsPlayable(int x, int y)
	{
		M3Slot slot = GetSlot(x, y);
		return slot != null && slot.NonEmpty;
	}

	public Vector3 GetCellPosition(int x, int y)
	{
		return new Vector3((x - (boardDimensions.x - 1f) * 0.5f) * SLOT_SIZE, ((boardDimensions.y - 1f) * 0.5f - y) * SLOT_SIZE, 0f);
	}

	/// <summary>The slot at column x, row y (row 0 at the top), or null off the board.</summary>
	public M3Slot GetSlot(int x, int y)
	{
		EnsureLayout();
		if (x < 0 || y < 0 || x >= (int)boardDimensions.x || y >= (int)boardDimensions.y)
		{
			return null;
		}
		return mGrid[y * (int)boardDimensions.x + x];
	}

	public M3Slot FindSlotAtPosition(Vector3 localPosition)
	{
		int x = Mathf.RoundToInt(localPosition.x / SLOT_SIZE + (boardDimensions.x - 1f) * 0.5f);
		int y = Mathf.RoundToInt((boardDimensions.y - 1f) * 0.5f - localPosition.y / SLOT_SIZE);
		return GetSlot(x, y);
	}

	public M3Slot FindAdjacentSlot(M3Slot slot, Vector3 direction)
	{
		if (slot == null)
		{
			return null;
		}
		return GetSlot(slot.column + Mathf.RoundToInt(direction.x), slot.row - Mathf.RoundToInt(direction.y));
	}

	public Vector2 GetSlotBoardPosition(M3Slot slot)
	{
		return new Vector2(slot.column, slot.row);
	}

	/// <summary>The slots row by row from the top-left: exactly width * height of them.</summary>
	public M3Slot[] GetSlotsSortedByPosition()
	{
		EnsureLayout();
		return (M3Slot[])mGrid.Clone();
	}

	public M3Slot[] GetSlotsSortedByPosition(Comparison<M3Slot> comparison)
	{
		M3Slot[] sorted = GetSlotsSortedByPosition();
		Array.Sort(sorted, comparison);
		return sorted;
	}

	/// <summary>Column by column from the left, each from the top.</summary>
	public int CompareSlotPositionsForGlobalClear(M3Slot a, M3Slot b)
	{
		if (a.column != b.column)
		{
			return a.column.CompareTo(b.column);
		}
		return a.row.CompareTo(b.row);
	}

	void PlaceSlot(M3Slot slot, int x, int y)
	{
		slot.column = x;
		slot.row = y;
		mGrid[y * (int)boardDimensions.x + x] = slot;
	}

	/// <summary>
	/// The board as letters, one row a line, in Puzzle's legend: '_' a hole, '-' a cleared cell
	/// waiting for the refill. When attach tiles are on, their grid follows after "overlay:"; a
	/// hint shown to an idle player follows as "hint: x,y ..." (the piece to move first), and the
	/// colours of coloured specials as "colours: x,y=c ...".
	/// </summary>
	public string Dump()
	{
		EnsureLayout();
		StringBuilder sb = new StringBuilder();
		StringBuilder colours = new StringBuilder();
		int width = (int)boardDimensions.x;
		int height = (int)boardDimensions.y;
		for (int y = 0; y < height; y++)
		{
			for (int x = 0; x < width; x++)
			{
				M3Slot slot = GetSlot(x, y);
				sb.Append(LegendChar(slot));
				if (slot.Active && slot.Type == M3Slot.SlotType.Special && slot.Coloured)
				{
					colours.Append(' ').Append(x).Append(',').Append(y).Append('=').Append(BASIC_LETTERS[(int)slot.BasicType]);
				}
			}
			sb.Append('\n');
		}
		if (colours.Length > 0)
		{
			sb.Append("colours:").Append(colours).Append('\n');
		}
		if (BoardOverlayer.Main != null && BoardOverlayer.Main.TileCount > 0)
		{
			sb.Append("overlay:\n");
			for (int y = 0; y < height; y++)
			{
				for (int x = 0; x < width; x++)
				{
					M3Slot slot = GetSlot(x, y);
					char c = '.';
					if (BoardOverlayer.Main.HasJointTile(slot, new AttachTile.Type[] { AttachTile.Type.Ice }))
					{
						c = 'i';
					}
					else if (BoardOverlayer.Main.HasJointTile(slot, new AttachTile.Type[] { AttachTile.Type.Prison }))
					{
						c = 'p';
					}
					else if (BoardOverlayer.Main.HasJointTile(slot, new AttachTile.Type[] { AttachTile.Type.Brush }))
					{
						c = 'b';
					}
					sb.Append(c);
				}
				sb.Append('\n');
			}
		}
		if (currentHintSlots != null)
		{
			sb.Append("hint:");
			foreach (M3Slot slot in currentHintSlots)
			{
				sb.Append(' ').Append(slot.column).Append(',').Append(slot.row);
			}
			sb.Append('\n');
		}
		return sb.ToString();
	}

	/// <summary>The letters of the basic types, in BasicSlotType order.</summary>
	const string BASIC_LETTERS = "arfgwo";

	public static char LegendChar(M3Slot slot)
	{
		if (slot == null || !slot.NonEmpty)
		{
			return '_';
		}
		if (!slot.Active)
		{
			return '-';
		}
		if (slot.Type == M3Slot.SlotType.Basic)
		{
			return BASIC_LETTERS[(int)slot.BasicType];
		}
		if (slot.Type == M3Slot.SlotType.Special)
		{
			switch (slot.SpecialType)
			{
				case M3Slot.SpecialSlotType.Gold: return 'G';
				case M3Slot.SpecialSlotType.Platinum: return 'P';
				case M3Slot.SpecialSlotType.Super: return 'S';
				case M3Slot.SpecialSlotType.Ghost: return 'H';
				case M3Slot.SpecialSlotType.Ammo: return 'M';
				case M3Slot.SpecialSlotType.Crucible: return 'C';
				case M3Slot.SpecialSlotType.Ingredient: return 'I';
				case M3Slot.SpecialSlotType.Protector: return 'T';
				case M3Slot.SpecialSlotType.VIP: return 'V';
				default: return 'G';
			}
		}
		switch (slot.ConflictType)
		{
			case M3Slot.ConflictSlotType.Zombie:
				switch (slot.ZombieType)
				{
					case HordeSpawnTile.ZombieType.Limping: return 'l';
					case HordeSpawnTile.ZombieType.Armored: return 'k';
					case HordeSpawnTile.ZombieType.Fire: return 'x';
					case HordeSpawnTile.ZombieType.Frost: return 'q';
					default: return 'z';
				}
			case M3Slot.ConflictSlotType.Fire: return '^';
			case M3Slot.ConflictSlotType.Wound: return '+';
			case M3Slot.ConflictSlotType.Bleed: return '!';
			case M3Slot.ConflictSlotType.Crate: return '#';
			case M3Slot.ConflictSlotType.Debris: return '%';
			case M3Slot.ConflictSlotType.Vault: return '=';
			default:
				switch (slot.BossType)
				{
					case M3Slot.BossEnemyType.Icy: return 'Y';
					case M3Slot.BossEnemyType.Drake: return 'D';
					case M3Slot.BossEnemyType.Stone: return 'N';
					case M3Slot.BossEnemyType.Grampa: return 'E';
					default: return 'B';
				}
		}
	}

	#endregion

	#region Matching

	bool IsMatchable(M3Slot slot)
	{
		return slot != null && slot.Active && slot.Coloured;
	}

	public bool DoSlotsMatch(M3Slot a, M3Slot b)
	{
		return IsMatchable(a) && IsMatchable(b) && a.BasicType == b.BasicType;
	}

	/// <summary>Both slots hold pieces the player may move.</summary>
	public bool CheckForSlotInteraction(M3Slot a, M3Slot b)
	{
		return a != null && b != null && a != b && a.Interactable && b.Interactable;
	}

	public bool CheckForValidSwap(M3Slot a, M3Slot b)
	{
		if (!CheckForSlotInteraction(a, b))
		{
			return false;
		}
		return Mathf.Abs(a.column - b.column) + Mathf.Abs(a.row - b.row) == 1;
	}

	/// <summary>Super, Platinum and Ammo specials fire when swapped, match or not.</summary>
	bool IgnoreSwapRestrictions(M3Slot slot)
	{
		return slot != null && slot.Type == M3Slot.SlotType.Special &&
			(slot.SpecialType == M3Slot.SpecialSlotType.Super || slot.SpecialType == M3Slot.SpecialSlotType.Platinum || slot.SpecialType == M3Slot.SpecialSlotType.Ammo);
	}

	/// <summary>
	/// Every line of three or more same-coloured pieces, with lines that share a piece joined into
	/// one match (L and T shapes). A line of five makes a Super, an L or T a Ghost and a line of
	/// four the line special (SpecialType None, which scores as "M4 Line"), placed on a swapped
	/// slot (a or b) when it is in the match.
	/// </summary>
	public BetterList<MatchInfo> CheckForMatches(M3Slot a, M3Slot b)
	{
		EnsureLayout();
		BetterList<MatchInfo> result = new BetterList<MatchInfo>();
		int width = (int)boardDimensions.x;
		int height = (int)boardDimensions.y;
		List<List<M3Slot>> runs = new List<List<M3Slot>>();
		List<bool> horizontal = new List<bool>();
		for (int pass = 0; pass < 2; pass++)
		{
			int outer = pass == 0 ? height : width;
			int inner = pass == 0 ? width : height;
			for (int o = 0; o < outer; o++)
			{
				int i = 0;
				while (i < inner)
				{
					M3Slot start = pass == 0 ? GetSlot(i, o) : GetSlot(o, i);
					int length = 1;
					if (IsMatchable(start))
					{
						while (i + length < inner && DoSlotsMatch(start, pass == 0 ? GetSlot(i + length, o) : GetSlot(o, i + length)))
						{
							length++;
						}
						if (length >= 3)
						{
							List<M3Slot> run = new List<M3Slot>();
							for (int k = 0; k < length; k++)
							{
								run.Add(pass == 0 ? GetSlot(i + k, o) : GetSlot(o, i + k));
							}
							runs.Add(run);
							horizontal.Add(pass == 0);
						}
					}
					i += length;
				}
			}
		}

		// Joins runs that share a slot.
		int[] group = new int[runs.Count];
		for (int i = 0; i < runs.Count; i++)
		{
			group[i] = i;
		}
		for (int i = 0; i < runs.Count; i++)
		{
			for (int j = i + 1; j < runs.Count; j++)
			{
				if (runs[i].Exists(s => runs[j].Contains(s)))
				{
					int from = group[j];
					int to = group[i];
					for (int k = 0; k < runs.Count; k++)
					{
						if (group[k] == from)
						{
							group[k] = to;
						}
					}
				}
			}
		}

		for (int g = 0; g < runs.Count; g++)
		{
			List<int> members = new List<int>();
			for (int i = 0; i < runs.Count; i++)
			{
				if (group[i] == g)
				{
					members.Add(i);
				}
			}
			if (members.Count == 0)
			{
				continue;
			}
			MatchInfo match = new MatchInfo();
			int longest = 0;
			int longestRun = members[0];
			bool hasHorizontal = false;
			bool hasVertical = false;
			M3Slot crossing = null;
			foreach (int i in members)
			{
				foreach (M3Slot s in runs[i])
				{
					if (match.slots.Contains(s))
					{
						crossing = s;
					}
					else
					{
						match.slots.Add(s);
					}
				}
				if (runs[i].Count > longest)
				{
					longest = runs[i].Count;
					longestRun = i;
				}
				hasHorizontal |= horizontal[i];
				hasVertical |= !horizontal[i];
			}
			if (longest >= 5)
			{
				match.specialType = M3Slot.SpecialSlotType.Super;
			}
			else if (hasHorizontal && hasVertical)
			{
				match.specialType = M3Slot.SpecialSlotType.Ghost;
			}
			match.shape = horizontal[longestRun] ? M3Slot.Shape.Horizontal : M3Slot.Shape.Vertical;
			if (longest >= 4 || (hasHorizontal && hasVertical))
			{
				List<M3Slot> longestSlots = runs[longestRun];
				M3Slot[] preferred = { a, b, crossing, longestSlots[longestSlots.Count / 2] };
				foreach (M3Slot p in preferred)
				{
					if (p != null && match.slots.Contains(p) && p.Type == M3Slot.SlotType.Basic)
					{
						match.specialSlot = p;
						break;
					}
				}
				if (match.specialSlot == null)
				{
					foreach (M3Slot s in match.slots)
					{
						if (s.Type == M3Slot.SlotType.Basic)
						{
							match.specialSlot = s;
							break;
						}
					}
				}
			}
			result.Add(match);
		}
		return result;
	}

	M3Slot.BasicSlotType FindMostCommonBasicSlotType()
	{
		int[] counts = new int[availableTileSet.Length];
		bool any = false;
		foreach (M3Slot slot in slots)
		{
			if (slot.Active && slot.Coloured)
			{
				counts[(int)slot.BasicType]++;
				any = true;
			}
		}
		if (!any)
		{
			return RandomAvailableType();
		}
		int best = 0;
		for (int i = 1; i < counts.Length; i++)
		{
			if (counts[i] > counts[best])
			{
				best = i;
			}
		}
		return (M3Slot.BasicSlotType)best;
	}

	#endregion

	#region Swapping

	/// <summary>
	/// Exchanges the two pieces' cells and slides them there; revert is the spring back of a swap
	/// that made nothing.
	/// </summary>
	public void SwapSlots(M3Slot a, M3Slot b, bool revert)
	{
		if (a == null || b == null)
		{
			return;
		}
		int ax = a.column;
		int ay = a.row;
		PlaceSlot(a, b.column, b.row);
		PlaceSlot(b, ax, ay);
		MoveSlot(a, SWAP_TWEEN_DURATION);
		MoveSlot(b, SWAP_TWEEN_DURATION);
		AudioController.Main.PlaySound(revert ? "swap_fail" : "swap", false);
	}

	void MoveSlot(M3Slot slot, float duration)
	{
		TweenPosition tween = TweenPosition.Begin(slot.gameObject, duration, GetCellPosition(slot.column, slot.row));
		tween.method = UITweener.Method.EaseInOut;
		tween.delay = 0f;
		tween.style = UITweener.Style.Once;
		++animationWaitCounter;
		StartCoroutine(OnMoveFinish(slot, tween, duration));
	}

	IEnumerator OnMoveFinish(M3Slot slot, TweenPosition tween, float duration)
	{
		yield return new WaitForSeconds(duration);
		while (tween.enabled)
		{
			yield return new WaitForEndOfFrame();
		}
		slot.transform.localPosition = GetCellPosition(slot.column, slot.row);
		--animationWaitCounter;
	}

	#endregion

	#region Clearing

	bool AnimationsRunning()
	{
		return animationWaitCounter > 0;
	}

	/// <summary>
	/// True while pieces move, clears run, or the short pause after a turn lasts.
	/// </summary>
	public bool ShouldWaitForAnimations()
	{
		return animationWaitCounter > 0 || mClearDepth > 0 || minTurnDelay;
	}

	bool IsReadyToAnimate()
	{
		return mWaitingForInput && !ShouldWaitForAnimations() && !bonusCascading;
	}

	/// <summary>
	/// Runs a move's clears to the end: matches (or the given special matches, or the specials
	/// that were swapped) are cleared through the action queue, the board collapses and refills,
	/// and new matches cascade, each wave scoring with a higher multiplier.
	/// </summary>
	IEnumerator PerformAllBoardClears(M3Slot a, M3Slot b, int cascadeStart, BetterList<MatchInfo> specialMatches)
	{
		mClearDepth++;
		int cascade = cascadeStart;
		bool first = true;
		while (true)
		{
			BetterList<MatchInfo> matches = first && specialMatches != null ? specialMatches : CheckForMatches(first ? a : null, first ? b : null);
			bool any = matches.size > 0;
			if (first && specialMatches == null && ActivateSwappedSpecials(a, b))
			{
				any = true;
			}
			first = false;
			if (!any)
			{
				break;
			}
			if (ObjectiveController.Main != null)
			{
				ObjectiveController.Main.CascadeMultiplier = cascade;
			}
			foreach (MatchInfo match in matches)
			{
				QueueMatch(match);
			}
			yield return StartCoroutine(ProcessQueue());
			while (AnimationsRunning())
			{
				yield return new WaitForEndOfFrame();
			}
			do
			{
				CollapseAndRefillSlots();
				while (AnimationsRunning())
				{
					yield return new WaitForEndOfFrame();
				}
			}
			while (RescueIngredients());
			cascade++;
		}
		if (ObjectiveController.Main != null)
		{
			ObjectiveController.Main.CascadeMultiplier = 1;
		}
		mClearDepth--;
		mNeedsMoveCheck = true;
	}

	/// <summary>
	/// A swapped Super, Platinum or Ammo special fires at once with its partner: Super with Super
	/// clears the whole board, Super with a coloured special overloads that colour, Super with a
	/// gem purges that colour; Platinum blasts 5x5; Ammo purges the partner's colour and comes
	/// back as a Platinum.
	/// </summary>
	bool ActivateSwappedSpecials(M3Slot a, M3Slot b)
	{
		bool fired = false;
		M3Slot[] pair = { a, b };
		for (int i = 0; i < 2; i++)
		{
			M3Slot slot = pair[i];
			M3Slot partner = pair[1 - i];
			if (!IgnoreSwapRestrictions(slot) || !slot.Active || partner == null)
			{
				continue;
			}
			M3Action action = null;
			if (slot.SpecialType == M3Slot.SpecialSlotType.Super)
			{
				if (partner.Type == M3Slot.SlotType.Special && partner.SpecialType == M3Slot.SpecialSlotType.Super)
				{
					action = M3Action.AddAction(queue, slot, M3Action.ActionType.Trigger, false, M3Slot.BasicSlotType.Ammo);
					action.Detonate = M3Action.DetonateType.Global;
					ConsumeSpecial(partner);
				}
				else if (partner.Coloured && partner.Type == M3Slot.SlotType.Special)
				{
					action = M3Action.AddAction(queue, slot, M3Action.ActionType.Trigger, true, partner.BasicType);
					action.Detonate = M3Action.DetonateType.ColorOverload;
				}
				else if (partner.Coloured)
				{
					action = M3Action.AddAction(queue, slot, M3Action.ActionType.Trigger, true, partner.BasicType);
					action.Detonate = M3Action.DetonateType.ColorPurge;
				}
			}
			else if (slot.SpecialType == M3Slot.SpecialSlotType.Ammo)
			{
				if (partner.Coloured)
				{
					slot.isColorBound = true;
					action = M3Action.AddAction(queue, slot, M3Action.ActionType.Trigger, true, partner.BasicType);
					action.Detonate = M3Action.DetonateType.ColorDoublePurge;
				}
			}
			else if (slot.SpecialType == M3Slot.SpecialSlotType.Platinum)
			{
				action = M3Action.AddAction(queue, slot, M3Action.ActionType.Trigger, false, slot.BasicType);
				action.Detonate = M3Action.DetonateType.Explosion5x5;
			}
			if (action != null)
			{
				ConsumeSpecial(slot);
				fired = true;
			}
		}
		return fired;
	}

	void ConsumeSpecial(M3Slot slot)
	{
		if (!slot.Active)
		{
			return;
		}
		TriggerClearCallback(slot);
		AnimateSlotClear(slot, 0f);
		slot.Deactivate(0f);
	}

	/// <summary>
	/// Queues the clear of a match; its special slot, if any, turns into the special instead.
	/// </summary>
	void QueueMatch(MatchInfo match)
	{
		BetterList<M3Slot> clear = new BetterList<M3Slot>();
		int specialTiles = 0;
		foreach (M3Slot slot in match.slots)
		{
			if (slot != match.specialSlot)
			{
				clear.Add(slot);
			}
			if (slot.Type == M3Slot.SlotType.Special)
			{
				specialTiles++;
			}
		}
		// Each match is a combo of the play's log.
		SingletonMonoBehaviour<LoggingManager>.Instance.LogMatch(match.slots.size - specialTiles, specialTiles);
		M3Slot special = match.specialSlot;
		if (special != null && special.Active)
		{
			TriggerClearCallback(special);
			BoardOverlayer.Main.BreakTile(special, AttachTile.Type.Brush);
			special.Type = M3Slot.SlotType.Special;
			special.SpecialType = match.specialType;
			special.GoldType = match.shape;
			TweenScale scale = UITweener.Begin<TweenScale>(special.gameObject, 0.3f);
			scale.method = UITweener.Method.EaseInOut;
			scale.from = new Vector3(1.5f, 1.5f, 1f);
			scale.to = M3Slot.SLOT_SCALE;
			scale.style = UITweener.Style.Once;
			AudioController.Main.PlaySound(match.specialType == M3Slot.SpecialSlotType.Super ? "match5" : "match4", false);
		}
		M3Action action = M3Action.AddActionAtIndex(queue, clear.ToArray(), M3Action.ActionType.Clear, queue.size, 0.05f, null);
		if (action != null)
		{
			action.ClearOriginSlot = special;
		}
	}

	/// <summary>
	/// Runs the action queue front to back. The running action stays at index 0 while it runs, so
	/// the actions it adds at index 1 run next.
	/// </summary>
	IEnumerator ProcessQueue()
	{
		while (queue.size > 0)
		{
			M3Action action = queue[0];
			if (action.AType == M3Action.ActionType.Wait)
			{
				if (action.Duration > 0f)
				{
					yield return new WaitForSeconds(action.Duration);
				}
				while (AnimationsRunning())
				{
					yield return new WaitForEndOfFrame();
				}
			}
			else
			{
				BetterList<M3Slot> clearSlots = new BetterList<M3Slot>();
				ProcessAction(action, ref clearSlots);
				if (action.Duration > 0f)
				{
					yield return new WaitForSeconds(action.Duration);
				}
			}
			queue.Remove(action);
		}
	}

	/// <summary>
	/// Waits for the queue to run out (the bonus cascade's detonations).
	/// </summary>
	IEnumerator DelayedAction()
	{
		yield return StartCoroutine(ProcessQueue());
	}

	/// <summary>
	/// Decides what a hit does to one slot. Ice and prisons take the hit for their slot; a brush
	/// goes with the piece; crates crack, vaults disperse and bosses lose health until their last
	/// hit; armored zombies and Platinum shrug off their first; specials queue their detonation.
	/// Slots that are really cleared go to clearSlots. A neighbour hit by spreading fire
	/// (fireSpread) catches fire when it is wood or gas and is left alone otherwise; a cleared fire
	/// zombie spreads fire.
	/// </summary>
	void ProcessSlotClear(BetterList<M3Slot> cacheAbove, BetterList<M3Slot> candidateIce, BetterList<M3Slot> vaultSlots, BetterList<M3Slot> clearSlots,
		M3Slot slot, bool isColorBound, M3Slot.BasicSlotType colorBound, M3Slot clearOrigin, out bool spreadsFire, bool fireSpread, M3Slot fireSource)
	{
		spreadsFire = false;
		if (slot == null || !slot.Active || slot.Indestructible || clearSlots.Contains(slot))
		{
			return;
		}
		if (fireSpread)
		{
			if (slot.Type == M3Slot.SlotType.Basic && (slot.BasicType == M3Slot.BasicSlotType.Wood || slot.BasicType == M3Slot.BasicSlotType.Gas) &&
				!BoardOverlayer.Main.HasJointTile(slot, new AttachTile.Type[] { AttachTile.Type.Ice }))
			{
				// Shrapnel flies from the burning slot and sets this one on fire when it lands.
				SlotAnimation ignite = new SlotAnimation();
				ignite.slots = new M3Slot[] { slot };
				ignite.clearOriginSlot = fireSource;
				PerformGasExplodeAnimation(ignite);
			}
			return;
		}
		if (isColorBound && !(slot.Coloured && slot.BasicType == colorBound))
		{
			return;
		}
		if (BoardOverlayer.Main.BreakTile(slot, AttachTile.Type.Ice))
		{
			candidateIce.Add(slot);
			return;
		}
		if (slot.AfflictionStatus == M3Slot.Affliction.Imprisoned)
		{
			if (!BoardOverlayer.Main.BreakTile(slot, AttachTile.Type.Prison))
			{
				slot.AfflictionStatus = M3Slot.Affliction.None;
			}
			return;
		}
		if (slot.Type == M3Slot.SlotType.Special)
		{
			if (slot.SpecialType == M3Slot.SpecialSlotType.Ingredient || slot.SpecialType == M3Slot.SpecialSlotType.VIP || slot.SpecialType == M3Slot.SpecialSlotType.Protector)
			{
				return;
			}
			if (slot.Detonation != M3Action.DetonateType.None)
			{
				M3Action.AddAction(queue, slot, M3Action.ActionType.Trigger, false, slot.BasicType);
			}
			if (slot.SpecialType == M3Slot.SpecialSlotType.Platinum && slot.Immune > 0)
			{
				slot.Immune--;
				return;
			}
		}
		else if (slot.Type == M3Slot.SlotType.Conflict)
		{
			switch (slot.ConflictType)
			{
				case M3Slot.ConflictSlotType.Zombie:
					if (slot.Immune > 0)
					{
						slot.Immune--;
						AnimateSlot(slot, "riot_hit", 0f);
						return;
					}
					spreadsFire = slot.ZombieType == HordeSpawnTile.ZombieType.Fire;
					break;
				case M3Slot.ConflictSlotType.Crate:
					if (slot.CrateCondition != M3Slot.CrateConditionLevel.Cracked)
					{
						AnimateSlotClear(slot, 0f);
						slot.CrateCondition = slot.CrateCondition == M3Slot.CrateConditionLevel.Pristine ? M3Slot.CrateConditionLevel.Scratched : M3Slot.CrateConditionLevel.Cracked;
						return;
					}
					if (ObjectiveController.Main != null)
					{
						ObjectiveController.Main.CrateClear();
					}
					break;
				case M3Slot.ConflictSlotType.Vault:
					if (slot.VaultHits < slot.VaultDispersion.Length)
					{
						if (!vaultSlots.Contains(slot))
						{
							vaultSlots.Add(slot);
						}
						return;
					}
					break;
				case M3Slot.ConflictSlotType.Boss:
					slot.BossHealth--;
					if (slot.BossHealth > 0)
					{
						AnimateSlotClear(slot, 0f);
						return;
					}
					break;
			}
		}
		BoardOverlayer.Main.BreakTile(slot, AttachTile.Type.Brush);
		if (slot.cache && ObjectiveController.Main != null)
		{
			ObjectiveController.Main.ScoreKill(PuzzleObjective.Type.Cache);
		}
		clearSlots.Add(slot);
	}

	/// <summary>
	/// Scores the slots, plays their clear (radiating from the origin when asked) and empties them.
	/// A null sound plays the normal clear sound; an empty one is silent.
	/// </summary>
	void ClearSlots(BetterList<M3Slot> clearSlots, SlotAnimation.ClearType clearType, M3Slot origin, string triggerAnimation, string triggerSound)
	{
		if (!string.IsNullOrEmpty(triggerAnimation) && origin != null)
		{
			BoardAnimationController.Main.AddAnimation(triggerAnimation, origin.transform.localPosition, 0f, true);
		}
		if (clearSlots.size == 0)
		{
			return;
		}
		if (triggerSound == null)
		{
			AudioController.Main.PlaySound(clearSlots.size >= 5 ? "match5_clear" : clearSlots.size == 4 ? "match4_clear" : "match3_clear", false);
		}
		else if (triggerSound.Length > 0)
		{
			AudioController.Main.PlaySound(triggerSound, false);
		}
		TriggerClearCallback(clearSlots.ToArray());
		foreach (M3Slot slot in clearSlots)
		{
			float delay = 0f;
			if (clearType == SlotAnimation.ClearType.Radiating && origin != null)
			{
				delay = 0.03f * (Mathf.Abs(slot.column - origin.column) + Mathf.Abs(slot.row - origin.row));
			}
			AnimateSlotClear(slot, delay);
			slot.Deactivate(delay);
			slot.suppressScore = false;
		}
	}

	/// <summary>
	/// A colour purge: the slots are scored and emptied now, and shrapnel flies to them from the
	/// origin one after another.
	/// </summary>
	void PurgeSlots(BetterList<M3Slot> clearSlots, M3Slot origin)
	{
		if (clearSlots.size == 0)
		{
			return;
		}
		TriggerClearCallback(clearSlots.ToArray());
		SlotAnimation purge = new SlotAnimation();
		purge.slots = clearSlots.ToArray();
		purge.clearOriginSlot = origin != null ? origin : clearSlots[0];
		for (int i = 0; i < clearSlots.size; i++)
		{
			clearSlots[i].Deactivate(PURGE_TWEEN_STAGGER * (i + 1) + 0.1f);
			clearSlots[i].suppressScore = false;
		}
		PerformPurgeAnimation(purge);
	}

	/// <summary>
	/// Reports cleared slots to the objectives. Score-suppressed pieces are left out, except
	/// conflicts, which still count as kills and clears.
	/// </summary>
	void TriggerClearCallback(params M3Slot[] cleared)
	{
		if (ObjectiveController.Main == null || cleared == null)
		{
			return;
		}
		BetterList<M3Slot> scored = new BetterList<M3Slot>();
		foreach (M3Slot slot in cleared)
		{
			if (slot != null && (!slot.suppressScore || slot.Type == M3Slot.SlotType.Conflict))
			{
				scored.Add(slot);
				mBloodCleared |= slot.Type == M3Slot.SlotType.Conflict && slot.ConflictType == M3Slot.ConflictSlotType.Bleed;
			}
		}
		if (scored.size > 0)
		{
			ObjectiveController.Main.GemClear(scored.ToArray());
		}
	}

	void TriggerEndTurnCallback()
	{
		mIdleSince = Time.time;
		mNeedsMoveCheck = true;
		StopVIPWiggles();
		minTurnDelay = true;
		StartCoroutine(MinimumTurnDelay(MIN_TURN_DELAY));
		ObjectiveController controller = ObjectiveController.Main;
		if (controller != null)
		{
			if ((controller.GemsClearedThisTurn || controller.SpecialSwap) && !controller.MadnessStarted)
			{
				Bleed(Puzzle.Main.Card);
			}
			mBloodCleared = false;
			controller.EndOfTurn();
		}
	}

	/// <summary>
	/// A turn without blood cleared spreads the bleeds Cycles times, then wounds turn to bleeds;
	/// a Bleed card also opens a wound every SpawnRate turns.
	/// </summary>
	void Bleed(PuzzleCard card)
	{
		if (!mBloodCleared)
		{
			PropagateConflictTile(M3Slot.ConflictSlotType.Bleed, card.Cycles);
			UpgradeWounds();
		}
		if (card.Type == CrisisCard.CardType.Bleed && card.SpawnRate > 0 && mTurnCount % card.SpawnRate == 0)
		{
			CreateWounds(1);
		}
	}

	/// <summary>
	/// The clear effect of the slot's current piece.
	/// </summary>
	void AnimateSlotClear(M3Slot slot, float delay)
	{
		AnimateSlotClear(slot, delay, slot.Type, slot.BasicType, slot.SpecialType, slot.ConflictType, slot.CrateCondition, slot.Type == M3Slot.SlotType.Basic, slot.IsFlipped);
	}

	BoardAnimation AnimateSlot(M3Slot slot, string prefix, float delay, string animationController = "BoardAnimations")
	{
		return BoardAnimationController.Main.AddAnimation(prefix, slot.transform.localPosition, delay, true, animationController);
	}

	#endregion

	#region Collapse and refill

	/// <summary>
	/// Pieces fall down their column into the cleared cells and new pieces drop in from above.
	/// Conflicts, iced and imprisoned pieces stay put and split the column; holes are passed
	/// through.
	/// </summary>
	void CollapseAndRefillSlots()
	{
		int width = (int)boardDimensions.x;
		int height = (int)boardDimensions.y;
		BetterList<M3Slot> moved = new BetterList<M3Slot>();
		BetterList<Vector3[]> paths = new BetterList<Vector3[]>();
		for (int x = 0; x < width; x++)
		{
			List<int> segment = new List<int>();
			for (int y = 0; y <= height; y++)
			{
				M3Slot slot = y < height ? GetSlot(x, y) : null;
				if (slot != null && !slot.NonEmpty)
				{
					continue;
				}
				if (slot == null || IsFixed(slot))
				{
					CollapseSegment(x, segment, moved, paths);
					segment.Clear();
				}
				else
				{
					segment.Add(y);
				}
			}
		}
		if (moved.size == 0)
		{
			return;
		}
		SlotAnimation collapse = new SlotAnimation();
		collapse.slots = moved.ToArray();
		collapse.collapsePositions = paths.ToArray();
		AssignDropAudio(moved, paths);
		PerformCollapseAnimation(collapse);
	}

	bool IsFixed(M3Slot slot)
	{
		return slot.Active && (slot.Type == M3Slot.SlotType.Conflict || slot.AfflictionStatus == M3Slot.Affliction.Imprisoned ||
			BoardOverlayer.Main.HasJointTile(slot, new AttachTile.Type[] { AttachTile.Type.Ice }));
	}

	void CollapseSegment(int x, List<int> rows, BetterList<M3Slot> moved, BetterList<Vector3[]> paths)
	{
		List<M3Slot> empty = new List<M3Slot>();
		List<M3Slot> falling = new List<M3Slot>();
		foreach (int y in rows)
		{
			M3Slot slot = GetSlot(x, y);
			if (slot.Active)
			{
				falling.Add(slot);
			}
			else
			{
				empty.Add(slot);
			}
		}
		if (empty.Count == 0)
		{
			return;
		}
		Vector3 top = GetCellPosition(x, rows[0]);
		for (int i = 0; i < rows.Count; i++)
		{
			M3Slot slot;
			Vector3 start;
			if (i < empty.Count)
			{
				slot = empty[i];
				start = top + Vector3.up * (SLOT_SIZE * (empty.Count - i));
				slot.Reset(RandomAvailableType());
				ApplySpawnRules(slot);
				slot.transform.localPosition = start;
			}
			else
			{
				slot = falling[i - empty.Count];
				start = GetCellPosition(slot.column, slot.row);
			}
			PlaceSlot(slot, x, rows[i]);
			Vector3 end = GetCellPosition(x, rows[i]);
			if (start != end)
			{
				moved.Add(slot);
				paths.Add(new Vector3[] { start, end });
			}
		}
	}

	/// <summary>
	/// A refilled piece may come as a survivor (ingredient), carry a time bonus or a supply cache,
	/// each by its chance while the board holds fewer than its cap.
	/// </summary>
	void ApplySpawnRules(M3Slot slot)
	{
		IngredientSpawnModifier mod = ingredientSpawnMod;
		if (mod.IngredientSpawnChance > 0f && CountSlots(s => s.Type == M3Slot.SlotType.Special && s.SpecialType == M3Slot.SpecialSlotType.Ingredient) < mod.IngredientCap &&
			Random.value < mod.IngredientSpawnChance)
		{
			slot.Type = M3Slot.SlotType.Special;
			slot.SpecialType = M3Slot.SpecialSlotType.Ingredient;
			return;
		}
		if (mod.TimeBonusChance > 0f && CountSlots(s => s.timeBonus) < mod.TimeBonusCap && Random.value < mod.TimeBonusChance)
		{
			slot.timeBonus = true;
		}
		else if (mod.CacheSpawnChance > 0f && CountSlots(s => s.cache) < mod.CacheCap && Random.value < mod.CacheSpawnChance)
		{
			slot.cache = true;
		}
	}

	int CountSlots(Predicate<M3Slot> predicate)
	{
		int count = 0;
		foreach (M3Slot slot in slots)
		{
			if (slot.Active && predicate(slot))
			{
				count++;
			}
		}
		return count;
	}

	/// <summary>
	/// Survivors (ingredients) that reached the bottom of their column escape and count.
	/// </summary>
	bool RescueIngredients()
	{
		bool rescued = false;
		int width = (int)boardDimensions.x;
		for (int x = 0; x < width; x++)
		{
			for (int y = (int)boardDimensions.y - 1; y >= 0; y--)
			{
				M3Slot slot = GetSlot(x, y);
				if (!slot.NonEmpty)
				{
					continue;
				}
				if (slot.Active && slot.Type == M3Slot.SlotType.Special && slot.SpecialType == M3Slot.SpecialSlotType.Ingredient)
				{
					TriggerClearCallback(slot);
					AnimateSlotClear(slot, 0f);
					slot.Deactivate(0f);
					rescued = true;
				}
				break;
			}
		}
		return rescued;
	}

	void RefreshSlots(BetterList<M3Slot> refreshSlots, bool invert)
	{
		// The board had no move left: it says so while it reshuffles.
		if (!invert)
		{
			ObjectiveController.Main.NoMovesBanner();
		}
		SlotAnimation refresh = new SlotAnimation();
		refresh.slots = refreshSlots.ToArray();
		refresh.invertRefresh = invert;
		PerformRefreshAnimation(refresh);
	}

	/// <summary>
	/// Deals the basic pieces new colours without making a line: shuffled among themselves when
	/// shuffle is set, fresh random ones otherwise.
	/// </summary>
	void RandomizeBasicSlots(bool shuffle)
	{
		BetterList<M3Slot> basics = new BetterList<M3Slot>();
		foreach (M3Slot slot in GetSlotsSortedByPosition())
		{
			if (slot.Active && slot.Type == M3Slot.SlotType.Basic)
			{
				basics.Add(slot);
			}
		}
		M3Slot.BasicSlotType[] types = new M3Slot.BasicSlotType[basics.size];
		for (int i = 0; i < basics.size; i++)
		{
			types[i] = shuffle ? basics[i].BasicType : RandomAvailableType();
		}
		for (int i = types.Length - 1; i > 0; i--)
		{
			int j = Random.Range(0, i + 1);
			M3Slot.BasicSlotType temp = types[i];
			types[i] = types[j];
			types[j] = temp;
		}
		for (int i = 0; i < basics.size; i++)
		{
			basics[i].BasicType = types[i];
		}
		foreach (M3Slot slot in basics)
		{
			if (MakesLine(slot, slot.BasicType))
			{
				slot.BasicType = RandomTypeWithoutMatch(slot);
			}
		}
	}

	#endregion

	#region Specials and power-ups

	/// <summary>
	/// The bonus cascade: every special on the board is set off. Returns false when none is left.
	/// </summary>
	bool ActivateCascadeGems()
	{
		BetterList<M3Slot> specials = new BetterList<M3Slot>();
		foreach (M3Slot slot in GetSlotsSortedByPosition())
		{
			if (slot.Active && slot.Type == M3Slot.SlotType.Special && slot.Detonation != M3Action.DetonateType.None)
			{
				specials.Add(slot);
			}
		}
		foreach (M3Slot slot in specials)
		{
			M3Action.AddActionAtIndex(queue, slot, M3Action.ActionType.Clear, queue.size, 0.1f, null);
		}
		return specials.size > 0;
	}

	/// <summary>
	/// Turns up to count random basic pieces into party zombies (Crucible specials), one by one.
	/// </summary>
	IEnumerator CreateCrucibles(int count)
	{
		for (int i = 0; i < count; i++)
		{
			BetterList<M3Slot> candidates = new BetterList<M3Slot>();
			foreach (M3Slot slot in slots)
			{
				if (slot.Active && slot.Type == M3Slot.SlotType.Basic && slot.Interactable)
				{
					candidates.Add(slot);
				}
			}
			if (candidates.size == 0)
			{
				yield break;
			}
			M3Slot chosen = candidates[Random.Range(0, candidates.size)];
			chosen.Type = M3Slot.SlotType.Special;
			chosen.SpecialType = M3Slot.SpecialSlotType.Crucible;
			chosen.IsFlipped = Random.Range(0, 2) == 1;
			TweenScale scale = UITweener.Begin<TweenScale>(chosen.gameObject, 0.3f);
			scale.from = new Vector3(2f, 2f, 1f);
			scale.to = M3Slot.SLOT_SCALE;
			scale.style = UITweener.Style.Once;
			AudioController.Main.PlaySound("party_zombie", false);
			yield return new WaitForSeconds(0.1f);
		}
	}

	/// <summary>
	/// Every basic piece of the colour becomes a line special and goes off.
	/// </summary>
	void OverloadAndDetonateBasicSlots(M3Slot.BasicSlotType color)
	{
		BetterList<M3Slot> overloaded = new BetterList<M3Slot>();
		foreach (M3Slot slot in GetSlotsSortedByPosition())
		{
			if (slot.Active && slot.Type == M3Slot.SlotType.Basic && slot.BasicType == color)
			{
				slot.Type = M3Slot.SlotType.Special;
				slot.SpecialType = M3Slot.SpecialSlotType.Gold;
				slot.GoldType = Random.Range(0, 2) == 1 ? M3Slot.Shape.Horizontal : M3Slot.Shape.Vertical;
				overloaded.Add(slot);
			}
		}
		M3Action action = M3Action.AddActionAtIndex(queue, overloaded.ToArray(), M3Action.ActionType.Clear, 1, 0.15f, null);
		if (action != null)
		{
			action.ClearType = SlotAnimation.ClearType.Radiating;
		}
	}

	/// <summary>
	/// Picks up to count random basic pieces, not of the colour and not in ignore, for a vault to
	/// turn into its colour.
	/// </summary>
	BetterList<M3Slot> TransformRandomSlots(int count, M3Slot.BasicSlotType color, BetterList<M3Slot> ignore)
	{
		BetterList<M3Slot> candidates = new BetterList<M3Slot>();
		foreach (M3Slot slot in slots)
		{
			if (slot.Active && slot.Type == M3Slot.SlotType.Basic && slot.BasicType != color && !ignore.Contains(slot))
			{
				candidates.Add(slot);
			}
		}
		return PickRandom(candidates, count);
	}

	/// <summary>
	/// Up to count of the candidates, picked at random without repeats (the list is used up).
	/// </summary>
	static BetterList<M3Slot> PickRandom(BetterList<M3Slot> candidates, int count)
	{
		BetterList<M3Slot> chosen = new BetterList<M3Slot>();
		while (chosen.size < count && candidates.size > 0)
		{
			int index = Random.Range(0, candidates.size);
			chosen.Add(candidates[index]);
			candidates.RemoveAt(index);
		}
		return chosen;
	}

	void VaultDisperseSlots(Dictionary<M3Slot, BetterList<M3Slot>> vaultDisperse)
	{
		SlotAnimation disperse = new SlotAnimation();
		disperse.vaultDisperseSlots = vaultDisperse;
		PerformVaultDisperseAnimation(disperse);
	}

	void WaterDouseSlots(BetterList<M3Slot> waterSources, BetterList<M3Slot> fireTargets)
	{
		if (waterSources.size == 0)
		{
			return;
		}
		SlotAnimation douse = new SlotAnimation();
		douse.waterSlots = waterSources;
		douse.slots = fireTargets.ToArray();
		PerformWaterDouseAnimation(douse);
	}

	/// <summary>
	/// Brush under an indestructible piece, which clears never reach, is scrubbed by the blast.
	/// </summary>
	void NpcBrushClear(M3Slot slot)
	{
		if (slot != null && slot.Active && slot.Indestructible)
		{
			BoardOverlayer.Main.BreakTile(slot, AttachTile.Type.Brush);
		}
	}

	#endregion

	#region Zombies, protectors and bosses

	/// <summary>
	/// A zombie eats a survivor (VIP) next to it, or else shambles one cell, down if it can,
	/// otherwise left or right, trading places with a gem. Limpers move every other turn; fire
	/// zombies age and set wood or gas they pass on fire; frost zombies leave ice.
	/// </summary>
	void AttemptZombieMove(M3Slot zombie)
	{
		if (!zombie.Active || zombie.Type != M3Slot.SlotType.Conflict || zombie.ConflictType != M3Slot.ConflictSlotType.Zombie)
		{
			return;
		}
		if (zombie.ZombieType == HordeSpawnTile.ZombieType.Limping && mTurnCount % 2 == 1)
		{
			return;
		}
		if (zombie.ZombieType == HordeSpawnTile.ZombieType.Fire)
		{
			zombie.FireZombieAge++;
		}
		Vector3[] around = { Vector3.down, Vector3.left, Vector3.right, Vector3.up };
		foreach (Vector3 direction in around)
		{
			M3Slot victim = FindAdjacentSlot(zombie, direction);
			if (victim != null && victim.Active && victim.Type == M3Slot.SlotType.Special && victim.SpecialType == M3Slot.SpecialSlotType.VIP)
			{
				AnimateSlot(victim, "survivor_death", 0f);
				AudioController.Main.PlaySound("survivor_death", false);
				victim.Deactivate(0f);
				if (ObjectiveController.Main != null)
				{
					ObjectiveController.Main.CheckSurvivorSlain();
				}
				return;
			}
		}
		BetterList<M3Slot> options = new BetterList<M3Slot>();
		M3Slot below = FindAdjacentSlot(zombie, Vector3.down);
		if (CanZombieEnter(below))
		{
			options.Add(below);
		}
		else
		{
			M3Slot left = FindAdjacentSlot(zombie, Vector3.left);
			M3Slot right = FindAdjacentSlot(zombie, Vector3.right);
			if (CanZombieEnter(left))
			{
				options.Add(left);
			}
			if (CanZombieEnter(right))
			{
				options.Add(right);
			}
		}
		if (options.size == 0)
		{
			return;
		}
		M3Slot target = options[Random.Range(0, options.size)];
		zombie.IsFlipped = target.column < zombie.column;
		int zx = zombie.column;
		int zy = zombie.row;
		PlaceSlot(zombie, target.column, target.row);
		PlaceSlot(target, zx, zy);
		MoveSlot(zombie, SWAP_TWEEN_DURATION);
		MoveSlot(target, SWAP_TWEEN_DURATION);
		if (zombie.ZombieType == HordeSpawnTile.ZombieType.Frost)
		{
			BoardOverlayer.Main.AddTile(AttachTile.Type.Ice, target);
		}
		else if (zombie.ZombieType == HordeSpawnTile.ZombieType.Fire && (target.BasicType == M3Slot.BasicSlotType.Wood || target.BasicType == M3Slot.BasicSlotType.Gas))
		{
			target.Type = M3Slot.SlotType.Conflict;
			target.ConflictType = M3Slot.ConflictSlotType.Fire;
		}
	}

	bool CanZombieEnter(M3Slot slot)
	{
		return slot != null && slot.Active && slot.Type == M3Slot.SlotType.Basic && slot.AfflictionStatus == M3Slot.Affliction.None &&
			!BoardOverlayer.Main.HasJointTile(slot, new AttachTile.Type[] { AttachTile.Type.Ice });
	}

	public int GetNumZombies()
	{
		return CountSlots(s => s.Type == M3Slot.SlotType.Conflict && s.ConflictType == M3Slot.ConflictSlotType.Zombie);
	}

	public int GetNumFireTiles()
	{
		return CountSlots(s => s.Type == M3Slot.SlotType.Conflict && s.ConflictType == M3Slot.ConflictSlotType.Fire);
	}

	public int GetNumIceTiles()
	{
		return BoardOverlayer.Main != null ? BoardOverlayer.Main.CountTiles(AttachTile.Type.Ice) : 0;
	}

	/// <summary>Survivors left to protect (VIP specials).</summary>
	public int GetNumSurvivors()
	{
		return CountSlots(s => s.Type == M3Slot.SlotType.Special && s.SpecialType == M3Slot.SpecialSlotType.VIP);
	}

	/// <summary>
	/// Each protector (bodyguard) and the nearest zombie within range cells of it, or null.
	/// </summary>
	public Dictionary<M3Slot, M3Slot> GetProtectorTargets(float range)
	{
		Dictionary<M3Slot, M3Slot> targets = new Dictionary<M3Slot, M3Slot>();
		foreach (M3Slot protector in GetSlotsSortedByPosition())
		{
			if (!protector.Active || protector.Type != M3Slot.SlotType.Special || protector.SpecialType != M3Slot.SpecialSlotType.Protector)
			{
				continue;
			}
			M3Slot best = null;
			float bestDistance = float.MaxValue;
			foreach (M3Slot slot in GetSlotsSortedByPosition())
			{
				if (slot.Active && slot.Type == M3Slot.SlotType.Conflict && slot.ConflictType == M3Slot.ConflictSlotType.Zombie)
				{
					float distance = Mathf.Abs(slot.column - protector.column) + Mathf.Abs(slot.row - protector.row);
					if (distance <= range && distance < bestDistance)
					{
						best = slot;
						bestDistance = distance;
					}
				}
			}
			targets[protector] = best;
		}
		return targets;
	}

	/// <summary>
	/// Protectors shoot their targets: the given one alone (it is then tapped for this turn), or
	/// with null every untapped one, after which all are ready again.
	/// </summary>
	public void ProtectorsAction(M3Slot protector, float range)
	{
		Dictionary<M3Slot, M3Slot> targets = GetProtectorTargets(range);
		MatchInfo kills = new MatchInfo();
		foreach (KeyValuePair<M3Slot, M3Slot> pair in targets)
		{
			bool acts = protector != null ? pair.Key == protector : pair.Key.SlotMobStatus != M3Slot.MobStatus.Tapped;
			if (acts && pair.Value != null && !kills.slots.Contains(pair.Value))
			{
				kills.slots.Add(pair.Value);
				BoardAnimationController.Main.AddAnimation("bullet", pair.Value.transform.localPosition, 0f, true);
			}
		}
		if (protector != null)
		{
			protector.SlotMobStatus = M3Slot.MobStatus.Tapped;
		}
		else
		{
			foreach (M3Slot key in targets.Keys)
			{
				key.SlotMobStatus = M3Slot.MobStatus.Untapped;
			}
		}
		if (kills.slots.size > 0)
		{
			AudioController.Main.PlaySound("gunshot_glass", false);
			BetterList<MatchInfo> matches = new BetterList<MatchInfo>();
			matches.Add(kills);
			StartCoroutine(ProtectorKills(matches));
		}
	}

	IEnumerator ProtectorKills(BetterList<MatchInfo> matches)
	{
		yield return StartCoroutine(PerformAllBoardClears(null, null, 1, matches));
		if (ObjectiveController.Main != null)
		{
			ObjectiveController.Main.CheckZombieObjective();
		}
	}

	/// <summary>
	/// Clears matches that the zombies' moves made.
	/// </summary>
	public IEnumerator ProtectorCascade(BetterList<MatchInfo> matches)
	{
		mWaitingForInput = false;
		yield return StartCoroutine(PerformAllBoardClears(null, null, 1, matches));
		mWaitingForInput = true;
	}

	/// <summary>
	/// Every BOSS_ATTACK_INTERVAL turns each boss casts at a few random gems: rock makes debris,
	/// ice freezes them, fire burns them.
	/// </summary>
	public IEnumerator CheckBossAttacks()
	{
		if (mTurnCount == 0 || mTurnCount % BOSS_ATTACK_INTERVAL != 0)
		{
			yield break;
		}
		foreach (M3Slot boss in GetSlotsSortedByPosition())
		{
			if (!boss.Active || !boss.IsBoss || boss.BossAttack == M3Slot.BossAttackType.None)
			{
				continue;
			}
			BetterList<M3Slot> candidates = new BetterList<M3Slot>();
			foreach (M3Slot slot in slots)
			{
				if (CanZombieEnter(slot))
				{
					candidates.Add(slot);
				}
			}
			BetterList<M3Slot> targets = PickRandom(candidates, BOSS_ATTACK_TARGETS);
			if (targets.size == 0)
			{
				continue;
			}
			SlotAnimation attack = new SlotAnimation();
			attack.slots = targets.ToArray();
			attack.clearOriginSlot = boss;
			PerformBossTargetAnimation(attack);
			yield return new WaitForSeconds(0.2f);
			foreach (M3Slot target in targets)
			{
				if (boss.BossAttack == M3Slot.BossAttackType.CastIce)
				{
					BoardOverlayer.Main.AddTile(AttachTile.Type.Ice, target);
				}
				else
				{
					target.Type = M3Slot.SlotType.Conflict;
					target.ConflictType = boss.BossAttack == M3Slot.BossAttackType.CastFire ? M3Slot.ConflictSlotType.Fire : M3Slot.ConflictSlotType.Debris;
				}
			}
		}
		SetFireLoopVolume();
	}

	#endregion
}
