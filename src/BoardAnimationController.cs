/*
 * A singleton pool of BoardAnimation instances built from the "M3BoardAnimation" resource. Awake
 * sets Main and creates initialPoolSize hidden instances. AddAnimation reuses the first inactive
 * instance, or adds one more when all are active.
 */
using UnityEngine;

public class BoardAnimationController : MonoBehaviour 
{
	private static BoardAnimationController main = null;
	
	public int initialPoolSize = 10;
	private BetterList<BoardAnimation> mAnimationPool = new BetterList<BoardAnimation>();

	private void Awake()
	{
		main = this;
		for (int i = 0; i < initialPoolSize; i++)
		{
			BoardAnimation anim = NGUITools.AddChild(gameObject, Resources.Load<GameObject>("M3BoardAnimation"), false, false).GetComponent<BoardAnimation>();
			mAnimationPool.Add(anim);
			// Hiding each new instance leaves it inactive, and an inactive instance is what
			// AddAnimation treats as free.
			anim.Hide();
		}
	}
	
	public BoardAnimation AddAnimation(string prefix, Vector3 location, float delay, bool autohide = true, string animationController = "BoardAnimations")
	{
		for (int i = 0; i < mAnimationPool.size; i++)
		{
			if (!NGUITools.GetActive(mAnimationPool[i].gameObject))
			{
				mAnimationPool[i].Show(prefix, location, delay, autohide, animationController);

				return mAnimationPool[i];
			}
		}

		BoardAnimation anim = NGUITools.AddChild(gameObject, Resources.Load<GameObject>("M3BoardAnimation"), false, false).GetComponent<BoardAnimation>();
		mAnimationPool.Add(anim);
		anim.Show(prefix, location, delay, autohide, animationController);
		return anim;
	}
	
	public static BoardAnimationController Main 
	{ 
		get { return main; }
	}
}
