/*
 * Starts the madness bonus. Madness stores the factor and sets flags on the board and the
 * objective controller. Normally it then plays a sign and sounds and runs a slide-out then
 * slide-return chain, and the end of that chain triggers the postgame cascade with the stored
 * factor. When the bonus is skipped, it cascades at once with 0.
 */
using UnityEngine;

public class ZombieMadness:MonoBehaviour {
	public Animator animator;
	public TweenPosition slideOut;
	public TweenPosition slideReturn;
	
	int madness_factor = 0;

	public void Madness(int madness, bool skipBonus = false) {
		madness_factor = madness;
		M3Board.Main.BonusCascading = true;
		ObjectiveController.Main.MadnessStarted = true;
		if(!skipBonus) {
			animator.Play("sign");
			AudioController.Main.PlayMusic("madness_music");
			AudioController.Main.PlaySound("kids_cheer");
			Activate ();
                
			ObjectiveController.Main.powerUpContainer1.GetComponent<UISpriteAnimation>().enabled = true;
			ObjectiveController.Main.powerUpContainer2.GetComponent<UISpriteAnimation>().enabled = true;
			 ObjectiveController.Main.powerUpContainer3.GetComponent<UISpriteAnimation>().enabled = true;
		}else{
			// Skipping passes 0, not the stored factor.
			M3Board.Main.TriggerPostgameCascade(0);
		}
	}

	void Activate() {
		this.slideOut.enabled = true;
		this.slideOut.Reset();
		this.slideOut.Play(true);
	}
	
	void OnSlideOut(UITweener tween) {
		slideReturn.enabled = true;
		slideReturn.Reset();
		slideReturn.Play(true);
	}
	
	void OnSlideReturn (UITweener tween) {
		M3Board.Main.TriggerPostgameCascade(madness_factor);
	}

}
