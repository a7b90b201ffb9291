using UnityEngine;

/// <summary>
/// Pulses the object's scale: it grows to scale times its size and back once over the duration.
/// </summary>
public class TweenPulse : UITweener
{
	public float scale = 1.5f;

	Vector3 mBaseScale = Vector3.one;

	protected override void OnUpdate(float factor, bool isFinished)
	{
		float size = isFinished ? 1f : 1f + (scale - 1f) * Mathf.Sin(factor * Mathf.PI);
		transform.localScale = mBaseScale * size;
	}

	/// <summary>
	/// A pulse begun while another is running keeps the size the object had before the first one.
	/// </summary>
	public static TweenPulse Begin(GameObject go, float duration, float scale)
	{
		TweenPulse running = go.GetComponent<TweenPulse>();
		Vector3 baseScale = (running != null && running.enabled) ? running.mBaseScale : go.transform.localScale;
		TweenPulse tween = UITweener.Begin<TweenPulse>(go, duration);
		tween.mBaseScale = baseScale;
		tween.scale = scale;
		return tween;
	}
}
