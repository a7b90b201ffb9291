/*
 * Drives a sprite's frame animation by state. SetAnimation records a lasting state and plays it.
 * PlayAnimation plays one state through a coroutine, waits for it to stop, then goes back to the
 * recorded state. Both routes go through RunAnimation, which rebuilds the animation's name prefix
 * from the sprite's current name.
 */
using UnityEngine;
using System.Collections;

public class CharacterAnimation : MonoBehaviour
{
	public UISprite sprite;
	public UISpriteAnimation animation;

	public enum State
	{
		Idle,
		Walking,
		Running,
		Attack,
		Shoot,
		PickUp,
		Death
	}
	private State mAnimationState;

	public void SetAnimation(State state)
	{
		mAnimationState = state;
		RunAnimation(state);
	}

	void RunAnimation(State state)
	{
		// The prefix is the text before the first underscore: a sprite named "hero_walk01" gives
		// "hero", then "hero_walk" for Walking. A name with no underscore is used whole.
		string preFix = sprite.spriteName.Split('_')[0];
		// PickUp has no case here, so it keeps the previous prefix, loop and speed and is only
		// reset.
		switch(state)
		{
			case State.Walking:
				animation.namePrefix = preFix + "_walk";
				animation.loop = true;
				animation.framesPerSecond = 8;
				break;
			case State.Running:
				animation.namePrefix = preFix + "_run";
				animation.loop = true;
				animation.framesPerSecond = 8;
				break;
			case State.Idle:
				animation.namePrefix = preFix + "_squat";
				animation.loop = true;
				animation.framesPerSecond = 4;
				break;
			case State.Shoot:
				animation.namePrefix = preFix + "_shooting";
				animation.loop = false;
				animation.framesPerSecond = 8;
				break;
			case State.Attack:
				animation.namePrefix = preFix + "_attack";
				animation.loop = false;
				animation.framesPerSecond = 8;
				break;
			case State.Death:
				animation.namePrefix = preFix + "_death";
				animation.loop = false;
				animation.framesPerSecond = 8;
				break;
		}
		animation.Reset();
	}

	public void PlayAnimation(State state)
	{
		StartCoroutine(RunAnimationOnce(state));
	}

	IEnumerator RunAnimationOnce(State state)
	{
		RunAnimation(state);
		// The wait ends only once the animation reports it is no longer playing. Then the state
		// last given to SetAnimation is applied again.
		while(animation.isPlaying)
		{
			yield return new WaitForEndOfFrame();
		}
		RunAnimation(mAnimationState);
	}
}
