/*
 * Shows queued messages one at a time. Update takes the oldest message when idle and plays the
 * slide-out tween, and OnSlideReturn clears the busy flag so the next message can start.
 */
using UnityEngine;

public class SliderMessage:MonoBehaviour {
	public TweenPosition slideOut;
	public TweenPosition slideReturn;
	public UILabel label;

	bool mAnimating;

	BetterList<string> MessageQueue = new BetterList<string>();

	public void Enqueue(string message) {
		MessageQueue.Add(message);
	}

	void Update() {
		if(MessageQueue.size > 0 && !mAnimating) {
			Activate (MessageQueue[0]);
			MessageQueue.RemoveAt(0);
			mAnimating = true;
		}
	}

	void Activate (string message) {
		slideOut.enabled = true;
		slideOut.Reset();
		slideOut.Play (true);
		// The tween still runs without a label; only the text is skipped.
		if(label != null) {
			label.text = message;
		}
	}

	void OnSlideOut(UITweener tween) {
		slideReturn.enabled = true;
		slideReturn.Reset();
		slideReturn.Play(true);
	}

	void OnSlideReturn (UITweener tween) {
		mAnimating = false;
	}

}
