/*
 * Shows the progress of one puzzle objective as a label and an animated icon. LoadModel stores the
 * PuzzleObjective, redraws the label and picks the animation. Score, SetScore and Reset then
 * change the count and redraw through UpdateLabel. LoadModel must run before Score or SetScore is
 * used, because both read objective.goal.
 */
using System;
using UnityEngine;

public class Objective : MonoBehaviour
{
   	public SpriteRenderer sprite;
	public Animator animator;
	public UILabel label;
	
	private PuzzleObjective objective;
	/// <summary>
	/// Current progress, held at or below objective.goal by both setters.
	/// </summary>
	private int mScore = 0;
	/// <summary>
	/// Once set, this stays true until Reset runs, even if the score is later lowered below the
	/// goal.
	/// </summary>
	private bool mCompleted = false;
	
	public enum ClearType
	{
		Slime,
		Brick,
		Fence,
		Crate,
		Vault
	}
	
	public enum Type
	{
		Gem,
		Score,
		Kill,
		Ingredient,
		Survive,
		Clear,
		Cache,
		Boss,
		Fire
	}

	public Sprite ammoSprite;
	public Sprite foodSprite;
	public Sprite gasSprite;
	public Sprite armorSprite;
	public Sprite waterSprite;
	public Sprite woodSprite;
	public Sprite survivorSprite;
	public Sprite starSprite;
	public Sprite brushSprite;
	public Sprite cacheSprite;
	public Sprite zombieSprite;
	public Sprite fireSprite;
	public Sprite brickSprite;
	public Sprite fenceSprite;
	public Sprite crateSprite;
	public Sprite vaultSprite;
	public Sprite iceSprite;

	private void Start()
	{
		// This does nothing if LoadModel has not run yet. If LoadModel ran first, it redraws the
		// same text.
		UpdateLabel(false);
	}

	public void LoadModel(PuzzleObjective objective)
	{		
		this.objective = objective;
		UpdateLabel(false);
		UpdateSprite();
	}
	
	public void Reset()
	{
		// The guard is needed because the Score setter reads objective.goal and would fail with no
		// model loaded.
		if (objective != null)
		{
			Score = 0;
		}
		mCompleted = false;
		// Undoes the green colour that UpdateLabel sets on completion.
		label.color = Color.white;
	}

	public int Score
	{
		get { return mScore; }
		set
		{
			// The label pulses only when the score goes up. For example, with goal 10 and score 7,
			// setting 12 pulses, clamps the score to 10, marks the objective complete and shows
			// "10/10" in green.
			bool pulse = mScore < value;
			mScore = value;
			// Completed?
			if (mScore >= objective.goal)
			{
				mScore = objective.goal;
				mCompleted = true;
			}
			UpdateLabel(pulse);
		}
	}
	
	public void SetScore(int value, bool pulse = true)
	{
		// Unlike the Score setter, this pulses whenever the caller asks, even if the score goes
		// down or stays the same.
		mScore = value;
		// Completed?
		if (mScore >= objective.goal)
		{
			mScore = objective.goal;
			mCompleted = true;
		}
		UpdateLabel(pulse);
	}
	
	public bool Completed
	{
		get { return mCompleted; }
	}
	
	private void UpdateLabel(bool pulse = true)
	{
		if (objective == null)
		{
			return;
		}
		
		// This is checked again here, so completion is also caught when the label is redrawn
		// without going through a setter.
		if (mScore >= objective.goal)
		{
			mCompleted = true;
			label.color = Color.green;
		}
		
		if (objective.type == PuzzleObjective.Type.Survive)
		{
			// For Survive, the score counts turns already survived. With goal 5 and score 2, the
			// label reads "3 turns to go".
			label.text = (objective.goal - mScore) + " turns to go";
		}
		else if (objective.type == PuzzleObjective.Type.Clear && objective.clearType == PuzzleObjective.ClearType.Fire && objective.clearAll) {
			// A clear-all goal shows fixed text and no count.
			label.text = "All fire!";
		}
		else if (objective.type == PuzzleObjective.Type.Clear && objective.clearType == PuzzleObjective.ClearType.Ice && objective.clearAll) {
			label.text = "All ice!";
		}
		else
		{
			label.text = mScore + "/" + objective.goal;
		}
		if (pulse)
		{
			TweenPulse.Begin(label.gameObject, 0.2f, 2f);
		}
	}

	public Sprite BossSprite
	{
		// Each read loads the sprite again, since nothing is cached.
		get { return Resources.Load<Sprite>("Art/boss_zombie0"); }
	}

	public Sprite MiniBossSprite
	{
		get { return Resources.Load<Sprite>("Art/miniboss_idle0"); }

    }
    public Sprite FireBossSprite
    {
        get { return Resources.Load<Sprite>("Art/wound zombie_0"); }

    }

    private void UpdateSprite()
	{
		// The slot controller is set first, so every branch except the boss branches plays a state
		// from it. A clear type with no branch here plays no new state.
		animator.runtimeAnimatorController = M3Slot.GetAnimationController("SlotAnimations");
		if (objective.type == PuzzleObjective.Type.Gem)
		{
			// The state name is the gem type's enum name in lower case.
			animator.Play(objective.gemType.ToString().ToLower());
		}
		else if (objective.type == PuzzleObjective.Type.Ingredient)
		{
			animator.Play("survivor");
		}
		else if (objective.type == PuzzleObjective.Type.Kill)
		{
			animator.Play("zombie_limper");
		}
		else if (objective.type == PuzzleObjective.Type.Score) {
			animator.Play("star_small");
		} else if (objective.type == PuzzleObjective.Type.Clear) {
			if (objective.clearType == PuzzleObjective.ClearType.Slime)
			{
				animator.Play("brush_1");
			}
			else if (objective.clearType == PuzzleObjective.ClearType.Brick)
			{
				animator.Play("debris");
			}
			else if (objective.clearType == PuzzleObjective.ClearType.Fence)
			{
				animator.Play("fence");
			}
			else if (objective.clearType == PuzzleObjective.ClearType.Crate)
			{
				animator.Play("crate_pristine");
			}
			else if (objective.clearType == PuzzleObjective.ClearType.Vault)
			{
				animator.Play("vault");
			}
			else if (objective.clearType == PuzzleObjective.ClearType.Fire)
			{
				animator.Play("fire");
			}
			else if (objective.clearType == PuzzleObjective.ClearType.Ice)
			{
				animator.Play("frost");
            }
        } else if (objective.type == PuzzleObjective.Type.Cache) {
            animator.Play("cache");
        } else if (objective.type == PuzzleObjective.Type.Boss) {
            bool stone = false;
            bool ice = false;
            bool fire = false;
            // Scans every board slot to learn which boss kinds are present. If several are
            // present, stone wins over fire, and fire wins over ice.
            foreach (M3Slot slot in M3Board.Main.Slots)
            {
                if (slot.IsBoss)
                {
                    if (slot.AssociatedBossSlot.BossType == M3Slot.BossEnemyType.Stone)
                    {
                        stone = true;
                    }
                    else if (slot.AssociatedBossSlot.BossType == M3Slot.BossEnemyType.Icy)
                    {
                        ice = true;
                    }
                    else if (slot.AssociatedBossSlot.BossType == M3Slot.BossEnemyType.Drake)
                    {
                        fire = true;
                    }
                }
            }
            if (stone) {
		        animator.runtimeAnimatorController = M3Slot.GetAnimationController("BossAnimations");
		        animator.Play("boss_zombie");
				sprite.transform.localScale = new Vector3(0.2f, 0.2f, 1);
            }else if (fire)
            {
                animator.runtimeAnimatorController = M3Slot.GetAnimationController("FirebossAnimations");
                animator.Play("fireboss_zombie");
                sprite.transform.localScale = new Vector3(0.25f, 0.25f, 1);
                UIAnchor anchor = sprite.GetComponent<UIAnchor>();
                // The shift is relative to the current offset, so each call of UpdateSprite moves
                // the anchor another 5 pixels on both axes.
                anchor.pixelOffset = new Vector2(anchor.pixelOffset.x - 5, anchor.pixelOffset.y - 5);
            }else if (ice)
            {
                animator.runtimeAnimatorController = M3Slot.GetAnimationController("MinibossAnimations");
                animator.Play("miniboss_zombie");
                sprite.transform.localScale = new Vector3(0.25f, 0.25f, 1);
                UIAnchor anchor = sprite.GetComponent<UIAnchor>();
                anchor.pixelOffset = new Vector2(anchor.pixelOffset.x - 5, anchor.pixelOffset.y - 5);
            } else {
		        // If no boss slot matches, this falls back to the same look as the stone boss.
		        animator.runtimeAnimatorController = M3Slot.GetAnimationController("BossAnimations");
		        animator.Play("boss_zombie");
				sprite.transform.localScale = new Vector3(0.2f, 0.2f, 1);
			}
		}
	}
}
