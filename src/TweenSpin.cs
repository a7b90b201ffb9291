using UnityEngine;

/// <summary>
/// Turns the object by degrees about its z axis over each duration (a full clockwise turn by
/// default); style Loop keeps a spinner turning.
/// </summary>
public class TweenSpin : UITweener
{
	public float degrees = -360f;

	protected override void OnUpdate(float factor, bool isFinished)
	{
		transform.localRotation = Quaternion.Euler(0f, 0f, degrees * factor);
	}
}
