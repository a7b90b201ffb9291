/*
 * Holds one board cell's piece state and keeps its SpriteRenderer matching it. Each type property
 * setter calls UpdateSprite, which builds a sprite name from the type fields, loads it from
 * Resources/Slots through a cache shared by all slots, and shows the renderer when the slot is
 * live. Deactivate clears the piece at once and hides it immediately or after a delay; Reset
 * refills the cell with a basic gem. Active, Coloured, IsBoss, Interactable and Detonation are
 * read from the same fields, and Interactable also asks BoardOverlayer about ice.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// One cell of the match-3 board and the piece in it. The board keeps exactly width * height slots;
/// a slot that is not NonEmpty is a hole, and an inactive slot is a cleared cell waiting for the
/// refill. The piece shows through the SpriteRenderer, whose sprite is named after the piece.
/// </summary>
public class M3Slot : MonoBehaviour
{
	public enum SlotType { Basic, Special, Conflict }
	public enum BasicSlotType { Ammo, Armor, Food, Gas, Water, Wood }
	public enum SpecialSlotType { None, Gold, Platinum, Super, Ghost, Crucible, Ingredient, Protector, VIP, Ammo }
	public enum ConflictSlotType { Zombie, Fire, Wound, Bleed, Crate, Debris, Vault, Boss }
	public enum CrateConditionLevel { Pristine, Scratched, Cracked }
	public enum BossEnemyType { Zombie, Icy, Drake, Stone, Grampa }
	public enum BossAttackType { None, CastRock, CastIce, CastFire }
	public enum Affliction { None, Imprisoned }
	public enum MobStatus { Untapped, Tapped }
	public enum Shape { Horizontal, Vertical }

	/// <summary>
	/// The rest scale, restored by Reset and by StopPulse after a vault pulse.
	/// </summary>
	public static readonly Vector3 SLOT_SCALE = Vector3.one;

	// Board cell (column, row from the top), kept by M3Board.
	public int column;
	public int row;
	/// <summary>
	/// False makes the cell a hole: Active, Coloured and IsBoss read false, SpriteName is "none",
	/// and the renderer stays off even after Reset.
	/// </summary>
	public bool NonEmpty = true;

	/// <summary>
	/// Cleared-piece flag, separate from NonEmpty; Deactivate sets it false and Reset sets it true.
	/// </summary>
	private bool mActive = true;
	private SlotType mType = SlotType.Basic;
	private BasicSlotType mBasicType = BasicSlotType.Ammo;
	private SpecialSlotType mSpecialType = SpecialSlotType.None;
	private ConflictSlotType mConflictType = ConflictSlotType.Zombie;
	private HordeSpawnTile.ZombieType mZombieType = HordeSpawnTile.ZombieType.Walker;
	private CrateConditionLevel mCrateCondition = CrateConditionLevel.Pristine;
	private BossEnemyType mBossType = BossEnemyType.Zombie;

	public BossAttackType BossAttack = BossAttackType.None;
	public int BossHealth;
	public M3Slot AssociatedBossSlot;
	public BasicSlotType VaultColor = BasicSlotType.Ammo;
	public int[] VaultDispersion = new int[] { 3, 3 };
	public int VaultHits;
	public Shape GoldType = Shape.Horizontal;
	public int Immune;
	public bool Indestructible;
	public bool enhanced;
	public SpecialSlotType enhancedType = SpecialSlotType.None;
	public bool isColorBound;
	public bool suppressed;
	public bool suppressScore;
	public bool ScoreDisplay;
	public bool timeBonus;
	// A supply cache rides on the gem; clearing it counts for the Cache objective.
	public bool cache;
	public bool TutorialTile;
	public int TutorialStep;
	public Affliction AfflictionStatus = Affliction.None;
	public MobStatus SlotMobStatus = MobStatus.Untapped;
	public int FireZombieAge;
	public bool DropAudio;
	public bool IsFlipped;

	private SpriteRenderer mRenderer;
	/// <summary>
	/// Shared by every slot and keyed by sprite name; a null entry from a failed load is looked up
	/// again on the next UpdateSprite.
	/// </summary>
	private static Dictionary<string, Sprite> sSprites = new Dictionary<string, Sprite>();

	void Awake()
	{
		// UpdateSprite only ever turns the renderer on, so this line is what hides holes and
		// cleared slots when the object wakes.
		Renderer.enabled = mActive && NonEmpty;
		UpdateSprite();
	}

	public SpriteRenderer Renderer
	{
		get
		{
			// Fetched lazily, and added if missing, so Reset or Deactivate can run before Awake or
			// on an object without a renderer.
			if (mRenderer == null)
			{
				mRenderer = GetComponent<SpriteRenderer>();
				if (mRenderer == null)
				{
					mRenderer = gameObject.AddComponent<SpriteRenderer>();
				}
			}
			return mRenderer;
		}
	}

	public bool Active
	{
		get { return mActive && NonEmpty; }
	}

	public SlotType Type
	{
		get { return mType; }
		// Only the property redraws; Reset writes the backing fields directly and redraws once at
		// its end.
		set { mType = value; UpdateSprite(); }
	}

	public BasicSlotType BasicType
	{
		get { return mBasicType; }
		set { mBasicType = value; UpdateSprite(); }
	}

	public SpecialSlotType SpecialType
	{
		get { return mSpecialType; }
		set { mSpecialType = value; UpdateSprite(); }
	}

	public ConflictSlotType ConflictType
	{
		get { return mConflictType; }
		set { mConflictType = value; UpdateSprite(); }
	}

	public HordeSpawnTile.ZombieType ZombieType
	{
		get { return mZombieType; }
		set { mZombieType = value; UpdateSprite(); }
	}

	public CrateConditionLevel CrateCondition
	{
		get { return mCrateCondition; }
		set { mCrateCondition = value; UpdateSprite(); }
	}

	public BossEnemyType BossType
	{
		get { return mBossType; }
		set { mBossType = value; UpdateSprite(); }
	}

	/// <summary>
	/// A piece the player can move: active, not a conflict, not imprisoned or under ice.
	/// </summary>
	public bool Interactable
	{
		get
		{
			// BoardOverlayer is asked about ice only after these cheap checks pass; with no
			// overlayer, ice is not considered.
			if (!Active || mType == SlotType.Conflict || AfflictionStatus == Affliction.Imprisoned)
			{
				return false;
			}
			return BoardOverlayer.Main == null || !BoardOverlayer.Main.HasJointTile(this, new AttachTile.Type[] { AttachTile.Type.Ice });
		}
	}

	/// <summary>
	/// The piece has a gem colour (BasicType): basic gems and the coloured specials.
	/// </summary>
	public bool Coloured
	{
		get
		{
			// A cleared slot keeps its colour until the refill.
			if (!NonEmpty)
			{
				return false;
			}
			if (mType == SlotType.Basic)
			{
				return true;
			}
			// Special None counts as coloured, so its sprite carries the gem colour, e.g.
			// "special_none_water"; Super, Crucible, Ingredient, Protector and VIP have no colour.
			return mType == SlotType.Special && (mSpecialType == SpecialSlotType.None || mSpecialType == SpecialSlotType.Gold ||
				mSpecialType == SpecialSlotType.Platinum || mSpecialType == SpecialSlotType.Ghost || mSpecialType == SpecialSlotType.Ammo);
		}
	}

	public bool IsBoss
	{
		get { return NonEmpty && mType == SlotType.Conflict && mConflictType == ConflictSlotType.Boss; }
	}

	public Shape DetonationShape
	{
		// An alias of GoldType, so Reset setting GoldType to Horizontal also resets this.
		get { return GoldType; }
		set { GoldType = value; }
	}

	/// <summary>
	/// What the piece does when it is cleared (or swapped, for Super, Platinum and Ammo).
	/// </summary>
	public M3Action.DetonateType Detonation
	{
		get
		{
			if (mType != SlotType.Special)
			{
				return M3Action.DetonateType.None;
			}
			// Example: a Special Ghost gives Explosion3x3; Ingredient, Protector and VIP fall
			// through to None.
			switch (mSpecialType)
			{
				case SpecialSlotType.None:
				case SpecialSlotType.Gold:
					return M3Action.DetonateType.Line;
				case SpecialSlotType.Ghost:
					return M3Action.DetonateType.Explosion3x3;
				case SpecialSlotType.Platinum:
					return M3Action.DetonateType.Explosion5x5;
				case SpecialSlotType.Super:
					return M3Action.DetonateType.ColorPurge;
				case SpecialSlotType.Crucible:
					return M3Action.DetonateType.Crucible;
				case SpecialSlotType.Ammo:
					return M3Action.DetonateType.ColorDoublePurge;
			}
			return M3Action.DetonateType.None;
		}
	}

	/// <summary>
	/// Puts a fresh basic gem in the cell (the refill).
	/// </summary>
	public void Reset(BasicSlotType basicType)
	{
		mActive = true;
		mType = SlotType.Basic;
		mBasicType = basicType;
		mSpecialType = SpecialSlotType.None;
		// Conflict, zombie, crate, boss, vault and tutorial fields keep their old values; with
		// mType now Basic they no longer affect the sprite.
		GoldType = Shape.Horizontal;
		Immune = 0;
		Indestructible = false;
		enhanced = false;
		enhancedType = SpecialSlotType.None;
		isColorBound = false;
		suppressed = false;
		suppressScore = false;
		ScoreDisplay = false;
		timeBonus = false;
		cache = false;
		AfflictionStatus = Affliction.None;
		SlotMobStatus = MobStatus.Untapped;
		FireZombieAge = 0;
		IsFlipped = false;
		transform.localScale = SLOT_SCALE;
		// Alpha is set back to 1 so the refilled gem is fully opaque whatever alpha the renderer
		// was left with.
		Color c = Renderer.color;
		c.a = 1f;
		Renderer.color = c;
		// A hole stays hidden even after a refill.
		Renderer.enabled = NonEmpty;
		UpdateSprite();
	}

	/// <summary>
	/// Clears the piece now; its sprite goes after delay.
	/// </summary>
	public void Deactivate(float delay)
	{
		mActive = false;
		ScoreDisplay = false;
		// The coroutine path needs the object active in the hierarchy, because Unity cannot start
		// a coroutine on an inactive object; zero or negative delay hides at once.
		if (delay > 0f && gameObject.activeInHierarchy)
		{
			StartCoroutine(HideAfter(delay));
		}
		else
		{
			Renderer.enabled = false;
		}
	}

	IEnumerator HideAfter(float delay)
	{
		yield return new WaitForSeconds(delay);
		// Reset may have refilled the slot during the wait; hiding then would hide the new gem.
		if (!mActive)
		{
			Renderer.enabled = false;
		}
	}

	public void StopTween<T>() where T : UITweener
	{
		T tween = GetComponent<T>();
		if (tween != null)
		{
			tween.enabled = false;
			// A stopped alpha tween is forced to full alpha so the piece is not left half-faded;
			// the cast goes through object because a generic T cannot be cast to the class
			// directly.
			if (tween is TweenSpriteAlpha)
			{
				((TweenSpriteAlpha)(object)tween).alpha = 1f;
			}
		}
	}

	public Color GetActualVaultColor()
	{
		switch (VaultColor)
		{
			case BasicSlotType.Ammo: return new Color(0.85f, 0.2f, 0.2f, 1f);
			case BasicSlotType.Armor: return new Color(0.6f, 0.6f, 0.65f, 1f);
			case BasicSlotType.Food: return new Color(0.95f, 0.75f, 0.2f, 1f);
			case BasicSlotType.Gas: return new Color(0.3f, 0.8f, 0.3f, 1f);
			case BasicSlotType.Water: return new Color(0.25f, 0.5f, 0.95f, 1f);
			default: return new Color(0.6f, 0.4f, 0.2f, 1f);
		}
	}

	public void AnimateVaultDisperse()
	{
		// Scales to 1.25 and back every 0.15 s; StopPulse ends it after 0.6 s, about four legs,
		// and snaps the scale back, since the tween may stop mid-swing.
		TweenScale tween = TweenScale.Begin(gameObject, 0.15f, new Vector3(1.25f, 1.25f, 1f));
		tween.method = UITweener.Method.EaseInOut;
		tween.style = UITweener.Style.PingPong;
		StartCoroutine(StopPulse(tween, 0.6f));
	}

	IEnumerator StopPulse(TweenScale tween, float after)
	{
		yield return new WaitForSeconds(after);
		tween.enabled = false;
		transform.localScale = SLOT_SCALE;
	}

	public void DoBossHurtAnimation()
	{
		// Icy uses the miniboss set, Drake the fireboss set, and Zombie, Stone and Grampa the
		// default boss set.
		string controller = mBossType == BossEnemyType.Icy ? "MinibossAnimations" : mBossType == BossEnemyType.Drake ? "FirebossAnimations" : "BossAnimations";
		string prefix = mBossType == BossEnemyType.Icy ? "miniboss_zombie_hurt" : mBossType == BossEnemyType.Drake ? "fireboss_zombie_hurt" : "boss_zombie_hurt";
		if (BoardAnimationController.Main != null)
		{
			BoardAnimationController.Main.AddAnimation(prefix, transform.localPosition, 0f, true, controller);
		}
		AudioController.Main.PlaySound("boss_hurt");
	}

	public static RuntimeAnimatorController GetAnimationController(string name)
	{
		// The as-cast gives null when the asset is missing or is not an animator controller.
		return Resources.Load("Animations/" + name, typeof(RuntimeAnimatorController)) as RuntimeAnimatorController;
	}

	/// <summary>
	/// The sprite name of the piece, e.g. gem_water, special_gold_ammo, zombie_walker, crate_cracked.
	/// </summary>
	public string SpriteName
	{
		get
		{
			if (!NonEmpty)
			{
				return "none";
			}
			switch (mType)
			{
				case SlotType.Basic:
					// Example: BasicType Water gives "gem_water"; Special Gold on an Ammo gem
					// gives "special_gold_ammo"; Special Super gives "special_super".
					return "gem_" + mBasicType.ToString().ToLower();
				case SlotType.Special:
					if (Coloured)
					{
						return "special_" + mSpecialType.ToString().ToLower() + "_" + mBasicType.ToString().ToLower();
					}
					return "special_" + mSpecialType.ToString().ToLower();
				default:
					switch (mConflictType)
					{
						case ConflictSlotType.Zombie: return "zombie_" + mZombieType.ToString().ToLower();
						case ConflictSlotType.Crate: return "crate_" + mCrateCondition.ToString().ToLower();
						case ConflictSlotType.Vault: return "vault_" + VaultColor.ToString().ToLower();
						case ConflictSlotType.Boss: return "boss_" + mBossType.ToString().ToLower();
						// Fire, Wound, Bleed and Debris use their bare lowercase name, e.g.
						// "fire".
						default: return mConflictType.ToString().ToLower();
					}
			}
		}
	}

	void UpdateSprite()
	{
		string name = SpriteName;
		Sprite sprite;
		// Loads when the name is uncached or cached as null, so a missing sprite is retried on
		// each call.
		if (!sSprites.TryGetValue(name, out sprite) || sprite == null)
		{
			sprite = Resources.Load("Slots/" + name, typeof(Sprite)) as Sprite;
			sSprites[name] = sprite;
		}
		Renderer.sprite = sprite;
		// Never disables, so the sprite can be swapped on a cleared slot without showing it again.
		if (mActive && NonEmpty)
		{
			Renderer.enabled = true;
		}
	}
}
