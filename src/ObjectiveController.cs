/*
 * Runs one match-three level session. It loads a puzzle card, tracks score, cascade tiers and
 * per-objective progress, counts down moves or seconds, and decides whether the level is won,
 * failed or continues. The board reports cleared slots through GemClear and then calls EndOfTurn,
 * which checks the objectives, starts the zombie and boss phase as a coroutine, and then either
 * begins the bonus madness run, opens the out-of-moves panel or lets play go on. Objective cells
 * are matched to the card's objectives by index. The shared actionLock flag freezes scoring,
 * countdown and power-up input once a result or warning panel is up.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;

/// <summary>
/// A class that deals with specific objectives related to individual levels.
/// </summary>

public class ObjectiveController : MonoBehaviour 
{
	/// <summary>
	/// Base points for an ordinary cleared slot. GemClear multiplies every slot's points, special
	/// ones included, by cascadeMultiplier before adding them.
	/// </summary>
	public const int SCORE_NORMAL = 30;
	public const int SCORE_BONUS_M4 = 500;
	public const int SCORE_BONUS_PLATINUM = 1500;
	public const int SCORE_BONUS_M5 = 2500;
	public const int SCORE_BONUS_ZOMBIE = 1000;
	
	public const int SCORE_ZOMBIE_KILL = 250;
	/// <summary>
	/// Boss kill bonuses are chosen by boss type and added once per boss slot in each GemClear
	/// call. A boss type not listed here scores 0.
	/// </summary>
	public const int SCORE_BOSS_KILL_TANK = 10000;
	public const int SCORE_BOSS_KILL_ICY = 5000;
	public const int SCORE_BOSS_KILL_DRAKE = 7500;
	
	public const int ARMOR_NEEDED = 3;
	
	/// <summary>
	/// Lowest level number that can give loot after a win. DisplayLoot adds hammers from this
	/// level, grenades from 17 and reinforcements from 18.
	/// </summary>
	private const int MIN_LOOT_AVAIL_LEVEL = 14;
	/// <summary>
	/// Timer values below this (9 down to 0) make the limit label pulse and play a tick sound, or
	/// the end sound at 0.
	/// </summary>
	private const int TIMER_COUNTDOWN_THRESHOLD = 10;
	/// <summary>
	/// Move counts below this (4 down to 0) make the limit label pulse.
	/// </summary>
	private const int TURN_COUNTDOWN_THRESHOLD = 5;
	
	/// <summary>
	/// Set in Start and read through Main by board and UI code. It is null until the first Start
	/// has run.
	/// </summary>
	private static ObjectiveController main = null;
	
	public Objective objectiveCell;
	public Objective objectiveCell2;
	public Objective objectiveCell3;
	/// <summary>
	/// Indexed in parallel with the card's objectives array: cell i shows objective i. The array
	/// must be at least as long as any card's objective list.
	/// </summary>
	public Objective[] objectiveCells;
	public UILabel limitTitle;
	public UILabel limitLabel;
	public UILabel scoreLabel;
	public UILabel levelTitle;
	public CrisisPanel crisisPanel;
	public PreResultsPanel preResultsPanel;
	public GameObject resultsPanel;
	public GameObject failBanner;
	public GameObject optionsPanel;
	public GameObject noMovesPopup;
	public GameObject helpPanel;
	public GameObject powerupPanel;
	
	public ZombieMadness zombieMadness;
	public ComboWords comboWords;
	
	public UISprite progressBar;
	public GameObject star1_anchor;
	public GameObject star2_anchor;
	public GameObject star3_anchor;
	public SpriteAnimator starShine1;
	public SpriteAnimator starShine2;
	public SpriteAnimator starShine3;
	public GameObject blackoutOverlay;
	public GameObject topBlackoutOverlay;
	public GameObject bottomBlackoutOverlay;
	
	public GameObject tutorialGuy;
	public Animator tutorialAvatar;
	public UILabel speechLabel;
	
	public GameObject storyOverlay;
	
	public GameObject hammerTutorial;
	public GameObject grenadeTutorial;
	public GameObject protectorTutorial;
	
	public LootPanel lootPanel;
	public GameObject powerUpBuy1;
	public GameObject powerUpBuy2;
	public GameObject powerUpBuy3;
	public GameObject powerUpOwned1;
	public GameObject powerUpOwned2;
	public GameObject powerUpOwned3;
	public UILabel powerUpQty1;
	public UILabel powerUpQty2;
	public UILabel powerUpQty3;
	public GameObject powerUpObject1;
	public GameObject powerUpObject2;
	public GameObject powerUpObject3;
	public GameObject powerUpContainer1;
	public GameObject powerUpContainer2;
	public GameObject powerUpContainer3;
	public GameObject hammerTutorialText;
	public GameObject bodyguardTutorialText;
	public MapMenu mapMenu;
	
	/// <summary>
	/// Card stored by LoadLevel. Update and most scoring methods dereference it, so they rely on
	/// LoadLevel having run first.
	/// </summary>
	private PuzzleCard mPuzzleCard;
	private int score = 0;
	
	/// <summary>
	/// Rises with the number of slots cleared this turn, about one tier per three slots. EndOfTurn
	/// resets it to 1.
	/// </summary>
	private int cascadeTier = 1;
	/// <summary>
	/// Set from outside through CascadeMultiplier. It scales every per-slot score in GemClear.
	/// </summary>
	private int cascadeMultiplier = 1;
	private int turnsLeft = 0;
	private int timer = 0;
	/// <summary>
	/// Time limit from the card. It is stored only when SetTimerLimit is called with
	/// isObjectiveLimit, and every later timer display is capped at it.
	/// </summary>
	private int objectiveLimit = 0;
	private int globalTurn = 1;
	
	private bool victory = false;
	private bool bonusCascadeStarted = false;
	private bool bonusCascadeFinished = false;
	/// <summary>
	/// Moves or seconds carried into the madness bonus run once all objectives are done.
	/// </summary>
	private int extraMoves = 0;
	/// <summary>
	/// Makes sure one life is spent per level session, on the first turn that EndOfTurn processes.
	/// </summary>
	private bool lifePaid = false;
	private int cascadeGemCount = 0;
	/// <summary>
	/// One flag per star, so each star's sheen and sound play only once, when the score first
	/// crosses that goal.
	/// </summary>
	private bool[] star_reached;
	private bool hasTurnLimit = false;
	private bool hasTimerLimit = false;
	private bool receivingTimeBonus = false;
	/// <summary>
	/// While true, GemClear, the clear counters, EndOfTurn, the countdown and the power-up buttons
	/// do nothing. The result and warning flows set it; PlayOn, ClearFireAndPlayOn and tutorial
	/// setup clear it.
	/// </summary>
	private bool actionLock = false;
	private bool waitForNPC = false;
	private bool gemsClearedThisTurn = false;
	private bool bloodClearedThisTurn = false;
	private int armorCollected = 0;
	private bool specialSwap = false;
	private bool hammerUsed = false;
	private bool bodyguardUsed = false;
	/// <summary>
	/// Public and never cleared in this class. While it stays true, the +1 second reward in
	/// GemClear is not granted again.
	/// </summary>
	public bool awardedTimeBonus = false;
	/// <summary>
	/// Lets LateUpdate do the special-tutorial setup on its first call only.
	/// </summary>
	private bool lateUpdated = false;
	/// <summary>
	/// Freebie key granted in this session. CheckTutorialStep compares against it to decide whether
	/// a deal that is already claimed should still black out tiles.
	/// </summary>
	public string currentFreebie = string.Empty;
    /// <summary>
    /// SetActivePuzzle replaces this instance. It only covers the time before a level loads.
    /// </summary>
    private PuzzleProgress puzzleProgress = new PuzzleProgress();
	
	/// <summary>
	/// Starts at 1, so the controller begins paused and the countdown does not tick until something
	/// sets Paused to false once.
	/// </summary>
	private int pauseCount = 1;
	
	/// <summary>
	/// Stagger offset for moves-change indicators. Each new indicator adds 0.1 s, and Update drains
	/// the value back toward 0 using real frame time.
	/// </summary>
	private float movesIndicatorDelay;
	/// <summary>
	/// Labels for popups such as "+1" are reused: an inactive one is picked before a new one is
	/// created.
	/// </summary>
	private BetterList<UILabel> movesIndicatorPool = new BetterList<UILabel>();
	
	void Start()
	{
		main = this;
		
		// Registers the back action for the level. It toggles the options popup only when input is
		// unlocked and board animations have finished. It matches ToggleOptions, except that the
		// drop menu is not toggled.
		NoodleBackHandler.SetStateWithDelegate(NoodleBackHandler.State.LEVEL, delegate()
		{
			Debug.Log("Exiting to main menu");
			if(!actionLock && !M3Board.Main.ShouldWaitForAnimations())
			{
				SingletonMonoBehaviour<FlurryManager>.Instance.LogEvent("Drop-down Menu - Exit Clicked");
			
				if(!NGUITools.GetActive(optionsPanel))
				{
					OverlayPopup.Display(optionsPanel, false);
				}
				else
				{
					OverlayPopup.Dismiss(optionsPanel);
				}
			}
		});	
		
		// Cleared here so that no star counts as reached when the level starts.
		star_reached = new bool[3];
		star_reached[0] = false;
		star_reached[1] = false;
		star_reached[2] = false;
	}
	
	void OnEnable()
	{
		// Refreshes the power-up counts whenever saved data changes. The matching removal in
		// OnDisable stops the static event from calling into a disabled controller.
		SaveData.OnSaveDataChanged += UpdatePowerupInventory;
	}
	
	void OnDisable()
	{
		SaveData.OnSaveDataChanged -= UpdatePowerupInventory;
	}
	
	void Update()
    {
		// Runs every frame and reads the card's star goals, so it needs mPuzzleCard to be set.
		UpdateProgressBar();
		// Drains the indicator stagger, with a floor of 0.
		movesIndicatorDelay = Mathf.Max(movesIndicatorDelay - Time.deltaTime, 0f);
	}
	
	void LateUpdate()
    {
        // Runs only on the first call. For the special tutorial named on TutorialInfo, the
        // tutorial object is shown. If that tutorial's freebie deal is unclaimed, its items are
        // added, the deal is claimed and the key is recorded. Otherwise the blackout is lifted and
        // the special tutorial is cleared, so the tutorial does not block play.
        if(TutorialInfo.Main != null)
        {
            if(TutorialInfo.Main.specialTutorial == TutorialInfo.SpecialTutorial.HammerTutorial && !lateUpdated)
            {
                NGUITools.SetActive(hammerTutorial, true);
                
                if(!SaveData.CheckDealHistory(TutorialInfo.Main.FreebieString))
                {
                    SaveData.AddPowerUpInventory(PowerUps.Type.GameHammer, TutorialInfo.Main.FreeItems);
                    SaveData.ClaimDeal(TutorialInfo.Main.FreebieString);
                    currentFreebie = TutorialInfo.Main.FreebieString;
                }
                else
                {
                    BoardOverlayer.Main.UnblackoutTiles();
                    TutorialInfo.Main.specialTutorial = TutorialInfo.SpecialTutorial.None;
                    currentFreebie = string.Empty;
                }
            }
            else if (TutorialInfo.Main.specialTutorial == TutorialInfo.SpecialTutorial.GrenadeTutorial && !lateUpdated)
            {
                NGUITools.SetActive(grenadeTutorial, true);
                
                if(!SaveData.CheckDealHistory(TutorialInfo.Main.FreebieString))
                {
                    SaveData.AddPowerUpInventory(PowerUps.Type.GameGrenade, TutorialInfo.Main.FreeItems);
                    SaveData.ClaimDeal(TutorialInfo.Main.FreebieString);
                    currentFreebie = TutorialInfo.Main.FreebieString;
                }
                else
                {
                    BoardOverlayer.Main.UnblackoutTiles();
                    TutorialInfo.Main.specialTutorial = TutorialInfo.SpecialTutorial.None;
                    currentFreebie = string.Empty;
                }
            }
        }
        
        if(TutorialInfo.Main != null)
        {
            // Same handling for the protector tutorial, giving reinforcement items.
            if(TutorialInfo.Main.specialTutorial == TutorialInfo.SpecialTutorial.ProtectorTutorial && !lateUpdated)
            {
                NGUITools.SetActive(protectorTutorial, true);
                
                if(!SaveData.CheckDealHistory(TutorialInfo.Main.FreebieString))
                {
                    SaveData.AddPowerUpInventory(PowerUps.Type.GameReinforce, TutorialInfo.Main.FreeItems);
                    SaveData.ClaimDeal(TutorialInfo.Main.FreebieString);
                    currentFreebie = TutorialInfo.Main.FreebieString;
                }
                else
                {
                    BoardOverlayer.Main.UnblackoutTiles();
                    TutorialInfo.Main.specialTutorial = TutorialInfo.SpecialTutorial.None;
                    currentFreebie = string.Empty;
                }
            }
        }
		
		// Set after the checks above, so the free items can be granted at most once per session.
		lateUpdated = true;
	}
	
	public static ObjectiveController Main
	{
		get
		{
			return main;
		}
	}
	
	/// <summary>
	/// Works as a pause counter. Each true adds one and each false removes one, with a floor of 0,
	/// and the controller is paused while the count is above 0. Two callers that set true need two
	/// falses before the timer resumes.
	/// </summary>
	public bool Paused
	{
		get
		{
			return pauseCount > 0;
		}
		set
		{
			if(value)
			{
				pauseCount++;
			}
			else
			{
				pauseCount = Mathf.Max(pauseCount - 1, 0);
			}
		}
	}
	
	/// <summary>
	/// Entry point for a level. It stores the card, places the star markers, loads spawn settings
	/// and objectives, starts the tutorial-check and countdown coroutines, applies pre-game
	/// power-ups, sets the title and music, and loads the background.
	/// </summary>
	public void LoadLevel() 
	{
		mPuzzleCard = Puzzle.Main.Card;
		
		if(mPuzzleCard.starGoals.Length >= 3)
		{
			UIAnchor star1_anchor_comp = star1_anchor.GetComponent<UIAnchor>();
			UIAnchor star2_anchor_comp = star2_anchor.GetComponent<UIAnchor>();
			
			// Places the first two star markers along the bar as a fraction of the three-star
			// goal. Goals of 1000, 2000 and 4000 put them at 0.25 and 0.5. This is skipped when
			// the card has fewer than three goals.
			star1_anchor_comp.relativeOffset = new Vector2((float)mPuzzleCard.starGoals[0]/mPuzzleCard.starGoals[2], 0);
			star2_anchor_comp.relativeOffset = new Vector2((float)mPuzzleCard.starGoals[1]/mPuzzleCard.starGoals[2], 0);
		}
		
		LoadPuzzle();
		
		// Waits until the end of the frame, so the board set up this frame exists before any
		// tutorial blackout is applied.
		StartCoroutine(FirstFrameTutorialStep());
		StartCoroutine(Countdown());
		
		// Each pre-game power-up flag is cleared as it is used, so it applies to this level only:
		// three gold tiles, two platinum tiles or one super tile.
		if(SingletonMonoBehaviour<SceneManager>.Instance.PowerUp1)
		{
			SingletonMonoBehaviour<SceneManager>.Instance.PowerUp1 = false;
			M3Board.Main.CreateSpecialTiles(M3Slot.SpecialSlotType.Gold, 3, false, 1);
		}
		
		if(SingletonMonoBehaviour<SceneManager>.Instance.PowerUp2)
		{
			SingletonMonoBehaviour<SceneManager>.Instance.PowerUp2 = false;
			M3Board.Main.CreateSpecialTiles(M3Slot.SpecialSlotType.Platinum, 2, false, 1);
		}
		
		if(SingletonMonoBehaviour<SceneManager>.Instance.PowerUp3)
		{
			SingletonMonoBehaviour<SceneManager>.Instance.PowerUp3 = false;
			M3Board.Main.CreateSpecialTiles(M3Slot.SpecialSlotType.Super, 1, false, 1);
		}
		
		levelTitle.text = "Level " + SingletonMonoBehaviour<SceneManager>.Instance.CurrentLevelData.Level.ToString();
		
		UpdatePowerupInventory();
		
		AudioController.Main.PlayMusic("puzzle_music");
		
		UITexture display = GameObject.Find("Background Display").GetComponent<UITexture>();
		// Loads the texture from Resources using the card's art name. The display object is looked
		// up by its scene name.
		display.mainTexture = Resources.Load<Texture2D>("Background/" + mPuzzleCard.levelBackgroundArtName);
	}
	
	IEnumerator FirstFrameTutorialStep()
	{
		yield return new WaitForEndOfFrame();
		CheckTutorialStep();
	}
	
	/// <summary>
	/// Copies spawn settings from the card to the board. Card chances are percents, so 25 becomes
	/// 0.25. Any spawn type the level does not use gets a chance of 0 and a cap of 0.
	/// </summary>
	void LoadPuzzle()
	{
		if(mPuzzleCard.ObjectiveMask[(int)PuzzleObjective.Type.Boss])
		{
			AudioController.Main.PlaySound("boss_angry");
		}
		
		if(mPuzzleCard.ZombieHorde)
		{
			HordeLayer.Main.SpawnHordeWave();
		}
		
		if(mPuzzleCard.ObjectiveMask[(int)PuzzleObjective.Type.Ingredient])
		{
			M3Board.Main.ingredientSpawnMod.IngredientSpawnChance = mPuzzleCard.IngredientSpawnChance/100f;
			M3Board.Main.ingredientSpawnMod.IngredientCap = mPuzzleCard.IngredientCap;
		}
		else
		{
			M3Board.Main.ingredientSpawnMod.IngredientSpawnChance = 0f;
			M3Board.Main.ingredientSpawnMod.IngredientCap = 0;
		}
		
		// Time-bonus pickups spawn only on levels with a time limit.
		if(mPuzzleCard.Objective_TimeLimit > 0)
		{
			M3Board.Main.ingredientSpawnMod.TimeBonusChance = mPuzzleCard.TimedBonusChance/100f;
			M3Board.Main.ingredientSpawnMod.TimeBonusCap = mPuzzleCard.TimedBonusCap;
		}
		else
		{
			M3Board.Main.ingredientSpawnMod.TimeBonusChance = 0f;
			M3Board.Main.ingredientSpawnMod.TimeBonusCap = 0;
		}
		
		if(mPuzzleCard.ObjectiveMask[(int)PuzzleObjective.Type.Cache])
		{
			M3Board.Main.ingredientSpawnMod.CacheSpawnChance = mPuzzleCard.CacheSpawnChance/100f;
			M3Board.Main.ingredientSpawnMod.CacheCap = mPuzzleCard.CacheCap;
		}
		else
		{
			M3Board.Main.ingredientSpawnMod.CacheSpawnChance = 0f;
			M3Board.Main.ingredientSpawnMod.CacheCap = 0;
		}
		
		// set objectives
		SetActivePuzzle(mPuzzleCard);
	}
	
	
	/// <summary>
	/// Shows and resets the cell at the same index as the objective, then binds the objective to
	/// it.
	/// </summary>
	void CreateObjective(int index, PuzzleObjective objective)
	{
		NGUITools.SetActive(objectiveCells[index].gameObject, true);
		objectiveCells[index].Reset();
		objectiveCells[index].LoadModel(objective);
	}

	int GetObjectiveTimerLimit()
	{
		return objectiveLimit;
	}
	
	/// <summary>
	/// Switches the level to timer mode and shows the timer. The shown value is min(limit,
	/// objectiveLimit): with objectiveLimit 60, a limit of 65 shows 60. Because objectiveLimit
	/// starts at 0, the first call must pass isObjectiveLimit, or every display reads 0.
	/// </summary>
	void SetTimerLimit(int limit, bool isObjectiveLimit = false)
	{
		if(isObjectiveLimit)
		{
			objectiveLimit = limit;
		}
		
		timer = Mathf.Min(limit, objectiveLimit);
        hasTurnLimit = false;
        hasTimerLimit = true;
        limitTitle.text = "TIME:";
		limitLabel.text = timer.ToString();
		
		// Each call repeats the check, so the tick sound plays once per second as the countdown
		// runs.
		if(timer < TIMER_COUNTDOWN_THRESHOLD)
		{
			TweenPulse.Begin(limitLabel.gameObject, .2f, 2f);
			if(timer > 0)
			{
				AudioController.Main.PlaySound("timer");
			}
			else
			{
				AudioController.Main.PlaySound("timer_end");
			}
		}
	}
	
	/// <summary>
	/// Switches the level to moves mode. turnsLeft mirrors the limit for HasTimeOrTurns.
	/// </summary>
	void SetTurnLimit(int limit)
	{
		turnsLeft = limit;
		hasTurnLimit = true;
        hasTimerLimit = false;
        limitTitle.text = "MOVES:";
        limitLabel.text = turnsLeft.ToString();
		
		if(turnsLeft < TURN_COUNTDOWN_THRESHOLD)
		{
			TweenPulse.Begin(limitLabel.gameObject, .2f, 2f);
		}
	}
	
	/// <summary>
	/// In moves mode, true while moves remain; in timer mode, true while seconds remain; with no
	/// limit, always true.
	/// </summary>
	public bool HasTimeOrTurns()
	{
		return hasTurnLimit ? turnsLeft > 0 : hasTimerLimit ? timer > 0 : true;
	}

    /// <summary>
    /// Used for levels without a limit: both labels are emptied.
    /// </summary>
    void SetBlankLimit()
    {
        hasTurnLimit = false;
        hasTurnLimit = false;

        limitTitle.text = string.Empty;
        limitLabel.text = string.Empty;
    }
	
	/// <summary>
	/// Scores one group of cleared slots and updates objective progress. The first pass handles,
	/// per slot, the tier, points, objective counts, kills and time bonus. Next, one slot is picked
	/// for the score popup and score cells are updated. A second pass updates kill and boss cells
	/// and the blood flag. The method returns at once under actionLock. slots must be non-empty,
	/// because the popup falls back to the middle slot.
	/// </summary>
	public void GemClear(M3Slot[] slots)
	{
		if(actionLock)
        {
			return;
		}
		int groupScore = 0;
		
		// Records the bosses and zombies already handled in this call. The inner loop visits every
		// objective for each slot, and without these the same kill would count once per objective.
		Dictionary<M3Slot, int> bossKills = new Dictionary<M3Slot, int>();
		BetterList<M3Slot> zombieKills = new BetterList<M3Slot>();
		
		for(int i = 0; i < slots.Length; i++)
		{
			M3Slot m3slot = slots[i];
			
			// adjust cascading multiplier if needed
			
			cascadeGemCount++;

			// Example: slot 4 gives 4/3 = 1.33 > 1, so the tier becomes 2; slot 7 gives 2.33 > 2,
			// so the tier becomes 3. The tier tracks ceil(count/3), with a minimum of 1.
			if (cascadeGemCount / 3f > cascadeTier)
			{
				cascadeTier++;
			}
			
			// Picks points by special type. Special types not listed keep the normal 30. Example:
			// an M5 slot with a multiplier of 2 scores 5000.
			int pointsForGem = SCORE_NORMAL;
			string source = "Normal";
			if(m3slot.Type == M3Slot.SlotType.Special)
			{
				if(m3slot.SpecialType == M3Slot.SpecialSlotType.None)
				{
					pointsForGem = SCORE_BONUS_M4;
					source = "M4 Line";
				}
				else if(m3slot.SpecialType == M3Slot.SpecialSlotType.Ghost)
				{
					pointsForGem = SCORE_BONUS_PLATINUM;
					source = "T5 Pulse";
				}
				else if(m3slot.SpecialType == M3Slot.SpecialSlotType.Super)
				{
					pointsForGem = SCORE_BONUS_M5;
					source = "M5 Grenade";
				}
				else if(m3slot.SpecialType == M3Slot.SpecialSlotType.Crucible)
				{
					pointsForGem = SCORE_BONUS_ZOMBIE;
					source = "Bonus Zombie";
				}
			}
			
			pointsForGem *= cascadeMultiplier;
			
			ScorePoints(pointsForGem, source);
			groupScore += pointsForGem;
			
			for(int j = 0; j < mPuzzleCard.objectives.Length; j++)
            {
				PuzzleObjective objective = mPuzzleCard.objectives[j];
				Objective cell = objectiveCells[j];
				
				if(objective.type == PuzzleObjective.Type.Color)
                {
					if(m3slot.Coloured && (m3slot.BasicType == objective.gemType))
                    {
						// Progress counts at once. The visible cell advances only when the
						// indicator animation finishes, and only while it shows less than the
						// goal.
						objective.progress++;
						
						if(cell.Score < objective.goal)
						{
							BoardIndicatorLayer.Main.DisplayGemObjective(m3slot, delegate()
							{
								cell.Score++;
							});
						}
					}
				}
				else if(objective.type == PuzzleObjective.Type.Clear)
				{
					// Brick progress is applied through BrickClear in the indicator callback, so
					// it counts when the animation ends and is dropped if actionLock has been set
					// by then.
					if(objective.clearType == PuzzleObjective.ClearType.Brick && m3slot.Type == M3Slot.SlotType.Conflict && m3slot.ConflictType == M3Slot.ConflictSlotType.Debris)
					{
						if(cell.Score < objective.goal)
                        {	
							BoardIndicatorLayer.Main.DisplayGemObjective(m3slot, delegate()
							{
								BrickClear();
							});
						}
					}
                    else if (objective.clearType == PuzzleObjective.ClearType.Vault && m3slot.Type == M3Slot.SlotType.Conflict && m3slot.ConflictType == M3Slot.ConflictSlotType.Vault)
                    {
                        // Vault and fire progress count immediately. Fire counts here only for
                        // objectives that are not clear-all; clear-all fire objectives are judged
                        // by the board's fire count in ProcessActivePuzzle.
                        if (cell.Score < objective.goal)
                        {
                            VaultClear();
                        }
                    }
					else if(objective.clearType == PuzzleObjective.ClearType.Fire && m3slot.Type == M3Slot.SlotType.Conflict && m3slot.ConflictType == M3Slot.ConflictSlotType.Fire && !objective.clearAll)
					{
						if(cell.Score < objective.goal)
                        {
							FireClear();
						}
					}
				}
				else if(objective.type == PuzzleObjective.Type.Ingredient && m3slot.Type == M3Slot.SlotType.Special && m3slot.SpecialType == M3Slot.SpecialSlotType.Ingredient)
				{
					objective.progress++;
					// Keeps the ingredient cap from exceeding what is still needed. With goal 5
					// and progress now 4, one ingredient remains; a cap of 3 is greater than 1, so
					// it drops to 2. The cap falls by one per ingredient.
					if(M3Board.Main.ingredientSpawnMod.IngredientCap > objective.goal - objective.progress)
						M3Board.Main.ingredientSpawnMod.IngredientCap--;
				}
				// Kill and boss progress are added once per matching objective, while the lifetime
				// statistics are counted once per slot.
				if(m3slot.Type == M3Slot.SlotType.Conflict && m3slot.ConflictType == M3Slot.ConflictSlotType.Zombie)
				{
					if(objective.type == PuzzleObjective.Type.Kill)
					{
						ScoreKill(PuzzleObjective.Type.Kill);
					}
					if(!zombieKills.Contains(m3slot))
					{
						SaveData.TotalZombiesKilled++;
						zombieKills.Add(m3slot);
					}
				}
				else if(m3slot.IsBoss)
				{
					if(objective.type == PuzzleObjective.Type.Boss)
					{
						ScoreKill(PuzzleObjective.Type.Boss);
					}
					if(!bossKills.ContainsKey(m3slot))
					{
						SaveData.TotalBossesKilled++;
						int killScore = 0;
						if(m3slot.BossType == M3Slot.BossEnemyType.Grampa)
						{
							killScore = SCORE_BOSS_KILL_TANK;
						}
						else if(m3slot.BossType == M3Slot.BossEnemyType.Icy)
                        {
							killScore = SCORE_BOSS_KILL_ICY;
						}
                        else if (m3slot.BossType == M3Slot.BossEnemyType.Drake)
                        {
                            killScore = SCORE_BOSS_KILL_DRAKE;
                        }
						
						// The boss score is kept so it can be added to the score objective's cell
						// below.
						bossKills.Add(m3slot, killScore);
						
						// Only score kills once...
						ScorePoints(killScore);
					}
				}
			}
			
			// Process for giving out extra time in Frenzy Mode
			if(!M3Board.Main.BonusCascading)
            {
				// Applies only on timer levels outside the bonus cascade. A slot with timeBonus
				// adds 5 seconds when its indicator lands, and receivingTimeBonus holds off the
				// time-out checks until then. Otherwise the last slot of the call adds 1 second,
				// if that reward has not been given yet. The Limit setter caps the result: with a
				// 60-second limit, 58 + 5 becomes 60.
				if(hasTimerLimit)
				{
					if(m3slot.timeBonus)
					{
						receivingTimeBonus = true;
						awardedTimeBonus = true;
						BoardIndicatorLayer.Main.DisplayTimeBonus(m3slot, delegate()
						{
							puzzleProgress.Limit += 5;
							SetTimerLimit(puzzleProgress.Limit);
							
							receivingTimeBonus = false;
							PulseMovesLeft();
						});
					}
					else if(!awardedTimeBonus && i == slots.Length - 1)
					{
						awardedTimeBonus = true;
						puzzleProgress.Limit += 1;
						SetTimerLimit(puzzleProgress.Limit);
						IndicateMovesChange("+1");
					}
				}
			}
		}
		
		// search for true ScoreDisplay token
		//   set if found, set flag to true
		
		bool displayFound = false;
		// The popup appears on the first slot flagged ScoreDisplay, and that flag is consumed.
		// With no flag it appears on the middle slot: with 5 slots, index 2.
		M3Slot displaySlot = null;
		foreach(M3Slot m3slot in slots)
		{
			if(m3slot.ScoreDisplay)
			{
				m3slot.ScoreDisplay = false;
				displayFound = true;
				displaySlot = m3slot;
				break;
			}
		}
		
		if(!displayFound)
		{
			displaySlot = slots[slots.Length/2];
		}
		
		// Only the first Score objective gets the animated group total. Its cell grows when the
		// popup finishes, while boss kill scores are added to it straight away. The popup scale
		// comes from the current tier.
		if (mPuzzleCard.ObjectiveMask[(int)PuzzleObjective.Type.Score]) // show groupscore
        {
			for(int i = 0; i < mPuzzleCard.objectives.Length; i++)
            {
				PuzzleObjective objective = mPuzzleCard.objectives[i];
				
				if(objective.type == PuzzleObjective.Type.Score)
                {
					Objective cell = objectiveCells[i];
					if(cell.Score < objective.goal)
                    {
						BoardIndicatorLayer.Main.DisplayScoreObjective(displaySlot, groupScore.ToString(), CascadeScaleTranslation(cascadeTier), delegate()
						{
							cell.Score += groupScore;
						});
					}
                    else
                    {
						BoardIndicatorLayer.Main.DisplayScore(displaySlot, groupScore.ToString(), CascadeScaleTranslation(cascadeTier));
					}
					
					// append boss kill scores if any
					foreach(M3Slot key in bossKills.Keys)
                    {
						cell.Score += bossKills[key];
					}
					
					break;
				}
			}
		}
		else
		{
			// count progress for score objectives so we have a score
			for(int i = 0; i < mPuzzleCard.objectives.Length; i++)
            {
				PuzzleObjective objective = mPuzzleCard.objectives[i];
				Objective cell = objectiveCells[i];
				
				// skip low value point quota objectives
				if(objective.type != PuzzleObjective.Type.Score
					&& objective.type != PuzzleObjective.Type.Color
					&& objective.type != PuzzleObjective.Type.Kill
						&& objective.type != PuzzleObjective.Type.Boss)
				{
					// Mirrors the stored progress into the cell for objective types other than
					// these four. Score, Color, Kill and Boss cells are updated by indicator
					// callbacks or the loops around this one.
					cell.Score = objective.progress;
				}
			}
			BoardIndicatorLayer.Main.DisplayScore(displaySlot, groupScore.ToString(), CascadeScaleTranslation(cascadeTier));
		}
		
		// Lets EndOfTurn process this turn.
		gemsClearedThisTurn = true;

		bool hasZombieKills = false;

		for(int i = 0; i < slots.Length; i++)
        {
			M3Slot m3slot = slots[i];
			
			if(m3slot.Type == M3Slot.SlotType.Conflict && m3slot.ConflictType == M3Slot.ConflictSlotType.Bleed)
			{
				bloodClearedThisTurn = true;
			}
			else if(m3slot.Type == M3Slot.SlotType.Conflict && m3slot.ConflictType == M3Slot.ConflictSlotType.Zombie)
			{
				hasZombieKills = true;
				
				for(int j = 0; j < mPuzzleCard.objectives.Length; j++)
                {
					PuzzleObjective objective = mPuzzleCard.objectives[j];
					Objective cell = objectiveCells[j];
					
					if(objective.type == PuzzleObjective.Type.Kill)
                    {
						if(cell.Score < objective.goal)
                        {
							// Each zombie slot animates one kill into every Kill cell that is
							// still below its goal.
							BoardIndicatorLayer.Main.DisplayKillObjective(m3slot, delegate()
							{
								cell.Score++;
							});
						}
					}
				}
			}
			else if(m3slot.IsBoss)
			{
				for(int j = 0; j < mPuzzleCard.objectives.Length; j++)
                {
					PuzzleObjective objective = mPuzzleCard.objectives[j];
					Objective cell = objectiveCells[j];
					
					// Boss cells advance at once, by one per boss slot, and stop at the goal.
					if(objective.type == PuzzleObjective.Type.Boss && cell.Score < objective.goal)
                    {
						cell.Score++;
					}
				}
			}
		}
		
		if(hasZombieKills)
        {
			AudioController.Main.PlaySound("zombie_death");
		}
	}
	
	/// <summary>
	/// Resolves a turn only when something happened: a gem clear, the end of madness, or a special
	/// swap. In order, it checks objectives and may start the NPC phase, announces the cascade, and
	/// resets the tier. It then decides the result only when no protector action is pending or the
	/// level is won. Finally it resets the per-turn flags, spends a life once, and advances the
	/// tutorial and turn counter outside madness.
	/// </summary>
	public void EndOfTurn()
	{
        if (actionLock)
        {
            return;
        }
		
		if(gemsClearedThisTurn || MadnessEnded || specialSwap)
        {
			ProcessActivePuzzle();
			
			// process for Winters protectors
			Dictionary<M3Slot, M3Slot> protectorTargets = M3Board.Main.GetProtectorTargets(255);
			// A protector that has a target and is not tapped means NPC actions are still pending,
			// so the out-of-moves checks wait for a later turn.
			bool NPCHasAction = false;
			
			foreach(M3Slot protector in protectorTargets.Keys)
            {
				if(protectorTargets[protector] != null && protector.SlotMobStatus != M3Slot.MobStatus.Tapped)
                {
					NPCHasAction = true;
					break;
				}
			}
			
			if(!MadnessStarted)
			{
				// Runs before the reset below, so it uses this turn's tier.
				AnnounceCascade(cascadeTier);
			}
			
			cascadeTier = 1;
			cascadeGemCount = 0;
			
			if(!NPCHasAction || victory)
            {
				// On victory, the first pass starts madness with the saved extras. Once madness is
				// running, a later pass finishes the level.
				if(victory)
                {
					//if there are any last minute bonus madness cascades, start them and do not progress forward with the game.
					if(!MadnessStarted)
					{
						zombieMadness.Madness(extraMoves);
					}
					else
					{
						PassLevel();
					}
				}
				else if(hasTurnLimit) // no npc action and has limit
                {
					if(puzzleProgress.Limit <= 5)
					{
						PulseMovesLeft();
					}
					// At 0 moves or fewer, the out-of-moves panel opens and locks input.
					if(puzzleProgress.Limit <= 0)
					{
						SingletonMonoBehaviour<FlurryManager>.Instance.LogEvent("Out of Moves Popup - Displayed", "Level = "+ SingletonMonoBehaviour<SceneManager>.Instance.CurrentLevelData.ToString());
						WarningNoMoves();
					}
				}
				else if(hasTimerLimit && puzzleProgress.Limit <= 0 && !receivingTimeBonus)
                {
					// On timer levels, this check is skipped while a time bonus animation is still
					// pending.
					SingletonMonoBehaviour<FlurryManager>.Instance.LogEvent("Out of Time Popup - Displayed", "Level = "+ SingletonMonoBehaviour<SceneManager>.Instance.CurrentLevelData.Level.ToString());
					WarningNoMoves();
				}
			}
			
			gemsClearedThisTurn = false;
			specialSwap = false;
			hammerUsed = false;
			bodyguardUsed = false;
			bloodClearedThisTurn = false;
			
			if(!lifePaid)
			{
				// Paid once per session. PassLevel gives a life back when the count is under the
				// maximum.
				SaveData.Lives--;
				lifePaid = true;
			}
			
			if(!MadnessStarted)
			{
				// During madness, the tutorial step and the turn counter stay where they are.
				CheckTutorialStep();
				globalTurn++;
			}
		}
	}
	
	/// <summary>
	/// Called once per processed turn. Survive objectives gain 1, and the level fails if no
	/// survivors remain. The horde cycle count gains 1, then the finished check runs. A clear-all
	/// fire or ice objective needs the board free of those tiles; any other objective needs
	/// progress ≥ goal. A card with no objectives counts as finished.
	/// </summary>
	private void ProcessActivePuzzle()
	{
		for(int i = 0; i < mPuzzleCard.objectives.Length; i++)
		{
			PuzzleObjective objective = mPuzzleCard.objectives[i];
			Objective cell = objectiveCells[i];
			
			if(objective.type == PuzzleObjective.Type.Survive)
			{
				objective.progress++;
				cell.Score = objective.progress;
				
				if(M3Board.Main.GetNumSurvivors() == 0 && !actionLock && !victory)
				{
					FailLevel();
				}
			}
		}
		
		puzzleProgress.cycles++;
		
		bool Finished = true;
		for(int i = 0; i < mPuzzleCard.objectives.Length; i++)
		{
			PuzzleObjective objective = mPuzzleCard.objectives[i];
			
			if(objective.type == PuzzleObjective.Type.Clear && objective.clearType == PuzzleObjective.ClearType.Fire && objective.clearAll)
			{
				if(M3Board.Main.GetNumFireTiles() > 0)
				{
					Finished = false;
				}
			}
			else if(objective.type == PuzzleObjective.Type.Clear && objective.clearType == PuzzleObjective.ClearType.Ice && objective.clearAll)
			{
				if(M3Board.Main.GetNumIceTiles() > 0)
				{
					Finished = false;
				}
			}
			else if(objective.progress < objective.goal)
			{
				Finished = false;
			}
		}
		
		// check if objective completed, starts level complete phase
		
		if(Finished)
		{
			// For example, with 7 moves left extraMoves grows by 7. A NoLimit card always adds 15.
			extraMoves += mPuzzleCard.ObjectiveMask[(int)PuzzleObjective.Type.NoLimit] ? 15 : puzzleProgress.Limit;
			
			victory = true;
		}
		
		// The NPC phase is skipped once the level is won, or in a turn where the hammer or the
		// bodyguard was used.
		if(!victory && !hammerUsed && !bodyguardUsed)
		{
			StartCoroutine(TriggerNPCBattle());
		}
	}

    /// <summary>
    /// Forces an end-of-turn pass when the kill or boss goal is reached outside a normal gem clear.
    /// SpecialSwap lets EndOfTurn go ahead without a gem clear.
    /// </summary>
    public void CheckZombieObjective()
    {
        if (mPuzzleCard.ObjectiveMask[(int)PuzzleObjective.Type.Kill] && mPuzzleCard.GetProgressForType(PuzzleObjective.Type.Kill) >= mPuzzleCard.GetGoalForType(PuzzleObjective.Type.Kill) && !victory)
        {
            SpecialSwap = true;
            EndOfTurn();
        }
        else if(mPuzzleCard.ObjectiveMask[(int)PuzzleObjective.Type.Boss] && mPuzzleCard.GetProgressForType(PuzzleObjective.Type.Boss) >= mPuzzleCard.GetGoalForType(PuzzleObjective.Type.Boss) && !victory)
        {
            SpecialSwap = true;
            EndOfTurn();
        }
    }
	
	/// <summary>
	/// Runs the NPC phase, waiting for board animations after each step: zombies move, new matches
	/// cascade through protectors, bosses attack, protectors act, and a horde wave may spawn.
	/// waitForNPC stays true for the whole sequence.
	/// </summary>
	IEnumerator TriggerNPCBattle()
	{
		waitForNPC = true;
		
		M3Board.Main.MoveZombies();
		
		while(M3Board.Main.ShouldWaitForAnimations())
		{
			yield return new WaitForEndOfFrame();
		}
		
		// refresh after zombie movement
		
		if(M3Board.Main.CheckForMatches(null, null).size > 0)
		{
			// Runs the match check again, and the fresh result is what the cascade receives.
			M3Board.Main.StartCoroutine(M3Board.Main.ProtectorCascade(M3Board.Main.CheckForMatches(null, null)));
		}
		
		while(M3Board.Main.ShouldWaitForAnimations())
		{
			yield return new WaitForEndOfFrame();
		}
		
		yield return StartCoroutine(M3Board.Main.CheckBossAttacks());
		
		while(M3Board.Main.ShouldWaitForAnimations())
		{
			yield return new WaitForEndOfFrame();
		}
		
		M3Board.Main.ProtectorsAction(null, 255);
		
		while(M3Board.Main.ShouldWaitForAnimations())
		{
			yield return new WaitForEndOfFrame();
		}
		
		if(mPuzzleCard.ZombieHorde)
		{
			// An empty board fast-forwards the wave timer. With SpawnRate 6 and MaxInstantSpawn 2,
			// cycles of 1 jumps to 4, so the next wave comes after 2 more turns instead of 5.
			if(M3Board.Main.GetNumZombies() == 0 && puzzleProgress.cycles < (mPuzzleCard.SpawnRate - mPuzzleCard.MaxInstantSpawn))
			{
				puzzleProgress.cycles = mPuzzleCard.SpawnRate - mPuzzleCard.MaxInstantSpawn;
			}
			
			// A new wave spawns once cycles reaches SpawnRate, unless the level is won; the count
			// then restarts at 0.
			if(puzzleProgress.cycles >= mPuzzleCard.SpawnRate && !victory)
			{
				HordeLayer.Main.SpawnHordeWave();
				puzzleProgress.cycles= 0;
				M3Board.Main.StartCoroutine(M3Board.Main.CheckForSlotRefreshing());
			}
		}
		
		waitForNPC = false;
	}
	
	void SetActivePuzzle(PuzzleCard card)
	{
        PuzzleProgress activePuzzle = new PuzzleProgress();

        // maxLimit is 0 on turn levels, so there is no cap. On timed levels it is the time limit,
        // which caps later additions. Limit starts at the turn limit if there is one, otherwise at
        // the time limit.
        activePuzzle.maxLimit = card.Objective_TurnLimit > 0 ? 0 : card.Objective_TimeLimit;
        activePuzzle.Limit = card.Objective_TurnLimit > 0 ? card.Objective_TurnLimit : card.Objective_TimeLimit;
		
        puzzleProgress = activePuzzle;
	
		for(int i = 0; i < card.objectives.Length; i++)
		{
			// Progress is stored on the card's objective objects, so it is reset to 0 here before
			// each cell is bound.
			card.objectives[i].progress = 0;
			CreateObjective(i, card.objectives[i]);
		}
		
		// Mode priority: the NoLimit flag wins, then a turn limit, then a time limit; with none of
		// these the limit display is blank.
		if(card.ObjectiveMask[(int)PuzzleObjective.Type.NoLimit])
		{
			SetBlankLimit();
		}
		else if(card.Objective_TurnLimit > 0)
		{
			SetTurnLimit(card.Objective_TurnLimit);
		}
		else if(card.Objective_TimeLimit > 0)
		{
			SetTimerLimit(card.Objective_TimeLimit, true);
		}
        else
        {
            SetBlankLimit();
        }
		
		// Normal levels show the crisis intro panel. Tutorial levels skip it, unlock input
		// directly and log the start of play.
		if(!IsTutorial())
		{
			NGUITools.SetActive(crisisPanel.gameObject, true);
			crisisPanel.Setup(card);
		}
		else
		{
            NGUITools.SetActive(crisisPanel.gameObject, false);

			Main.ActionLock = false;
			SingletonMonoBehaviour<LoggingManager>.Instance.StartPlay(SingletonMonoBehaviour<SceneManager>.Instance.CurrentLevelData);
		}
	}
	
	/// <summary>
	/// Spends one move per call. It has no effect on timed or unlimited levels.
	/// </summary>
	public void TurnTaken()
	{
		if(hasTurnLimit)
		{
	        puzzleProgress.Limit--;
            SetTurnLimit(puzzleProgress.Limit);
		}
	}

	/// <summary>
	/// Adds to the running total and to the card's Score objective progress, if the card has one.
	/// Objective cells are not touched here.
	/// </summary>
	public void ScorePoints(int points, string source = "???")
    {
		score += points;
		scoreLabel.text = score.ToString();
		
		PuzzleObjective objective = mPuzzleCard.GetObjectiveForType(PuzzleObjective.Type.Score);
		
		if(objective != null)
		{
			objective.progress += points;
		}
	}

	/// <summary>
	/// Adds one to the progress of the card's objective of this type, if there is one.
	/// </summary>
	public void ScoreKill(PuzzleObjective.Type type)
	{
		PuzzleObjective objective = mPuzzleCard.GetObjectiveForType(type);
		
		if(objective != null)
		{
			objective.progress ++;
		}
	}

	/// <summary>
	/// Scores a special type outside GemClear. Types not listed here score 0.
	/// </summary>
	public void ScorePoints(M3Slot.SpecialSlotType type)
	{
		int pointsForGem = 0;
		if(type == M3Slot.SpecialSlotType.None)
		{
			pointsForGem = SCORE_BONUS_M4;
		}
		if(type == M3Slot.SpecialSlotType.Platinum)
		{
			pointsForGem = SCORE_BONUS_PLATINUM;
		}
		if(type == M3Slot.SpecialSlotType.Super)
		{
			pointsForGem = SCORE_BONUS_M5;
		}
		ScorePoints(pointsForGem);
	}

	/// <summary>
	/// All the clear counters below follow this pattern. They do nothing under actionLock;
	/// otherwise they add 1 to every Clear objective of the matching kind and copy the new count
	/// into its cell. Counts are not capped at the goal.
	/// </summary>
	public void BrushClear()
	{
		if(actionLock)
			return;
		
		for(int i = 0; i < mPuzzleCard.objectives.Length; i++)
		{
			PuzzleObjective objective = mPuzzleCard.objectives[i];
			Objective cell = objectiveCells[i];
			
			if(objective.type == PuzzleObjective.Type.Clear && objective.clearType == PuzzleObjective.ClearType.Paint)
			{
				objective.progress++;
				cell.Score = objective.progress;
			}
		}
	}
	
	public void BrickClear()
	{
		if(actionLock)
			return;
		
		for(int i = 0; i < mPuzzleCard.objectives.Length; i++)
		{
			PuzzleObjective objective = mPuzzleCard.objectives[i];
			Objective cell = objectiveCells[i];
			
			if(objective.type == PuzzleObjective.Type.Clear && objective.clearType == PuzzleObjective.ClearType.Brick)
			{
				objective.progress++;
				cell.Score = objective.progress;
			}
		}
	}
	
	public void FenceClear()
	{
		if(actionLock)
			return;
		
		for(int i = 0; i < mPuzzleCard.objectives.Length; i++)
		{
			PuzzleObjective objective = mPuzzleCard.objectives[i];
			Objective cell = objectiveCells[i];
			
			if(objective.type == PuzzleObjective.Type.Clear && objective.clearType == PuzzleObjective.ClearType.Fence)
			{
				objective.progress++;
				cell.Score = objective.progress;
			}
		}
	}
	
	public void CrateClear()
	{
		if(actionLock)
			return;
		
		for(int i = 0; i < mPuzzleCard.objectives.Length; i++)
		{
			PuzzleObjective objective = mPuzzleCard.objectives[i];
			Objective cell = objectiveCells[i];
			
			if(objective.type == PuzzleObjective.Type.Clear && objective.clearType == PuzzleObjective.ClearType.Crate)
			{
				objective.progress++;
				cell.Score = objective.progress;
			}
		}
	}

    public void VaultClear()
    {
        if (actionLock)
            return;

        for (int i = 0; i < mPuzzleCard.objectives.Length; i++)
        {
            PuzzleObjective objective = mPuzzleCard.objectives[i];
            Objective cell = objectiveCells[i];

            if (objective.type == PuzzleObjective.Type.Clear && objective.clearType == PuzzleObjective.ClearType.Vault)
            {
                objective.progress++;
                cell.Score = objective.progress;
            }
        }
    }

	/// <summary>
	/// Also counts toward clear-all fire objectives, but those are judged by the board's fire tile
	/// count in ProcessActivePuzzle.
	/// </summary>
	public void FireClear()
	{
		if(actionLock)
			return;
		
		for(int i = 0; i < mPuzzleCard.objectives.Length; i++)
		{
			PuzzleObjective objective = mPuzzleCard.objectives[i];
			Objective cell = objectiveCells[i];
			
			if(objective.type == PuzzleObjective.Type.Clear && objective.clearType == PuzzleObjective.ClearType.Fire)
			{
				objective.progress++;
				cell.Score = objective.progress;
			}
		}
	}
	
	public void IceClear()
	{
		if(actionLock)
			return;
		
		for(int i = 0; i < mPuzzleCard.objectives.Length; i++)
		{
			PuzzleObjective objective = mPuzzleCard.objectives[i];
			Objective cell = objectiveCells[i];
			
			if(objective.type == PuzzleObjective.Type.Clear && objective.clearType == PuzzleObjective.ClearType.Ice)
			{
				objective.progress++;
				cell.Score = objective.progress;
			}
		}
	}
	
	/// <summary>
	/// Timer loop that runs for the life of the level. It ticks once per second while the level is
	/// timed, unlocked and not paused; otherwise it waits a frame. After victory the time no longer
	/// drops. When time is out, animations are done and no bonus is pending, victory starts madness
	/// in timed mode or passes the level; without victory the out-of-time panel opens.
	/// </summary>
	IEnumerator Countdown()
	{
		while(true)
		{
			if(hasTimerLimit && !actionLock && !Paused)
			{
				yield return new WaitForSeconds(1);
				
				if(!victory)
				{
					puzzleProgress.Limit--;
                    if (puzzleProgress.Limit < 0)
                    {
                        // Clamped at 0, so bonuses later add to zero rather than to a negative
                        // value.
                        puzzleProgress.Limit = 0;
                    }
                    SetTimerLimit(puzzleProgress.Limit);
				}

				if(puzzleProgress.Limit <= 0 && !M3Board.Main.ShouldWaitForAnimations() && !receivingTimeBonus)
				{
					if(victory)
					{
						// start arcade sequence
						
						if(!MadnessStarted)
						{
							zombieMadness.Madness(extraMoves, true);
						}
						else
						{
							PassLevel();
						}
					}
					else
					{
						SingletonMonoBehaviour<FlurryManager>.Instance.LogEvent("Out of Time Popup - Displayed", "Level = "+ SingletonMonoBehaviour<SceneManager>.Instance.CurrentLevelData.Level.ToString());
						WarningNoMoves();
					}
				}
			}
			else
			{
				yield return new WaitForEndOfFrame();
			}
		}
	}
	
	/// <summary>
	/// Nothing happens without a tutorial step. If the freebie deal was claimed in an earlier
	/// session, tiles are unblacked so play is free; otherwise they are blacked out to guide the
	/// step.
	/// </summary>
	private void CheckTutorialStep()
	{
        if (M3Board.Main.tutorial == null || BoardOverlayer.Main.NoTutorialStep())
        {
			return;
		}
		
		// load overlays from TutorialInfo
        if (TutorialInfo.Main != null && SaveData.CheckDealHistory(TutorialInfo.Main.FreebieString) && this.currentFreebie != TutorialInfo.Main.FreebieString)
        {
            BoardOverlayer.Main.UnblackoutTiles();
        }
        else
        {
        	BoardOverlayer.Main.BlackoutTiles();
        }
	}
	
	public bool IsTutorial()
	{
		return M3Board.Main.tutorial != null;
	}
	
	public bool IsTutorialStep()
	{
		return M3Board.Main.tutorial != null && !BoardOverlayer.Main.NoTutorialStep();
	}
	
	/// <summary>
	/// Handles a win. It locks input, gives back a life under the maximum, fills the results panel,
	/// swaps the back handler, works out the stars, decides on loot, saves score and stars, logs
	/// the outcome and shows the leaderboard.
	/// </summary>
	private void PassLevel()
	{
		actionLock = true;
	
		// EARN LIFE IF UNDER 5
		if(SaveData.Lives < SaveData.LIFE_MAXIMUM)
		{
			SaveData.Lives++;
		}
		SingletonMonoBehaviour<FlurryManager>.Instance.LogEvent("Results Panel - Display Success", "Level " + SingletonMonoBehaviour<SceneManager>.Instance.CurrentLevelData.Level.ToString());
		// Initialize ResultsPanel
		NGUITools.SetActive(resultsPanel.gameObject, true);
		resultsPanel.GetComponent<ResultsPanel>().SetMessage(true);
		resultsPanel.GetComponent<ResultsPanel>().scoreLabel.text = score.ToString();
		resultsPanel.GetComponent<ResultsPanel>().SetStars(score, mPuzzleCard.starGoals);
		
		if(NoodleBackHandler.GetState() == NoodleBackHandler.State.OVERLAY_POPUP)
		{
			NoodleBackHandler.PopStack();
			NoodleBackHandler.SetStateWithDelegate(NoodleBackHandler.State.LEVEL_SUCCESS_OVERLAY, delegate()
			{
				resultsPanel.gameObject.GetComponent<ResultsPanel>().ReturnToMapSuccess();
			});
		}
		
		// With goals of 1000, 2000 and 4000, a score of 2500 gives 2 stars. A score below the
		// first goal gives 0.
		int stars;
		if(score >= mPuzzleCard.starGoals[2])
		{
			stars = 3;
		}
		else if(score >= mPuzzleCard.starGoals[1])
		{
			stars = 2;
		}
		else if(score >= mPuzzleCard.starGoals[0])
		{
			stars = 1;
		}
		else
		{
			stars = 0;
		}
		
		// Loot is considered only while this level's saved stars are below 3. That value is read
		// before the new stars are saved below. Three stars at level 14 or above rolls loot; below
		// three stars at those levels the panel only shows that loot is available.
		if(SaveData.GetStars(SingletonMonoBehaviour<SceneManager>.Instance.CurrentLevelData) < 3)
		{
			resultsPanel.GetComponent<ResultsPanel>().waitForLoot = true;
			if(stars == 3 && SingletonMonoBehaviour<SceneManager>.Instance.CurrentLevelData.Level >= MIN_LOOT_AVAIL_LEVEL)
			{
				DisplayLoot();
			}
			else if (SingletonMonoBehaviour<SceneManager>.Instance.CurrentLevelData.Level >= MIN_LOOT_AVAIL_LEVEL)
			{
				lootPanel.ShowLootAvailable();
			}
			else
			{
				resultsPanel.GetComponent<ResultsPanel>().waitForLoot = false;
			}
		}
		else
		{
			resultsPanel.GetComponent<ResultsPanel>().waitForLoot = false;
		}
		
		SingletonMonoBehaviour<SceneManager>.Instance.LastLevelPlayed = SingletonMonoBehaviour<SceneManager>.Instance.CurrentLevelData.Level;
		SaveData.SaveScore(SingletonMonoBehaviour<SceneManager>.Instance.CurrentLevelData, score, true);
		SaveData.SaveStars(SingletonMonoBehaviour<SceneManager>.Instance.CurrentLevelData, stars, true);
		
		SaveData.CheckAndCountVictory(score, mPuzzleCard.starGoals);
		
		SingletonMonoBehaviour<LoggingManager>.Instance.EndPlay(score, stars, UpdateProgressData.PlayOutcome.Won, M3Board.Main.TurnCount, M3Board.Main.PauseCount);
				
		resultsPanel.GetComponent<ResultsPanel>().ShowLeaderboard();
	}
	
	/// <summary>
	/// Handles a loss, or a quit when quit is true. It locks input, shows the results panel with
	/// objective progress, swaps the back handler and logs the outcome with 0 stars.
	/// </summary>
	public void FailLevel(bool quit = false)
	{
		actionLock = true;
		SingletonMonoBehaviour<FlurryManager>.Instance.LogEvent("Results Panel - Display Fail", "Level " + SingletonMonoBehaviour<SceneManager>.Instance.CurrentLevelData.Level.ToString());
		// Initialize ResultsPanel
		NGUITools.SetActive(resultsPanel.gameObject, true);
		resultsPanel.GetComponent<ResultsPanel>().SetMessage(false);
		resultsPanel.GetComponent<ResultsPanel>().ShowProgress(mPuzzleCard);
		
		if(NoodleBackHandler.GetState() == NoodleBackHandler.State.OVERLAY_POPUP)
		{
			NoodleBackHandler.PopStack();
			NoodleBackHandler.SetStateWithDelegate(NoodleBackHandler.State.LEVEL_FAIL_OVERLAY, delegate()
			{
				resultsPanel.gameObject.GetComponent<ResultsPanel>().ReturnToMap();
			});
		}
		
		SingletonMonoBehaviour<SceneManager>.Instance.LastLevelPlayed = SingletonMonoBehaviour<SceneManager>.Instance.CurrentLevelData.Level;
		
		if(quit)
		{
			SingletonMonoBehaviour<LoggingManager>.Instance.EndPlay(score, 0, UpdateProgressData.PlayOutcome.Quit, M3Board.Main.TurnCount, M3Board.Main.PauseCount);
		}
		else
		{
			SingletonMonoBehaviour<LoggingManager>.Instance.EndPlay(score, 0, UpdateProgressData.PlayOutcome.Lost, M3Board.Main.TurnCount, M3Board.Main.PauseCount);
		}
		
		resultsPanel.GetComponent<ResultsPanel>().ShowLeaderboard();
	}

	/// <summary>
	/// Builds a weighted table by level: 14 to 16 give hammer only; 17 adds grenade (50/30); 18 and
	/// above add reinforcement (50/30/20).
	/// </summary>
	private void DisplayLoot()
	{
		BetterList<KeyValuePair<PowerUps.Type, float>> table = new BetterList<KeyValuePair<PowerUps.Type, float>>();
		
		if(SingletonMonoBehaviour<SceneManager>.Instance.CurrentLevelData.Level >= MIN_LOOT_AVAIL_LEVEL)
		{
			table.Add(new KeyValuePair<PowerUps.Type, float>(PowerUps.Type.GameHammer, 50));
		}
		
		if(SingletonMonoBehaviour<SceneManager>.Instance.CurrentLevelData.Level >= 17)
		{
			table.Add(new KeyValuePair<PowerUps.Type, float>(PowerUps.Type.GameGrenade, 30));
		}
		
		if(SingletonMonoBehaviour<SceneManager>.Instance.CurrentLevelData.Level >= 18)
		{
			table.Add(new KeyValuePair<PowerUps.Type, float>(PowerUps.Type.GameReinforce, 20));
		}
		
		PowerUps.Type loot = LootTable(table);
		
		lootPanel.ShowLootReward(loot);
		
		lootPanel.itemSprite.spriteName = lootPanel.iconSprites[(int)loot];
	}
	
	/// <summary>
	/// Picks by cumulative weight. With a total of 100 and a roll of 65, the hammer's 50 is not
	/// reached and 80 is, so the grenade is chosen. The float range can return the total itself,
	/// and the &lt;= test still catches it. The list must be non-empty, because the fallback reads
	/// its first entry.
	/// </summary>
	private PowerUps.Type LootTable(BetterList<KeyValuePair<PowerUps.Type, float>> eligibleTypes)
	{
		float totalWeight = 0;
		foreach(KeyValuePair<PowerUps.Type, float> entry in eligibleTypes)
		{
			totalWeight += entry.Value;
		}
		float roll = UnityEngine.Random.Range(0, totalWeight);
		float tally = 0;
		foreach(KeyValuePair<PowerUps.Type, float> entry in eligibleTypes)
		{
			tally += entry.Value;
			if(roll <= tally)
			{
				if(Debug.isDebugBuild)
				{
					Debug.Log("Reward Loot: " + entry.Key);
				}
				return entry.Key;
			}
		}
		return eligibleTypes[0].Key;
	}
	
	/// <summary>
	/// A slain survivor plays the fail banner and then fails the level, unless a result or warning
	/// is already showing.
	/// </summary>
	public void CheckSurvivorSlain()
	{
		if(!actionLock)
		{
			StartCoroutine(FailBanner());
		}
	}
	
	IEnumerator FailBanner()
	{
		TweenPosition tweenPos = failBanner.GetComponent<TweenPosition>();
	
		tweenPos.Play(true);
	
		yield return new WaitForSeconds(3f);
		
		// call a fail level here

		FailLevel();
	}

	/// <summary>
	/// Locks input and opens the pre-results panel with the current limit type. PlayOn or EndGame
	/// then continue from it.
	/// </summary>
	void WarningNoMoves()
	{
		actionLock = true;

        if (hasTurnLimit)
        {
            preResultsPanel.limitType = PreResultsPanel.LimitType.Moves;
        }
        else if (hasTimerLimit)
        {
            preResultsPanel.limitType = PreResultsPanel.LimitType.Time;
        }
		
		NGUITools.SetActive(preResultsPanel.gameObject, true);
	}
	
	/// <summary>
	/// Adds the bought extras and unlocks input. On timed levels the setter caps the result: with a
	/// 60-second limit, 45 + 30 becomes 60.
	/// </summary>
	public void PlayOn(int extraMoves)
	{
		puzzleProgress.Limit += extraMoves;
		if(hasTurnLimit)
		{
			SetTurnLimit(puzzleProgress.Limit);
		}
		else if(hasTimerLimit)
		{
			SetTimerLimit(puzzleProgress.Limit);
		}
		
		actionLock = false;
	}
	
	public void WarningTooMuchFire()
	{
		actionLock = true;
		
		preResultsPanel.limitType = PreResultsPanel.LimitType.Fire;
		
		NGUITools.SetActive(preResultsPanel.gameObject, true);
	}
	
	/// <summary>
	/// Clears part of the fire, per the board's factor, and resumes play after the too-much-fire
	/// warning.
	/// </summary>
	public void ClearFireAndPlayOn(float clearFactor)
	{
		M3Board.Main.ClearFire(clearFactor);
		
		actionLock = false;
	}
	
	public void EndGame()
	{
		FailLevel();
	}

	void ToggleOptions()
	{
		if(!actionLock && !M3Board.Main.ShouldWaitForAnimations())
		{
			SingletonMonoBehaviour<FlurryManager>.Instance.LogEvent("Drop-down Menu - Exit Clicked");
			
			if(!NGUITools.GetActive(optionsPanel))
			{
				mapMenu.ToggleDropMenu();
				OverlayPopup.Display(optionsPanel, false);
			}
			else
			{
				OverlayPopup.Dismiss(optionsPanel);
			}
		}
	}
	
	void ToggleHelp()
	{
		if(!actionLock && !M3Board.Main.ShouldWaitForAnimations())
		{
			SingletonMonoBehaviour<FlurryManager>.Instance.LogEvent("Drop-down Menu - Help Clicked");
			NGUITools.SetActive(helpPanel, !NGUITools.GetActive(helpPanel));
						
			if(NGUITools.GetActive(helpPanel))
			{
				helpPanel.GetComponent<TutorialPanel>().GotoPage(0);
			}
			
			mapMenu.ToggleDropMenu();
		}
	}
	
	void DismissGuy()
	{
		BoardOverlayer.Main.DismissGuy(globalTurn);
	}
	
	/// <summary>
	/// With decrement, lowers the displayed number by one if the label parses as a number. The
	/// stored limit is not changed. Without decrement, nothing happens.
	/// </summary>
	public void PulseMovesLeft(bool decrement = false)
	{
		if(decrement)
		{
			int moves;
			int decrementPower = mPuzzleCard.Objective_TurnLimit > 0 ? 1 : 1;
			if(int.TryParse(limitLabel.text, out moves))
			{
				moves-=decrementPower;
				limitLabel.text = moves.ToString();
			}
		}
	}

	public void PulseMovesZero()
	{
		limitLabel.text = "0";
	}
	
	/// <summary>
	/// Reuses the first inactive pooled label or adds a new one under the limit label's parent. It
	/// copies the limit label's look and position, then animates it.
	/// </summary>
	public void IndicateMovesChange(string text)
	{
		UILabel indicator = null;
		
		foreach(UILabel existing in movesIndicatorPool)
		{
			if(indicator == null && !NGUITools.GetActive(existing.gameObject))
			{
				indicator = existing;
				NGUITools.SetActive(indicator.gameObject, true);
			}
		}

		if(indicator == null)
		{
			indicator = NGUITools.AddChild<UILabel>(limitLabel.transform.parent.gameObject);
			movesIndicatorPool.Add(indicator);
		}

		indicator.color = limitLabel.color;
		indicator.depth = limitLabel.depth;
		indicator.font = limitLabel.font;
		indicator.pivot = limitLabel.pivot;
		indicator.shrinkToFit = limitLabel.shrinkToFit;
		indicator.gameObject.layer = limitLabel.gameObject.layer;
		indicator.transform.localPosition = limitLabel.transform.localPosition;
		indicator.transform.localScale = limitLabel.transform.localScale;
		indicator.text = text;

		StartCoroutine(AnimateMovesChangeIndicator(indicator));
	}

	IEnumerator AnimateMovesChangeIndicator(UILabel indicator)
	{
		// Three indicators made in the same frame get delays of 0.1, 0.2 and 0.3. Each slides 50
		// units down while fading, and is hidden after 1 second plus its delay.
		movesIndicatorDelay += 0.1f;
		TweenPosition.Begin(indicator.gameObject, 1f, indicator.transform.localPosition + Vector3.down * 50f).delay = movesIndicatorDelay;
		TweenAlpha.Begin(indicator.gameObject, 1f, 0f).delay = movesIndicatorDelay;
		
		yield return new WaitForSeconds(1f + movesIndicatorDelay);

		NGUITools.SetActive(indicator.gameObject, false);
	}
	
	public void NoMovesBanner()
	{
		StartCoroutine(ShowNoMovesBanner());
	}
	
	IEnumerator ShowNoMovesBanner()
	{
		NGUITools.SetActive(noMovesPopup, true);
		// The pause holds the countdown for the 1.5 seconds the banner is shown.
		Paused = true;
		yield return new WaitForSeconds(1.5f);
		NGUITools.SetActive(noMovesPopup, false);
		Paused = false;
	}
	
	
	void UpdateProgressBar()
	{
		// Fill is the score over the three-star goal: 3000 of 4000 gives 0.75.
		progressBar.fillAmount = (float)score/mPuzzleCard.starGoals[2];
		
		if(score >= mPuzzleCard.starGoals[0] && !star_reached[0])
		{
			star1_anchor.GetComponent<Animator>().Play("star_sheen");
			
			if(!M3Board.Main.BonusCascading)
			{
				AudioController.Main.PlaySound("star_earned");
			}
			
			starShine1.Play();
			
			star_reached[0] = true;
		}
		
		if(score >= mPuzzleCard.starGoals[1] && !star_reached[1])
		{
			star2_anchor.GetComponent<Animator>().Play("star_sheen");
			
			if(!M3Board.Main.BonusCascading)
			{
				AudioController.Main.PlaySound("star_earned");
			}
			
			starShine2.Play();
			
			star_reached[1] = true;
		}
		
		if(score >= mPuzzleCard.starGoals[2] && !star_reached[2])
		{
			star3_anchor.GetComponent<Animator>().Play("star_sheen");
			
			if(!M3Board.Main.BonusCascading)
			{
				AudioController.Main.PlaySound("star_earned");
			}
			
			starShine3.Play();
			
			star_reached[2] = true;
		}
	}
	
	/// <summary>
	/// For each power-up, shows the buy button at 0 owned and the owned badge otherwise. In the
	/// "Master" package, buttons stay hidden below levels 12, 15 and 18.
	/// </summary>
	void UpdatePowerupInventory()
	{
		int hammerCount = SaveData.GetPowerUpInventory("pu_game_hammer");
		
		powerUpQty1.text = hammerCount.ToString();
		
		NGUITools.SetActive(powerUpBuy1, hammerCount == 0);
		NGUITools.SetActive(powerUpOwned1, hammerCount > 0);
		
		int grenadesCount = SaveData.GetPowerUpInventory("pu_game_grenade");
		
		powerUpQty2.text = grenadesCount.ToString();
		
		NGUITools.SetActive(powerUpBuy2, grenadesCount == 0);
		NGUITools.SetActive(powerUpOwned2, grenadesCount > 0);
		
		int bodyguardCount = SaveData.GetPowerUpInventory("pu_game_reinforce");
		
		powerUpQty3.text = bodyguardCount.ToString();
		
		NGUITools.SetActive(powerUpBuy3, bodyguardCount == 0);
		NGUITools.SetActive(powerUpOwned3, bodyguardCount > 0);
		
		if(SingletonMonoBehaviour<SceneManager>.Instance.CurrentPackage.name == "Master" && SingletonMonoBehaviour<SceneManager>.Instance.CurrentLevelData.Level < 12)
		{
			NGUITools.SetActive(powerUpObject1, false);
		}

		if(SingletonMonoBehaviour<SceneManager>.Instance.CurrentPackage.name == "Master" && SingletonMonoBehaviour<SceneManager>.Instance.CurrentLevelData.Level < 15)
		{
			NGUITools.SetActive(powerUpObject2, false);
		}

		if(SingletonMonoBehaviour<SceneManager>.Instance.CurrentPackage.name == "Master" && SingletonMonoBehaviour<SceneManager>.Instance.CurrentLevelData.Level < 18)
		{
			NGUITools.SetActive(powerUpObject3, false);
		}
	}
	
	public bool ActionLock
	{
		get
		{
			return actionLock;
		}
		set
		{
			actionLock = value;
		}
	}
	public bool WaitForNPC
	{
		get
		{
			return waitForNPC;
		}
		set
		{
			waitForNPC = value;
		}
	}
	
	public bool SpecialSwap
	{
		get
		{
			return specialSwap;
		}
		set
		{
			specialSwap = value;
		}
	}
	
	public int CascadeMultiplier
	{
		get
		{
			return cascadeMultiplier;
		}
		set
		{
			cascadeMultiplier = value;
		}
	}

	public bool MadnessStarted
	{
		get
		{
			return bonusCascadeStarted;
		}
		
		set
		{
			bonusCascadeStarted = value;
		}
	}
	
	public bool MadnessEnded
	{
		get
		{
			// True only once madness has both started and been marked finished.
			return bonusCascadeStarted && bonusCascadeFinished;
		}

		set
		{
			bonusCascadeFinished = value;
		}
	}
	
	/// <summary>
	/// Returns the special tutorial only while its panel is visible; otherwise returns None.
	/// </summary>
	TutorialInfo.SpecialTutorial GetCurrentTutorial()
	{
		if(TutorialInfo.Main != null)
		{
			if(TutorialInfo.Main.specialTutorial == TutorialInfo.SpecialTutorial.HammerTutorial && NGUITools.GetActive(hammerTutorial))
			{
				return TutorialInfo.SpecialTutorial.HammerTutorial;
			}
			
			if(TutorialInfo.Main.specialTutorial == TutorialInfo.SpecialTutorial.GrenadeTutorial && NGUITools.GetActive(grenadeTutorial))
			{
				return TutorialInfo.SpecialTutorial.GrenadeTutorial;
			}
			
			if(TutorialInfo.Main.specialTutorial == TutorialInfo.SpecialTutorial.ProtectorTutorial && NGUITools.GetActive(protectorTutorial))
			{
				return TutorialInfo.SpecialTutorial.ProtectorTutorial;
			}
		}
		
		return TutorialInfo.SpecialTutorial.None;
	}
	
	/// <summary>
	/// Blocked under actionLock, during madness, or while a different special tutorial is showing.
	/// If hammers are owned, a click toggles hammer mode. With none owned, it goes through the use
	/// popup, whose delegate turns the mode on. Inventory is spent later, in HammerUsed.
	/// </summary>
	void HammerClicked()
	{
		if(actionLock || MadnessStarted || (GetCurrentTutorial() != TutorialInfo.SpecialTutorial.None && GetCurrentTutorial() != TutorialInfo.SpecialTutorial.HammerTutorial))
			return;
		
		SingletonMonoBehaviour<FlurryManager>.Instance.LogEvent("In-Game Panel - Sniper Shot Clicked", "Level " + SingletonMonoBehaviour<SceneManager>.Instance.CurrentLevelData.Level.ToString());
		AudioController.Main.PlaySound("reload_sniper_rifle");
		AudioController.Main.PlaySound("targetspotted");
		
		bool itemAvailable = (TutorialInfo.Main != null) ? TutorialInfo.Main.specialTutorial != TutorialInfo.SpecialTutorial.None : false;
		
		if(itemAvailable)
        {
            NGUITools.SetActive(hammerTutorial, false);
        }
		
		if(SaveData.GetPowerUpInventory("pu_game_hammer") > 0 && M3Board.Main.PowerUpMode == M3Board.PowerUp.Hammer)
		{
			M3Board.Main.PowerUpMode = M3Board.PowerUp.None;
			UpdateHammerButton();
		}
		else if(SaveData.GetPowerUpInventory("pu_game_hammer") > 0)
		{
			M3Board.Main.PowerUpMode = M3Board.PowerUp.Hammer;
			UpdateHammerButton();
		}
		else
		{
			UsePowerUp(PowerUps.Type.GameHammer, delegate()
			{
				M3Board.Main.PowerUpMode = M3Board.PowerUp.Hammer;
				UpdateHammerButton();
			});
		}
	}
	
	void UpdateHammerButton()
	{
		if(M3Board.Main.PowerUpMode == M3Board.PowerUp.Hammer)
		{
			// toggle on
			powerUpContainer1.GetComponent<UISpriteAnimation>().enabled = true;
			
			NGUITools.SetActive(hammerTutorialText, true);
			NGUITools.SetActive(blackoutOverlay, true);
			NGUITools.SetActive(topBlackoutOverlay, true);
			NGUITools.SetActive(bottomBlackoutOverlay, true);
		}
		else
		{
			// toggle off
			powerUpContainer1.GetComponent<UISpriteAnimation>().enabled = false;
			powerUpContainer1.GetComponent<UISprite>().spriteName = "btn_pu_yellow_inverse";
			
			NGUITools.SetActive(hammerTutorialText, false);
			NGUITools.SetActive(blackoutOverlay, false);
			NGUITools.SetActive(topBlackoutOverlay, false);
			NGUITools.SetActive(bottomBlackoutOverlay, false);
		}
	}
	
	/// <summary>
	/// Same flow as the hammer, for reinforcement and bodyguard mode. Inventory is spent in
	/// BodyguardUsed.
	/// </summary>
	void BodyguardClicked()
	{
		if(actionLock || MadnessStarted || (GetCurrentTutorial() != TutorialInfo.SpecialTutorial.None && GetCurrentTutorial() != TutorialInfo.SpecialTutorial.ProtectorTutorial))
			return;
		
		SingletonMonoBehaviour<FlurryManager>.Instance.LogEvent("In-Game Panel - Bodyguard Clicked", "Level " + SingletonMonoBehaviour<SceneManager>.Instance.CurrentLevelData.Level.ToString());
		AudioController.Main.PlaySound("problem");
		
		bool itemAvailable = (TutorialInfo.Main != null) ? TutorialInfo.Main.specialTutorial != TutorialInfo.SpecialTutorial.None : false;
		
		if(itemAvailable)
        {
            NGUITools.SetActive(protectorTutorial, false);
        }
		
		if(SaveData.GetPowerUpInventory("pu_game_reinforce") > 0 && M3Board.Main.PowerUpMode == M3Board.PowerUp.Bodyguard)
		{
			M3Board.Main.PowerUpMode = M3Board.PowerUp.None;
			UpdateBodyguardButton();
		}
		else if(SaveData.GetPowerUpInventory("pu_game_reinforce") > 0)
		{
			M3Board.Main.PowerUpMode = M3Board.PowerUp.Bodyguard;
			UpdateBodyguardButton();
		}
		else
		{
			UsePowerUp(PowerUps.Type.GameReinforce, delegate()
			{
				M3Board.Main.PowerUpMode = M3Board.PowerUp.Bodyguard;
				UpdateBodyguardButton();
			});
		}
	}
	
	void UpdateBodyguardButton()
	{
		if(M3Board.Main.PowerUpMode == M3Board.PowerUp.Bodyguard)
		{
			// toggle on
			powerUpContainer3.GetComponent<UISpriteAnimation>().enabled = true;
			
			NGUITools.SetActive(bodyguardTutorialText, true);
			NGUITools.SetActive(blackoutOverlay, true);
			NGUITools.SetActive(topBlackoutOverlay, true);
			NGUITools.SetActive(bottomBlackoutOverlay, true);
		}
		else
		{
			// toggle off
			powerUpContainer3.GetComponent<UISpriteAnimation>().enabled = false;
			powerUpContainer3.GetComponent<UISprite>().spriteName = "btn_pu_green_inverse";
			
			NGUITools.SetActive(bodyguardTutorialText, false);
			NGUITools.SetActive(blackoutOverlay, false);
			NGUITools.SetActive(topBlackoutOverlay, false);
			NGUITools.SetActive(bottomBlackoutOverlay, false);
		}
	}
	
	/// <summary>
	/// Always goes through the use popup. Its delegate drops one super tile, tagged with the
	/// current turn, spends one grenade, and logs the use.
	/// </summary>
	void GrenadeClicked()
	{
		if(actionLock || MadnessStarted || (GetCurrentTutorial() != TutorialInfo.SpecialTutorial.None && GetCurrentTutorial() != TutorialInfo.SpecialTutorial.GrenadeTutorial))
			return;
		
		SingletonMonoBehaviour<FlurryManager>.Instance.LogEvent("In-Game Panel - Grenade Clicked", "Level " + SingletonMonoBehaviour<SceneManager>.Instance.CurrentLevelData.Level.ToString());
		AudioController.Main.PlaySound("fireinthehole");
		
		UsePowerUp(PowerUps.Type.GameGrenade, delegate()
		{
			M3Board.Main.CreateSpecialTiles(M3Slot.SpecialSlotType.Super, 1, true, globalTurn);
			SaveData.RemovePowerUpInventory("pu_game_grenade", 1);
			AudioController.Main.PlaySound("fireball");
			SingletonMonoBehaviour<LoggingManager>.Instance.LogPowerup("pu_game_grenade");
			SaveData.TotalGrenadesUsed++;
		});
	}
	
	/// <summary>
	/// Hides the grenade tutorial panel whenever any special tutorial is set, and tells the popup
	/// whether a tutorial item is on offer.
	/// </summary>
	void UsePowerUp(PowerUps.Type type, BuyPowerUpPopup.UseDelegate onUse)
	{
		bool itemAvailable = (TutorialInfo.Main != null) ? TutorialInfo.Main.specialTutorial != TutorialInfo.SpecialTutorial.None : false;
		
		if(itemAvailable)
		{
			NGUITools.SetActive(grenadeTutorial, false);
		}
		
		BuyPowerUpPopup.ShowPowerUpUse(type, onUse, itemAvailable);
	}
	
	/// <summary>
	/// Called after a hammer shot lands. It spends one hammer, resets the mode and button, and sets
	/// hammerUsed so this turn's NPC phase is skipped.
	/// </summary>
	public void HammerUsed()
	{
		SaveData.RemovePowerUpInventory("pu_game_hammer", 1);
		SingletonMonoBehaviour<LoggingManager>.Instance.LogPowerup("pu_game_hammer");
		SaveData.TotalSniperShotsUsed++;
		M3Board.Main.PowerUpMode = M3Board.PowerUp.None;
		UpdateHammerButton();
		hammerUsed = true;
	}
	
	public void BodyguardUsed()
	{
		SaveData.RemovePowerUpInventory("pu_game_reinforce", 1);
		SingletonMonoBehaviour<LoggingManager>.Instance.LogPowerup("pu_game_reinforce");
		SaveData.TotalBodyguardsUsed++;
		M3Board.Main.PowerUpMode = M3Board.PowerUp.None;
		UpdateBodyguardButton();
		bodyguardUsed = true;
	}

	public bool GemsClearedThisTurn
	{
		get
		{
			return gemsClearedThisTurn;
		}
		set
		{
			gemsClearedThisTurn = value;
		}
	}
	
	/// <summary>
	/// Maps a tier to a combo word: 3 to 4 neato, 5 to 6 funky, 7 to 9 groovy, 10 to 12 thriller,
	/// 13 to 16 radical, 17 and above monstermatch. Tiers 1 and 2 stay silent. Tier 3 needs 7 slots
	/// in one turn, and the top two words also report achievements.
	/// </summary>
	void AnnounceCascade(int tier)
	{
		if(tier >= 17)	//monstermatch
		{
			comboWords.Animate("monstermatch");
			AudioController.Main.PlaySound("6_monster");
			SingletonMonoBehaviour<AchievementManager>.Instance.ReportMonsterCombo();
		}
		else if(tier >= 13)	//radical
		{
			comboWords.Animate("radical");
			AudioController.Main.PlaySound("5_radical");
			SingletonMonoBehaviour<AchievementManager>.Instance.ReportRadicalCombo();
		}
		else if(tier >= 10)
		{
			comboWords.Animate("thriller");
			AudioController.Main.PlaySound("4_thriller");
		}
		else if(tier >= 7)
		{
			comboWords.Animate("groovy");
			AudioController.Main.PlaySound("3_groovy");
		}
		else if(tier >= 5)
		{
			comboWords.Animate("funky");
			AudioController.Main.PlaySound("2_funky");
		}
		else if(tier >= 3)
		{
			comboWords.Animate("neato");
			AudioController.Main.PlaySound("1_neato");
		}
	}
	
	/// <summary>
	/// Popup scale for the same tier bands as AnnounceCascade: 1.0 below tier 3, up to 2.0 at tier
	/// 17 and above.
	/// </summary>
	float CascadeScaleTranslation(int tier)
	{
		if(tier >= 17)	//monstermatch
		{
			return 2.0f;
		}
		else if(tier >= 13)	//radical
		{
			return 1.83f;
		}
		else if(tier >= 10)
		{
			return 1.66f;
		}
		else if(tier >= 7)
		{
			return 1.5f;
		}
		else if(tier >= 5)
		{
			return 1.33f;
		}
		else if(tier >= 3)
		{
			return 1.16f;
		}
		return 1.0f;
	}
	
	/// <summary>
	/// A click on the blackout cancels an active hammer or bodyguard mode while that item is owned.
	/// </summary>
	void BlackoutClicked()
	{
		// if we're in powerup mode, turn it off
		if(SaveData.GetPowerUpInventory("pu_game_hammer") > 0 && M3Board.Main.PowerUpMode == M3Board.PowerUp.Hammer)
		{
			M3Board.Main.PowerUpMode = M3Board.PowerUp.None;
			UpdateHammerButton();
		}
		else if(SaveData.GetPowerUpInventory("pu_game_reinforce") > 0 && M3Board.Main.PowerUpMode == M3Board.PowerUp.Bodyguard)
		{
			M3Board.Main.PowerUpMode = M3Board.PowerUp.None;
			UpdateBodyguardButton();
		}
	}
	
	void OnStoryOverlayClick(GameObject overlay)
	{
		BoardOverlayer.Main.BlackoutTiles();
	}

    /// <summary>
    /// Holds the per-level limit and the horde cycle count. The Limit setter caps values at
    /// maxLimit when it is positive: with maxLimit 60, setting 70 stores 60; with maxLimit 0 the
    /// value is stored as given.
    /// </summary>
    public class PuzzleProgress
    {
        /// <summary>
        /// Turns processed since the last horde wave.
        /// </summary>
        public int cycles;
        public int maxLimit;
        /// <summary>
        /// Starts at -1 until SetActivePuzzle sets it.
        /// </summary>
        public int limit = -1;

        public int Limit
        {
            get { return limit; }
            set { limit = Mathf.Min(value, maxLimit > 0 ? maxLimit : value); }
        }
    }
}
