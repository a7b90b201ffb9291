using UnityEngine;

/// <summary>
/// Moves the object's local position along a path of points at a set speed; the duration follows
/// from the path length and the speed.
/// </summary>
public class TweenPath : UITweener
{
	private Vector3[] mPositions = new Vector3[0];
	private float mSpeed = 1f;

	public Vector3[] Positions
	{
		get { return mPositions; }
		set { mPositions = value ?? new Vector3[0]; UpdateDuration(); }
	}

	public float Speed
	{
		get { return mSpeed; }
		set { mSpeed = value; UpdateDuration(); }
	}

	public float Length
	{
		get
		{
			float length = 0f;
			for (int i = 1; i < mPositions.Length; i++)
			{
				length += (mPositions[i] - mPositions[i - 1]).magnitude;
			}
			return length;
		}
	}

	void UpdateDuration()
	{
		duration = mSpeed > 0f ? Length / mSpeed : 0f;
	}

	protected override void OnUpdate(float factor, bool isFinished)
	{
		if (mPositions.Length == 0)
		{
			return;
		}
		float distance = Length * factor;
		for (int i = 1; i < mPositions.Length; i++)
		{
			float segment = (mPositions[i] - mPositions[i - 1]).magnitude;
			if (distance <= segment && segment > 0f)
			{
				transform.localPosition = Vector3.Lerp(mPositions[i - 1], mPositions[i], distance / segment);
				return;
			}
			distance -= segment;
		}
		transform.localPosition = mPositions[mPositions.Length - 1];
	}

	/// <summary>
	/// Longer paths move faster: the speed goes from minSpeed to maxSpeed as the length reaches
	/// threshold.
	/// </summary>
	public static TweenPath Begin(GameObject go, float minSpeed, float maxSpeed, float threshold, Vector3[] positions)
	{
		TweenPath comp = UITweener.Begin<TweenPath>(go, 0f);
		comp.mPositions = positions ?? new Vector3[0];
		float t = threshold > 0f ? Mathf.Clamp01(comp.Length / threshold) : 1f;
		comp.Speed = Mathf.Lerp(minSpeed, maxSpeed, t);
		if (comp.duration <= 0f)
		{
			comp.OnUpdate(1f, true);
			comp.enabled = false;
		}
		return comp;
	}
}
