/*
 * Text indicators come from a pool of UILabel objects under this layer. A coroutine hides each
 * label after a fixed delay, and GetLabel hands hidden ones out again. Callbacks fire from a
 * separate timed coroutine, not from any motion, so arrival is just a wait of OBJECTIVE_FLIGHT or
 * POWERUP_DROP seconds.
 */
using System;
using System.Collections;
using UnityEngine;

/// <summary>
/// The indicators that fly off the board: score popups, objective tokens flying to their cell,
/// time bonuses and the power-up drops. Each Display* with a callback calls it when its indicator
/// arrives.
/// </summary>
public class BoardIndicatorLayer : MonoBehaviour
{
	public const float SCORE_DURATION = 0.8f;
	public const float OBJECTIVE_FLIGHT = 0.5f;
	public const float POWERUP_DROP = 0.6f;

	private static BoardIndicatorLayer main;

	private BetterList<UILabel> mLabelPool = new BetterList<UILabel>();

	public static BoardIndicatorLayer Main
	{
		get { return main; }
	}

	/// <summary>
	/// Main is set only here, so it stays null until a layer has awoken, and it points at whichever
	/// layer awoke last.
	/// </summary>
	void Awake()
	{
		main = this;
	}

	public void DisplayScore(M3Slot slot, string score, float scale)
	{
		UILabel label = GetLabel();
		label.text = score;
		// Without a slot the label appears at the layer's origin.
		label.transform.localPosition = slot != null ? slot.transform.localPosition : Vector3.zero;
		label.transform.localScale = new Vector3(scale, scale, 1f);
		StartCoroutine(HideLabel(label, SCORE_DURATION));
	}

	public void DisplayScoreObjective(M3Slot slot, string score, float scale, Action onArrive)
	{
		DisplayScore(slot, score, scale);
		// The label hides after SCORE_DURATION (0.8 s) but the callback fires after
		// OBJECTIVE_FLIGHT (0.5 s), so the callback runs while the score still shows.
		StartCoroutine(Arrive(OBJECTIVE_FLIGHT, onArrive));
	}

	public void DisplayGemObjective(M3Slot slot, Action onArrive)
	{
		StartCoroutine(Arrive(OBJECTIVE_FLIGHT, onArrive));
	}

	public void DisplayKillObjective(M3Slot slot, Action onArrive)
	{
		StartCoroutine(Arrive(OBJECTIVE_FLIGHT, onArrive));
	}

	public void DisplayTimeBonus(M3Slot slot, Action onArrive)
	{
		UILabel label = GetLabel();
		label.text = "+5";
		label.transform.localPosition = slot != null ? slot.transform.localPosition : Vector3.zero;
		StartCoroutine(HideLabel(label, OBJECTIVE_FLIGHT));
		StartCoroutine(Arrive(OBJECTIVE_FLIGHT, onArrive));
	}

	public void DisplayGrenadePowerup(M3Slot slot, Action onLand)
	{
		AnimatePowerup("grenade_drop", slot, onLand);
	}

	public void DisplayBodyguardPowerup(M3Slot slot, Action onLand)
	{
		AnimatePowerup("bodyguard_drop", slot, onLand);
	}

	void AnimatePowerup(string prefix, M3Slot slot, Action onLand)
	{
		// With no animation controller or no slot, only the delayed callback runs.
		if (BoardAnimationController.Main != null && slot != null)
		{
			BoardAnimationController.Main.AddAnimation(prefix, slot.transform.localPosition, 0f, true);
		}
		StartCoroutine(Arrive(POWERUP_DROP, onLand));
	}

	IEnumerator Arrive(float delay, Action onArrive)
	{
		yield return new WaitForSeconds(delay);
		if (onArrive != null)
		{
			onArrive();
		}
	}

	IEnumerator HideLabel(UILabel label, float delay)
	{
		yield return new WaitForSeconds(delay);
		NGUITools.SetActive(label.gameObject, false);
	}

	/// <summary>
	/// Returns the first inactive pooled label. A new one is made only when every pooled label is
	/// showing, so the pool grows to the most labels visible at once and never shrinks.
	/// </summary>
	UILabel GetLabel()
	{
		for (int i = 0; i < mLabelPool.size; i++)
		{
			if (!NGUITools.GetActive(mLabelPool[i].gameObject))
			{
				NGUITools.SetActive(mLabelPool[i].gameObject, true);
				return mLabelPool[i];
			}
		}
		GameObject go = new GameObject("Indicator");
		go.transform.parent = transform;
		go.transform.localPosition = Vector3.zero;
		go.transform.localScale = Vector3.one;
		UILabel label = go.AddComponent<UILabel>();
		mLabelPool.Add(label);
		return label;
	}
}
