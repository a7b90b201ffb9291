/*
 * Restarts three tweens together to play a stamp effect. This happens when Activate is called or
 * when the trigger flag is set, which Update clears after one run.
 */
using UnityEngine;

public class StampCrush : MonoBehaviour {
	
	public TweenAlpha alphaTween;
	public TweenScale scaleTween;
	public TweenAlpha fadeTween;

	public void Activate ()
	{
		// Resetting first makes every activation start from the beginning, even after a tween has
		// finished.
		alphaTween.Reset();
		scaleTween.Reset();
		fadeTween.Reset();
		alphaTween.enabled = true;
		alphaTween.Play(true);
		
		
		scaleTween.enabled = true;
		scaleTween.Play(true);
		
		fadeTween.enabled = true;
		fadeTween.Play(true);
	}
	
	public bool trigger;
	void Update()
	{
		if(trigger) {
			Activate();
			trigger = false;
		}
	}
}
