// Stand-in for NGUI's UISpriteAnimation: steps the sibling UISprite through the atlas sprites whose names start with namePrefix.
using System.Collections.Generic;
using UnityEngine;

public class UISpriteAnimation : MonoBehaviour
{
	public int framesPerSecond = 30;
	public string namePrefix = "";
	public bool loop = true;

	UISprite mSprite;
	List<string> mFrames;
	string mFramesPrefix;
	int mIndex;
	float mElapsed;
	bool mActive = true;

	/// <summary>False once a non-looping animation has shown its last frame, or when there are fewer than two frames.</summary>
	public bool isPlaying { get { return enabled && mActive && Frames().Count > 1; } }

	/// <summary>Starts again from the first frame.</summary>
	public void Reset()
	{
		mActive = true;
		mIndex = 0;
		mElapsed = 0f;
		if (Frames().Count > 0)
			mSprite.spriteName = mFrames[0];
	}

	List<string> Frames()
	{
		if (mSprite == null)
			mSprite = GetComponent<UISprite>();
		if (mFrames == null || mFramesPrefix != namePrefix)
		{
			mFramesPrefix = namePrefix;
			mFrames = new List<string>();
			if (mSprite != null && mSprite.atlas != null)
				foreach (UIAtlas.Sprite s in mSprite.atlas.spriteList)
					if (s.name.StartsWith(namePrefix))
						mFrames.Add(s.name);
			mFrames.Sort(System.StringComparer.Ordinal);
		}
		return mFrames;
	}

	void Update()
	{
		if (!isPlaying || framesPerSecond <= 0)
			return;
		mElapsed += Time.deltaTime;
		float frameTime = 1f / framesPerSecond;
		while (mElapsed >= frameTime && mActive)
		{
			mElapsed -= frameTime;
			if (++mIndex >= mFrames.Count)
			{
				mIndex = loop ? 0 : mFrames.Count - 1;
				mActive = loop;
			}
			mSprite.spriteName = mFrames[mIndex];
		}
	}
}
