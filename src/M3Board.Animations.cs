/*
 * Drives the visual side of board changes: choosing a break animation and sound for a cleared
 * slot, tweening falling slots with a bounce, scaling slots for a refresh, and flying projectiles
 * from an origin slot to target slots for purge, boss, gas, water and vault effects. Many of these
 * raise the shared animationWaitCounter before starting a coroutine and lower it when their tweens
 * or timers end; the boss projectile and pulse animations do not touch it. Several coroutines
 * change slot state (fire, deactivation, basic type) only after the projectile lands. The closing
 * helpers build the list of basic types that may spawn and pick one at random.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Random = UnityEngine.Random;

public partial class M3Board : MonoBehaviour
{
	/// <summary>
	/// Picks the animation from the override arguments rather than the slot's current state. Zombie
	/// type, fire age, boss health and type, and vault colour are still read from the slot.
	/// Branches are tested in order, so overrideColoured wins over any overrideType. A combination
	/// that matches no branch plays nothing. Callers that pass Special and Super with
	/// overrideColoured false get "special_break" whatever the slot holds.
	/// </summary>
	private void AnimateSlotClear(M3Slot slot, float delay, M3Slot.SlotType overrideType, M3Slot.BasicSlotType overrideBasicType,
		M3Slot.SpecialSlotType overrideSpecialType, M3Slot.ConflictSlotType overrideConflictType, M3Slot.CrateConditionLevel overrideCrateCondition,
		bool overrideColoured, bool overrideIsFlipped)
	{
		if (overrideColoured)
		{
			if (overrideBasicType == M3Slot.BasicSlotType.Ammo)
			{
				AnimateSlot(slot, "ammo_break", delay);
			}
			else if (overrideBasicType == M3Slot.BasicSlotType.Food)
			{
				AnimateSlot(slot, "food_break", delay);
			}
			else if (overrideBasicType == M3Slot.BasicSlotType.Gas)
			{
				AnimateSlot(slot, "gas_break", delay);
			}
			else if (overrideBasicType == M3Slot.BasicSlotType.Armor)
			{
				AnimateSlot(slot, "scrap_break", delay);
			}
			else if (overrideBasicType == M3Slot.BasicSlotType.Water)
			{
				AnimateSlot(slot, "water_break", delay);
			}
			else
			{
				// Any basic type other than the five tested above, Wood for one, falls through to
				// the wood break.
				AnimateSlot(slot, "wood_break", delay);
			}
		}
		else if (overrideType == M3Slot.SlotType.Special && overrideSpecialType == M3Slot.SpecialSlotType.Ingredient)
		{
			AnimateSlot(slot, "survivor_rescue", delay);
			AudioController.Main.PlaySound("survivor_escape");
		}
		else if (overrideType == M3Slot.SlotType.Special && overrideSpecialType == M3Slot.SpecialSlotType.Crucible)
		{
			AnimateSlot(slot, overrideIsFlipped ? "party_zombie_death_rw" : "party_zombie_death", delay);
		}
		else if (overrideType == M3Slot.SlotType.Conflict && overrideConflictType == M3Slot.ConflictSlotType.Zombie)
		{
			// Every zombie death spawns a bullet at the slot and a gunshot sound. The one
			// exception is an aged fire zombie, which clears shootBullet. A zombie type outside
			// the five listed plays no death animation but still gets the bullet.
			bool shootBullet = true;
			if (slot.ZombieType == HordeSpawnTile.ZombieType.Limping)
			{
				AnimateSlot(slot, overrideIsFlipped ? "zombie_limper_death_reverse" : "zombie_limper_death", delay);
			}
			else if (slot.ZombieType == HordeSpawnTile.ZombieType.Walker)
			{
				AnimateSlot(slot, overrideIsFlipped ? "zombie_death_reverse" : "zombie_death", delay);
			}
			else if (slot.ZombieType == HordeSpawnTile.ZombieType.Frost)
			{
				AnimateSlot(slot, overrideIsFlipped ? "zombie_frost_death" : "zombie_frost_death", delay);
			}
			else if (slot.ZombieType == HordeSpawnTile.ZombieType.Armored)
			{
				AnimateSlot(slot, overrideIsFlipped ? "riot_death_rw" : "riot_death", delay);
			}
			else if (slot.ZombieType == HordeSpawnTile.ZombieType.Fire)
			{
				// For example, a fire zombie of age 2 dies normally with a bullet, while age 3 or
				// more disintegrates and skips the bullet.
				if (slot.FireZombieAge < 3)
				{
					AnimateSlot(slot, overrideIsFlipped ? "zombie_fire_death_reverse" : "zombie_fire_death", delay);
				}
				else
				{
					AnimateSlot(slot, overrideIsFlipped ? "zombie_fire_disintegrate_reverse" : "zombie_fire_disintegrate", delay);

					shootBullet = false;
				}
			}

			if (shootBullet)
			{
				BoardAnimationController.Main.AddAnimation("bullet", slot.transform.localPosition, delay, true);
				AudioController.Main.PlaySound("gunshot_glass");
			}
		}
		else if (overrideType == M3Slot.SlotType.Conflict && overrideConflictType == M3Slot.ConflictSlotType.Crate)
		{
			// A crate condition outside these three levels plays neither an animation nor a sound.
			if (overrideCrateCondition == M3Slot.CrateConditionLevel.Cracked)
			{
				AnimateSlot(slot, "crate_cracked_break", delay);
				AudioController.Main.PlaySound("crate_big");
			}
			else if (overrideCrateCondition == M3Slot.CrateConditionLevel.Scratched)
			{
				AnimateSlot(slot, "crate_scratched_break", delay);
				AudioController.Main.PlaySound("crate_small");
			}
			else if (overrideCrateCondition == M3Slot.CrateConditionLevel.Pristine)
			{
				AnimateSlot(slot, "crate_pristine_break", delay);
				AudioController.Main.PlaySound("crate_small");
			}
		}
		else if (overrideType == M3Slot.SlotType.Conflict && overrideConflictType == M3Slot.ConflictSlotType.Debris)
		{
			AnimateSlot(slot, "debris_break", delay);
		}
		else if (overrideType == M3Slot.SlotType.Conflict && overrideConflictType == M3Slot.ConflictSlotType.Boss)
		{
			// A boss with health left only plays its hurt animation, and the delay is not used. At
			// zero health, the death animation comes from the animation set for that boss type,
			// followed by the shared death pause.
			if (slot.BossHealth > 0)
			{
				slot.DoBossHurtAnimation();
			}
			else if (slot.BossType == M3Slot.BossEnemyType.Zombie)
			{
				BoardAnimation deathAnimation = AnimateSlot(slot, "boss_zombie_death", delay, "BossAnimations");
				StartCoroutine(PauseForBossDeath(deathAnimation, 1f, 2f, 1f));
			}
			else if (slot.BossType == M3Slot.BossEnemyType.Icy)
			{
				BoardAnimation deathAnimation = AnimateSlot(slot, "miniboss_zombie_death", delay, "MinibossAnimations");
				StartCoroutine(PauseForBossDeath(deathAnimation, 1f, 2f, 1f));
			}
			else if (slot.BossType == M3Slot.BossEnemyType.Drake)
			{
				BoardAnimation deathAnimation = AnimateSlot(slot, "fireboss_zombie_death", delay, "FirebossAnimations");
				StartCoroutine(PauseForBossDeath(deathAnimation, 1f, 2f, 1f));
			}
		}
		else if (overrideType == M3Slot.SlotType.Conflict && overrideConflictType == M3Slot.ConflictSlotType.Vault)
		{
			BoardAnimation animation = AnimateSlot(slot, "vault_break", delay);
			// Tints the break sprite with the vault's colour, read from the animator's
			// SpriteRenderer.
			animation.animator.GetComponent<SpriteRenderer>().color = slot.GetActualVaultColor();
			AudioController.Main.PlaySound("vault_explode");
		}
		else if (overrideType == M3Slot.SlotType.Special && overrideSpecialType == M3Slot.SpecialSlotType.Super)
		{
			AnimateSlot(slot, "special_break", delay);
		}
		else if (overrideType == M3Slot.SlotType.Conflict && overrideConflictType == M3Slot.ConflictSlotType.Fire)
		{
			AnimateSlot(slot, "smoke", delay);
			AudioController.Main.PlaySound("fire_out");
			// Called after a fire slot is put out, just as IgniteSlot calls it after a fire is
			// added.
			SetFireLoopVolume();
		}
	}

	/// <summary>
	/// Waits one frame, then pauses the objective controller and holds a wait slot for pause +
	/// animation + fade seconds; all callers use 1 + 2 + 1 = 4 s. Three sounds mark the stages. The
	/// death sprite is then shaken and faded to alpha 0. The counter is released and the pause
	/// lifted before the final frame. The shake and fade are disabled only after that frame.
	/// </summary>
	IEnumerator PauseForBossDeath(BoardAnimation deathAnimation, float pauseDuration, float animationDuration, float fadeDuration)
	{
		yield return new WaitForEndOfFrame();

		ObjectiveController.Main.Paused = true;
		++animationWaitCounter;
		AudioController.Main.PlaySound("boss_attack");
		yield return new WaitForSeconds(pauseDuration);
		AudioController.Main.PlaySound("boss_death");
		yield return new WaitForSeconds(animationDuration);
		AudioController.Main.PlaySound("zombie_death");

		// Ping-pongs the sprite between 10 units left and 10 units right every 0.025 s while it
		// fades.
		TweenPosition shake = TweenPosition.Begin(deathAnimation.animator.gameObject, 0.025f, Vector3.right * 10f);
		shake.from = Vector3.left * 10f;
		shake.method = UITweener.Method.Linear;
		shake.style = UITweener.Style.PingPong;

		TweenSpriteAlpha fade = TweenSpriteAlpha.Begin(deathAnimation.animator.gameObject, fadeDuration, 0f);
		fade.method = UITweener.Method.EaseOut;
		fade.style = UITweener.Style.Once;

		yield return new WaitForSeconds(fadeDuration);

		--animationWaitCounter;
		ObjectiveController.Main.Paused = false;

		yield return new WaitForEndOfFrame();

		shake.enabled = false;
		fade.enabled = false;
	}

	/// <summary>
	/// Waits until ShouldWaitForAnimations returns false. Then, for each vault with unused
	/// dispersion entries, it transforms random slots to the vault colour using entry
	/// VaultDispersion[VaultHits]. Slots it transforms are appended to the caller's ignoreSlots, so
	/// a later vault in the same pass cannot pick them again. VaultHits advances even when nothing
	/// was transformed. A vault whose VaultHits already equals VaultDispersion.Length is skipped.
	/// </summary>
	IEnumerator DisperseAllVaults(BetterList<M3Slot> vaults, BetterList<M3Slot> ignoreSlots)
	{
		while (ShouldWaitForAnimations())
		{
			yield return new WaitForEndOfFrame();
		}

		++animationWaitCounter;

		Dictionary<M3Slot, BetterList<M3Slot>> vaultDisperseSlots = new Dictionary<M3Slot, BetterList<M3Slot>>();

		foreach (M3Slot vault in vaults)
		{
			if (vault.VaultHits < vault.VaultDispersion.Length)
			{
				BetterList<M3Slot> transformedSlots = TransformRandomSlots(vault.VaultDispersion[vault.VaultHits], vault.VaultColor, ignoreSlots);

				// Only vaults that changed at least one slot get an entry, so VaultDisperseSlots
				// receives no empty lists.
				if (transformedSlots.size > 0)
				{
					vaultDisperseSlots.Add(vault, transformedSlots);
				}

				foreach (M3Slot slot in transformedSlots)
				{
					ignoreSlots.Add(slot);
				}

				++vault.VaultHits;
			}
		}

		--animationWaitCounter;

		if (vaultDisperseSlots.Count > 0)
		{
			VaultDisperseSlots(vaultDisperseSlots);
		}
	}

	/// <summary>
	/// Moves each slot along its collapsePositions path, starting each one 0.005 s after the
	/// previous slot. The slot then bounces up a quarter slot and back down, with the bounces
	/// chained by delay. Each slot holds one wait count until OnCollapseFinish sees all three
	/// tweens stop. Slots listed in igniteSlots catch fire at the moment their fall ends.
	/// </summary>
	void PerformCollapseAnimation(SlotAnimation collapseAnimation)
	{
		for (int i = 0, l = collapseAnimation.slots.Length; i < l; i++)
		{
			M3Slot slot = collapseAnimation.slots[i];

			TweenPath tween = TweenPath.Begin(slot.gameObject, MIN_COLLAPSE_SPEED, MAX_COLLAPSE_SPEED, COLLAPSE_THRESHOLD, collapseAnimation.collapsePositions[i]);
			tween.method = UITweener.Method.EaseIn;
			// For example, the slot at index 4 starts 0.02 s after the first.
			tween.delay = 0.005f * i;
			tween.style = UITweener.Style.Once;

			// Bounce
			// - Up
			TweenPath bounce1 = slot.gameObject.AddComponent<TweenPath>();
			bounce1.Positions = new Vector3[2];
			// Both bounces start and end at the last point of the fall path, so the slot comes to
			// rest where the fall put it.
			bounce1.Positions[0] = tween.Positions[tween.Positions.Length - 1];
			bounce1.Positions[1] = tween.Positions[tween.Positions.Length - 1] + (0.25f * SLOT_SIZE) * Vector3.up;
			bounce1.Speed = COLLAPSE_BOUNCE_SPEED;
			bounce1.method = UITweener.Method.EaseOut;
			// The bounce waits out the fall's delay plus its duration. bounce2 waits the same way
			// on bounce1, so the three tweens run one after another.
			bounce1.delay = tween.duration + tween.delay;
			bounce1.style = UITweener.Style.Once;
			// - Down
			TweenPath bounce2 = slot.gameObject.AddComponent<TweenPath>();
			bounce2.Positions = new Vector3[2];
			bounce2.Positions[0] = tween.Positions[tween.Positions.Length - 1] + (0.25f * SLOT_SIZE) * Vector3.up;
			bounce2.Positions[1] = tween.Positions[tween.Positions.Length - 1];
			bounce2.Speed = COLLAPSE_BOUNCE_SPEED;
			bounce2.method = UITweener.Method.EaseIn;
			bounce2.delay = bounce1.duration + bounce1.delay;
			bounce2.style = UITweener.Style.Once;

			++animationWaitCounter;
			StartCoroutine(OnCollapseFinish(tween, bounce1, bounce2));

			if (collapseAnimation.igniteSlots.Contains(slot))
			{
				StartCoroutine(IgniteSlot(slot, tween.delay + tween.duration));
			}
		}
	}

	/// <summary>
	/// Polls each frame until all three tweens are disabled. It then removes only the two bounce
	/// components added for this fall and releases the wait count. A slot flagged by
	/// AssignDropAudio plays "&lt;basic type&gt;_drop" once and the flag is cleared; a Gas slot,
	/// for example, plays "gas_drop".
	/// </summary>
	IEnumerator OnCollapseFinish(TweenPath tween, TweenPath bounce1, TweenPath bounce2)
	{
		M3Slot slot = tween.GetComponent<M3Slot>();

		while (tween.enabled || bounce1.enabled || bounce2.enabled)
		{
			yield return new WaitForEndOfFrame();
		}

		Destroy(bounce1);
		Destroy(bounce2);

		--animationWaitCounter;

		if (slot.DropAudio)
		{
			AudioController.Main.PlaySound(slot.BasicType.ToString().ToLower() + "_drop");
			slot.DropAudio = false;
		}
	}

	/// <summary>
	/// After the delay, which is the end of the fall, turns the slot into a fire conflict and
	/// updates the fire loop volume.
	/// </summary>
	IEnumerator IgniteSlot(M3Slot slot, float delay)
	{
		yield return new WaitForSeconds(delay);
		slot.Type = M3Slot.SlotType.Conflict;
		slot.ConflictType = M3Slot.ConflictSlotType.Fire;
		SetFireLoopVolume();
	}

	/// <summary>
	/// Shrinks each slot to zero, or grows it to SLOT_SCALE when invertRefresh is set. Each slot
	/// starts 0.01 s after the previous one, and each holds one wait count.
	/// </summary>
	void PerformRefreshAnimation(SlotAnimation refreshAnimation)
	{
		for (int i = 0, l = refreshAnimation.slots.Length; i < l; i++)
		{
			M3Slot slot = refreshAnimation.slots[i];

			TweenScale tween = TweenScale.Begin(slot.gameObject, REFRESH_TWEEN_DURATION, refreshAnimation.invertRefresh ? M3Slot.SLOT_SCALE : Vector2.zero);
			tween.method = UITweener.Method.EaseOut;
			tween.delay = 0.01f * i;
			tween.style = UITweener.Style.Once;

			++animationWaitCounter;
			// Waits the tween's length plus this slot's stagger before polling, so a tween that
			// has not started yet is not taken as finished.
			StartCoroutine(OnRefreshFinish(REFRESH_TWEEN_DURATION + (0.01f * i), tween));
		}
	}

	IEnumerator OnRefreshFinish(float duration, TweenScale tween)
	{
		yield return new WaitForSeconds(duration);

		while (tween.enabled)
		{
			yield return new WaitForEndOfFrame();
		}

		--animationWaitCounter;
	}

	/// <summary>
	/// Fades each slot to alpha 0.25 and back repeatedly. It holds no wait count, so the board does
	/// not wait on it.
	/// </summary>
	void PerformPulseAnimation(SlotAnimation pulseAnimation)
	{
		for (int i = 0, l = pulseAnimation.slots.Length; i < l; i++)
		{
			M3Slot slot = pulseAnimation.slots[i];

			TweenSpriteAlpha tween = TweenSpriteAlpha.Begin(slot.gameObject, PULSE_DURATION, 0.25f);
			tween.method = UITweener.Method.Linear;
			tween.delay = 0f;
			tween.style = UITweener.Style.PingPong;
		}
	}

	/// <summary>
	/// Shuffles the caller's slots array in place by swapping each index with a random one. It then
	/// fires a PurgeTarget coroutine at every slot except the origin. Each coroutine is spaced
	/// PURGE_TWEEN_STAGGER further apart and holds its own wait count. The origin clears at once
	/// with the special break.
	/// </summary>
	void PerformPurgeAnimation(SlotAnimation purgeAnimation)
	{
		int purgeStagger = 0;

		for (int i = 0, l = purgeAnimation.slots.Length; i < l; i++)
		{
			int j = Random.Range(0, l);
			M3Slot temp = purgeAnimation.slots[i];
			purgeAnimation.slots[i] = purgeAnimation.slots[j];
			purgeAnimation.slots[j] = temp;
		}

		for (int i = 0, l = purgeAnimation.slots.Length; i < l; i++)
		{
			M3Slot slot = purgeAnimation.slots[i];

			if (slot == purgeAnimation.clearOriginSlot)
				continue;

			++purgeStagger;

			++animationWaitCounter;
			// purgeStagger counts only non-origin slots, so skipping the origin leaves no timing
			// gap. The sound flag is true for the 1st, 4th, 7th… target, so roughly one in three
			// targets plays a sound.
			StartCoroutine(PurgeTarget(slot, purgeAnimation.clearOriginSlot, PURGE_TWEEN_STAGGER * purgeStagger, purgeStagger % 3 == 1));
		}

		AudioController.Main.PlaySound("match5_clear");
		// These override values select the Special/Super branch, which plays "special_break"; the
		// crate, conflict and basic arguments are not used on that path.
		AnimateSlotClear(purgeAnimation.clearOriginSlot, 0f, M3Slot.SlotType.Special, M3Slot.BasicSlotType.Ammo,
			M3Slot.SpecialSlotType.Super, M3Slot.ConflictSlotType.Wound, M3Slot.CrateConditionLevel.Cracked, false, false);
	}

	/// <summary>
	/// After its stagger, flies a shrapnel sprite from the origin to the target in 0.1 s, rotated
	/// to face its travel. When it lands, the target plays its clear animation and is deactivated,
	/// and the wait count is released.
	/// </summary>
	IEnumerator PurgeTarget(M3Slot targetSlot, M3Slot originSlot, float stagger, bool withSound)
	{
		yield return new WaitForSeconds(stagger);

		BoardAnimation shrapnelAnimation = BoardAnimationController.Main.AddAnimation("shrapnel", originSlot.transform.localPosition, 0f, false);

		TweenPosition shrapnelTween = TweenPosition.Begin(shrapnelAnimation.gameObject, 0.1f, targetSlot.transform.localPosition);
		shrapnelTween.method = UITweener.Method.EaseIn;
		shrapnelTween.delay = 0f;
		shrapnelTween.style = UITweener.Style.Once;

		Vector3 delta = targetSlot.transform.localPosition - originSlot.transform.localPosition;
		float rotationAngle;
		// The angle is measured from the +y axis. For example, delta (0,10) gives 0°, (10,10)
		// gives -45°, and (10,0) takes the fallback -90°.
		if (Mathf.Abs(delta.y) > float.Epsilon)
		{
			rotationAngle = -Mathf.Atan2(delta.x, delta.y) * Mathf.Rad2Deg;
		}
		else
		{
			rotationAngle = (delta.x > 0f ? -90f : 90f);
		}

		shrapnelAnimation.transform.localRotation = Quaternion.Euler(0f, 0f, rotationAngle);

		yield return new WaitForSeconds(0.1f);

		while (shrapnelTween.enabled)
		{
			yield return new WaitForEndOfFrame();
		}

		shrapnelAnimation.EndAnimation();

		// A boss target uses the two-argument clear, so its own health and type choose the hurt or
		// death branch; any other target gets the forced special break.
		if (targetSlot.IsBoss)
		{
			AnimateSlotClear(targetSlot, 0f);
		}
		else
		{
			AnimateSlotClear(targetSlot, 0f, M3Slot.SlotType.Special, M3Slot.BasicSlotType.Ammo,
				M3Slot.SpecialSlotType.Super, M3Slot.ConflictSlotType.Wound, M3Slot.CrateConditionLevel.Cracked, false, false);
		}
		targetSlot.Deactivate(0f);

		if (withSound)
		{
			AudioController.Main.PlaySound("match5_clear");
		}

		--animationWaitCounter;
	}

	/// <summary>
	/// Sends a projectile, chosen by the origin boss's attack type, from the boss to every listed
	/// slot except the boss itself in 0.15 s. It holds no wait count and leaves the targets
	/// unchanged. A second sound plays when the projectiles arrive.
	/// </summary>
	void PerformBossTargetAnimation(SlotAnimation bossTargetAnimation)
	{
		for (int i = 0, l = bossTargetAnimation.slots.Length; i < l; i++)
		{
			M3Slot slot = bossTargetAnimation.slots[i];

			if (slot == bossTargetAnimation.clearOriginSlot)
				continue;

			BoardAnimation targetAnimation = null;
			if (bossTargetAnimation.clearOriginSlot.BossAttack == M3Slot.BossAttackType.CastRock)
			{
				targetAnimation = BoardAnimationController.Main.AddAnimation("rockmissile", bossTargetAnimation.clearOriginSlot.transform.localPosition, 0f, false, "BossAnimations");
			}
			else if (bossTargetAnimation.clearOriginSlot.BossAttack == M3Slot.BossAttackType.CastIce)
			{
				targetAnimation = BoardAnimationController.Main.AddAnimation("icemissile", bossTargetAnimation.clearOriginSlot.transform.localPosition, 0f, false, "MinibossAnimations");
			}
			else if (bossTargetAnimation.clearOriginSlot.BossAttack == M3Slot.BossAttackType.CastFire)
			{
				targetAnimation = BoardAnimationController.Main.AddAnimation("shrapnel", bossTargetAnimation.clearOriginSlot.transform.localPosition, 0f, false, "FirebossAnimations");
			}

			TweenPosition projectileTween = TweenPosition.Begin(targetAnimation.gameObject, 0.15f, slot.transform.localPosition);
			projectileTween.method = UITweener.Method.EaseIn;
			projectileTween.delay = 0f;
			projectileTween.style = UITweener.Style.Once;

			Vector3 delta = slot.transform.localPosition - bossTargetAnimation.clearOriginSlot.transform.localPosition;
			float rotationAngle;
			if (Mathf.Abs(delta.y) > float.Epsilon)
			{
				rotationAngle = -Mathf.Atan2(delta.x, delta.y) * Mathf.Rad2Deg;
			}
			else
			{
				rotationAngle = (delta.x > 0f ? -90f : 90f);
			}

			targetAnimation.transform.localRotation = Quaternion.Euler(0f, 0f, rotationAngle);

			StartCoroutine(FinishBossTarget(targetAnimation, slot, 0.15f, projectileTween));
		}

		AudioController.Main.PlaySound("match5_clear");
		StartCoroutine(SecondaryBossTargetSound(0.15f));
	}

	/// <summary>
	/// Only ends the projectile sprite once its tween stops; the target slot is not touched here.
	/// </summary>
	IEnumerator FinishBossTarget(BoardAnimation targetAnimation, M3Slot targetSlot, float duration, TweenPosition tween)
	{
		yield return new WaitForSeconds(duration);

		while (tween.enabled)
		{
			yield return new WaitForEndOfFrame();
		}

		targetAnimation.EndAnimation();
	}

	IEnumerator SecondaryBossTargetSound(float delay)
	{
		yield return new WaitForSeconds(delay);

		AudioController.Main.PlaySound("match5_clear");
	}

	/// <summary>
	/// Holds a single wait count for a fixed one second through FinishDisperse, rather than
	/// tracking each flight. Each flight takes 0.45–0.85 s. For each vault, it plays the vault's
	/// disperse animation and launches one resource sprite per transformed slot, named after the
	/// vault colour.
	/// </summary>
	void PerformVaultDisperseAnimation(SlotAnimation vaultDisperseAnimation)
	{
		++animationWaitCounter;

		foreach (M3Slot vault in vaultDisperseAnimation.vaultDisperseSlots.Keys)
		{
			vault.AnimateVaultDisperse();
			for (int i = 0, l = vaultDisperseAnimation.vaultDisperseSlots[vault].size; i < l; i++)
			{
				M3Slot disperseSlot = vaultDisperseAnimation.vaultDisperseSlots[vault][i];

				BoardAnimation targetAnimation = null;

				switch (vault.VaultColor)
				{
					case M3Slot.BasicSlotType.Ammo:
						targetAnimation = BoardAnimationController.Main.AddAnimation("ammo", vault.transform.localPosition, 0f, false);
						break;
					case M3Slot.BasicSlotType.Armor:
						targetAnimation = BoardAnimationController.Main.AddAnimation("armor", vault.transform.localPosition, 0f, false);
						break;
					case M3Slot.BasicSlotType.Food:
						targetAnimation = BoardAnimationController.Main.AddAnimation("food", vault.transform.localPosition, 0f, false);
						break;
					case M3Slot.BasicSlotType.Gas:
						targetAnimation = BoardAnimationController.Main.AddAnimation("gas", vault.transform.localPosition, 0f, false);
						break;
					case M3Slot.BasicSlotType.Water:
						targetAnimation = BoardAnimationController.Main.AddAnimation("water", vault.transform.localPosition, 0f, false);
						break;
					case M3Slot.BasicSlotType.Wood:
						targetAnimation = BoardAnimationController.Main.AddAnimation("wood", vault.transform.localPosition, 0f, false);
						break;
				}

				StartCoroutine(AnimateVaultDisperse(targetAnimation, disperseSlot, vault.VaultColor));
			}
		}

		StartCoroutine(FinishDisperse());
	}

	/// <summary>
	/// Runs the flight in three timed legs. First a 0.25 s burst toward the target of 25–100 units,
	/// then a 5-unit drift lasting a random 0.1–0.5 s, then a 0.1 s dash onto the target. On
	/// arrival, the target plays its clear animation for its current contents and becomes a basic
	/// slot of the vault's colour.
	/// </summary>
	IEnumerator AnimateVaultDisperse(BoardAnimation targetAnimation, M3Slot targetSlot, M3Slot.BasicSlotType targetType)
	{
		Vector3 burstDirection = (targetSlot.transform.localPosition - targetAnimation.transform.localPosition).normalized;
		TweenPosition burstMoveTween = TweenPosition.Begin(targetAnimation.gameObject, 0.25f, targetAnimation.transform.localPosition + burstDirection * Random.Range(25f, 100f));
		burstMoveTween.method = UITweener.Method.EaseInOut;
		burstMoveTween.delay = 0f;
		burstMoveTween.style = UITweener.Style.Once;
		yield return new WaitForSeconds(0.25f);

		float pauseDuration = Random.Range(0.1f, 0.5f);
		TweenPosition pauseMoveTween = TweenPosition.Begin(targetAnimation.gameObject, pauseDuration, targetAnimation.transform.localPosition + burstDirection * 5f);
		pauseMoveTween.method = UITweener.Method.Linear;
		yield return new WaitForSeconds(pauseDuration);

		TweenPosition moveTween = TweenPosition.Begin(targetAnimation.gameObject, 0.1f, targetSlot.transform.localPosition);
		moveTween.method = UITweener.Method.EaseIn;
		yield return new WaitForSeconds(0.1f);

		targetAnimation.EndAnimation();
		AnimateSlotClear(targetSlot, 0f);
		targetSlot.Type = M3Slot.SlotType.Basic;
		targetSlot.BasicType = targetType;
	}

	IEnumerator FinishDisperse()
	{
		yield return new WaitForSeconds(1f);

		--animationWaitCounter;
	}

	/// <summary>
	/// Works like the purge, but with no origin skip: every listed slot, the origin included if it
	/// is in the list, gets a target coroutine with its own wait count. Every third target plays a
	/// sound, starting with the first.
	/// </summary>
	void PerformGasExplodeAnimation(SlotAnimation gasExplodeAnimation)
	{
		int explodeStagger = 0;

		for (int i = 0, l = gasExplodeAnimation.slots.Length; i < l; i++)
		{
			int j = Random.Range(0, l);
			M3Slot temp = gasExplodeAnimation.slots[i];
			gasExplodeAnimation.slots[i] = gasExplodeAnimation.slots[j];
			gasExplodeAnimation.slots[j] = temp;
		}

		for (int i = 0, l = gasExplodeAnimation.slots.Length; i < l; i++)
		{
			M3Slot slot = gasExplodeAnimation.slots[i];

			++explodeStagger;

			++animationWaitCounter;
			StartCoroutine(FinishGasExplodeAnimation(slot, gasExplodeAnimation.clearOriginSlot, M3Board.PURGE_TWEEN_STAGGER * explodeStagger, explodeStagger % 3 == 1));
		}

		AudioController.Main.PlaySound("match5_clear");
		AnimateSlotClear(gasExplodeAnimation.clearOriginSlot, 0f, M3Slot.SlotType.Special, M3Slot.BasicSlotType.Ammo,
			M3Slot.SpecialSlotType.Super, M3Slot.ConflictSlotType.Wound, M3Slot.CrateConditionLevel.Cracked, false, false);
	}

	/// <summary>
	/// Flies shrapnel to the target in 0.25 s. On landing, it plays the special break and sets the
	/// slot on fire. Unlike PurgeTarget, it does not deactivate the slot or check for a boss.
	/// </summary>
	IEnumerator FinishGasExplodeAnimation(M3Slot targetSlot, M3Slot originSlot, float stagger, bool withSound)
	{
		yield return new WaitForSeconds(stagger);

		BoardAnimation shrapnelAnimation = BoardAnimationController.Main.AddAnimation("shrapnel", originSlot.transform.localPosition, 0f, false);

		TweenPosition shrapnelTween = TweenPosition.Begin(shrapnelAnimation.gameObject, 0.25f, targetSlot.transform.localPosition);
		shrapnelTween.method = UITweener.Method.EaseIn;
		shrapnelTween.delay = 0f;
		shrapnelTween.style = UITweener.Style.Once;

		Vector3 delta = targetSlot.transform.localPosition - originSlot.transform.localPosition;
		float rotationAngle;
		if (Mathf.Abs(delta.y) > float.Epsilon)
		{
			rotationAngle = -Mathf.Atan2(delta.x, delta.y) * Mathf.Rad2Deg;
		}
		else
		{
			rotationAngle = (delta.x > 0f ? -90f : 90f);
		}

		shrapnelAnimation.transform.localRotation = Quaternion.Euler(0f, 0f, rotationAngle);

		yield return new WaitForSeconds(0.25f);

		while (shrapnelTween.enabled)
		{
			yield return new WaitForEndOfFrame();
		}

		shrapnelAnimation.EndAnimation();

		AnimateSlotClear(targetSlot, 0f, M3Slot.SlotType.Special, M3Slot.BasicSlotType.Ammo,
			M3Slot.SpecialSlotType.Super, M3Slot.ConflictSlotType.Wound, M3Slot.CrateConditionLevel.Cracked, false, false);

		targetSlot.Type = M3Slot.SlotType.Conflict;
		targetSlot.ConflictType = M3Slot.ConflictSlotType.Fire;

		if (withSound)
		{
			AudioController.Main.PlaySound("match5_clear");
		}

		--animationWaitCounter;
	}

	/// <summary>
	/// Pairs waterSlots[i] with slots[i]. The count comes from waterSlots.size, so slots must hold
	/// at least that many entries.
	/// </summary>
	void PerformWaterDouseAnimation(SlotAnimation waterDouseAnimation)
	{
		for (int i = 0; i < waterDouseAnimation.waterSlots.size; i++)
		{
			++animationWaitCounter;
			StartCoroutine(FinishWaterDouseAnimation(waterDouseAnimation.waterSlots[i], waterDouseAnimation.slots[i]));
		}
	}

	/// <summary>
	/// Flies a water projectile from the water slot to the fire slot in 0.25 s. On landing, the
	/// fire slot plays its clear animation, is deactivated and triggers the clear callback before
	/// the wait count is released.
	/// </summary>
	IEnumerator FinishWaterDouseAnimation(M3Slot waterSlot, M3Slot fireSlot)
	{
		BoardAnimation waterAnimation = BoardAnimationController.Main.AddAnimation("watermissile", waterSlot.transform.localPosition, 0f, false);

		TweenPosition waterTween = TweenPosition.Begin(waterAnimation.gameObject, 0.25f, fireSlot.transform.localPosition);
		waterTween.method = UITweener.Method.EaseIn;
		waterTween.delay = 0f;
		waterTween.style = UITweener.Style.Once;

		Vector3 delta = fireSlot.transform.localPosition - waterSlot.transform.localPosition;
		float rotationAngle;
		if (Mathf.Abs(delta.y) > float.Epsilon)
		{
			rotationAngle = -Mathf.Atan2(delta.x, delta.y) * Mathf.Rad2Deg;
		}
		else
		{
			rotationAngle = (delta.x > 0f ? -90f : 90f);
		}
		waterAnimation.transform.localRotation = Quaternion.Euler(0f, 0f, rotationAngle);

		yield return new WaitForSeconds(0.25f);

		while (waterTween.enabled)
		{
			yield return new WaitForEndOfFrame();
		}

		waterAnimation.EndAnimation();
		AnimateSlotClear(fireSlot, 0f);
		fireSlot.Deactivate(0f);

		TriggerClearCallback(fireSlot);

		--animationWaitCounter;
	}

	/// <summary>
	/// Groups the falling slots by the whole-number part of their path's summed squared segment
	/// lengths, and flags one slot per group to play the drop sound. In each group, the slot with
	/// the lowest local y is kept. For example, sums of 12.7 and 12.2 share key 12, and only the
	/// lower of those two slots keeps the flag.
	/// </summary>
	void AssignDropAudio(BetterList<M3Slot> slots, BetterList<Vector3[]> positions)
	{
		Dictionary<int, M3Slot> columnMap = new Dictionary<int, M3Slot>();

		for (int i = 0, l = slots.size; i < l; i++)
		{
			int key = (int)SumSqrMagnitude(positions[i]);

			if (!columnMap.ContainsKey(key))
			{
				columnMap.Add(key, slots[i]);
			}
			else if (slots[i].transform.localPosition.y < columnMap[key].transform.localPosition.y)
			{
				// Take lowest target
				columnMap[key] = slots[i];
			}
		}

		foreach (M3Slot slot in columnMap.Values)
		{
			slot.DropAudio = true;
		}
	}

	/// <summary>
	/// Adds the squared length of each segment of the path. For example, (0,0) → (0,-3) → (0,-7)
	/// gives 9 + 16 = 25; a path of one point gives 0.
	/// </summary>
	float SumSqrMagnitude(Vector3[] positions)
	{
		float sum = 0f;

		for (int i = 1, l = positions.Length; i < l; i++)
		{
			sum += (positions[i] - positions[i - 1]).sqrMagnitude;
		}

		return sum;
	}

	#region Internal
	/// <summary>
	/// Rebuilds the list from scratch: mask index i stands for BasicSlotType value i, and every
	/// true entry is added in index order.
	/// </summary>
	private void SetAvailibleTypes(bool[] mask)
	{
		availableSlotType.Clear();

		for (int i = 0; i < mask.Length; i++)
		{
			if (mask[i])
				availableSlotType.Add((M3Slot.BasicSlotType)i);
		}
	}

	public void ForceSetAvailibleTypes()
	{
		SetAvailibleTypes(availableTileSet);
	}

	/// <summary>
	/// The mask is freshly allocated, so every entry is false. endRange therefore equals the list
	/// size, and each pass of the second loop lowers rand by one until it drops below zero. For
	/// example, with 4 types and rand 2, the loop returns availableSlotType[2].
	/// </summary>
	public M3Slot.BasicSlotType RandomAvailableType()
	{
		bool[] mask = new bool[availableSlotType.size];
		int endRange = mask.Length;

		for (int i = 0; i < mask.Length; i++)
		{
			if (mask[i])
				--endRange;
		}

		int rand = UnityEngine.Random.Range(0, endRange);

		for (int i = 0; i < mask.Length; i++)
		{
			if (mask[i])
				continue;

			--rand;

			if (rand < 0)
				return availableSlotType[i];
		}

		return availableSlotType[0];
	}
	#endregion
}
