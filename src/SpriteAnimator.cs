using UnityEngine;

/// <summary>
/// Plays a short sprite flip-book (a star's shine): Play shows the sprite and runs through
/// frameCount frames of the spriteName prefix, then hides it again.
/// </summary>
public class SpriteAnimator : MonoBehaviour
{
	public string spriteName = "shine";
	public int frameCount = 8;
	public float framesPerSecond = 20f;

	private UISprite mSprite;
	private float mTime = -1f;

	public bool IsPlaying
	{
		get { return mTime >= 0f; }
	}

	public void Play()
	{
		if (mSprite == null)
		{
			mSprite = GetComponent<UISprite>();
		}
		mTime = 0f;
		enabled = true;
		UpdateFrame();
	}

	void Update()
	{
		if (mTime < 0f)
		{
			return;
		}
		mTime += Time.deltaTime;
		if (mTime * framesPerSecond >= frameCount)
		{
			mTime = -1f;
			if (mSprite != null)
			{
				mSprite.enabled = false;
			}
			return;
		}
		UpdateFrame();
	}

	void UpdateFrame()
	{
		if (mSprite != null)
		{
			mSprite.enabled = true;
			mSprite.spriteName = spriteName + "_" + Mathf.Min((int)(mTime * framesPerSecond), frameCount - 1);
		}
	}
}
