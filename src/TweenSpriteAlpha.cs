/*
 * Fades the alpha of a SpriteRenderer on the same object between from and to as the tween runs;
 * Begin starts the fade from the present alpha toward the given one.
 */
using UnityEngine;

/// <summary>
/// Tweens the alpha of the object's SpriteRenderer from one value to another.
/// </summary>
public class TweenSpriteAlpha : UITweener
{
	public float from = 1f;
	public float to = 1f;

	private SpriteRenderer mSprite;

	public float alpha
	{
		get
		{
			if (mSprite == null)
			{
				mSprite = GetComponent<SpriteRenderer>();
			}
			// Without a SpriteRenderer the alpha reads as 1 and setting it does nothing.
			return mSprite != null ? mSprite.color.a : 1f;
		}
		set
		{
			if (mSprite == null)
			{
				mSprite = GetComponent<SpriteRenderer>();
			}
			if (mSprite != null)
			{
				Color c = mSprite.color;
				c.a = value;
				mSprite.color = c;
			}
		}
	}

	protected override void OnUpdate(float factor, bool isFinished)
	{
		alpha = Mathf.Lerp(from, to, factor);
	}

	public static TweenSpriteAlpha Begin(GameObject go, float duration, float alpha)
	{
		TweenSpriteAlpha comp = UITweener.Begin<TweenSpriteAlpha>(go, duration);
		comp.from = comp.alpha;
		comp.to = alpha;
		// A zero or negative duration sets the target alpha at once and stops the tween.
		if (duration <= 0f)
		{
			comp.OnUpdate(1f, true);
			comp.enabled = false;
		}
		return comp;
	}
}
