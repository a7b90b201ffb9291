/*
 * Slides a popup in or out vertically while fading a backing overlay, and registers each shown
 * popup with NoodleBackHandler so the back key dismisses it. Display either replays the show
 * animation on a popup that is already active, or activates it and lets OnEnable run the show.
 * Dismiss pops the back stack, animates out and deactivates the popup after the half-second
 * tweens. In the level scene, Display and Dismiss also pause and resume the objective controller.
 */
using System.Collections;
using UnityEngine;
using Zombies;

public class OverlayPopup : MonoBehaviour
{
	public Vector2 position = Vector2.zero;
	public GameObject overlayObject;

	private TweenPosition positionTween;
	private TweenAlpha alphaTween;
	private bool display;
	private bool upDirection;

	void Awake ()
	{
		// Make sure we have an anchor
		var anchor = this.overlayObject.GetComponent<UIAnchor>();
		if (anchor == null) {
			this.overlayObject.AddComponent<UIAnchor>();
		}

		// Make sure we have a stretch
		var stretch = this.overlayObject.GetComponent<UIStretch>();
		if (stretch == null) {
			stretch = this.overlayObject.AddComponent<UIStretch>();
		}
		// Stretches the overlay to twice its reference size on both axes.
		stretch.relativeSize = new Vector2(2, 2);
	}

	void OnEnable ()
	{
		// Uses the direction Display stored before activation, or false if none was stored.
		DisplayOverlayPopup(upDirection);
	}



	void DisplayOverlayPopup (bool upDirection = false)
	{
		Debug.Log("NoodleBackHandler - OverlayPopup calling noodlebackhandler");
		// A popup opened over a web view pushes no OVERLAY_POPUP entry.
		if(NoodleBackHandler.GetState() != NoodleBackHandler.State.WEB_VIEW) {
			NoodleBackHandler.SetStateWithDelegate(NoodleBackHandler.State.OVERLAY_POPUP, () => Dismiss(this.gameObject));
		}
		this.positionTween = TweenPosition.Begin(this.gameObject, 0.5f, new Vector3(this.position.x, this.position.y, this.transform.localPosition.z));
		// The popup starts 960 units below when upDirection is true, otherwise 960 above, and
		// eases to its set position.
		this.positionTween.from = new Vector3(0.0f, upDirection ? -960 : 960, this.transform.localPosition.z);
		this.positionTween.method = UITweener.Method.EaseOut;

		this.alphaTween = TweenAlpha.Begin(this.overlayObject, 0.5f, 0.75f);
		this.alphaTween.from = 0.0f;
		this.alphaTween.method = UITweener.Method.EaseIn;

		this.display = true;
		this.upDirection = upDirection;
	}

	void DismissOverlayPopup ()
	{
		Debug.Log("NoodleBackHandler - OverlayPopup calling popstack");
		NoodleBackHandler.PopStack();
		
		this.positionTween = TweenPosition.Begin(this.gameObject, 0.5f, new Vector3(0.0f, this.upDirection ? -960 : 960, this.transform.localPosition.z));
		this.positionTween.from = new Vector3(this.position.x, this.position.y, this.transform.localPosition.z);
		this.positionTween.method = UITweener.Method.EaseIn;

		this.alphaTween = TweenAlpha.Begin(this.overlayObject, 0.5f, 0.0f);
		this.alphaTween.from = 0.75f;
		this.alphaTween.method = UITweener.Method.EaseOut;

		this.StartCoroutine(Disable(0.5f));
		// display is cleared here, and Disable checks it after the delay. So a Display call during
		// the slide-out keeps the popup active.
		this.display = false;
	}

	IEnumerator Disable (float delay)
	{
		yield return new WaitForSeconds(delay);
		if (!this.display) {
			NGUITools.SetActive(this.gameObject, false);
		}
	}

	public static void Display (GameObject popupObject, bool upDirection = false)
	{

		var popup = popupObject.GetComponent<OverlayPopup>();
		// An inactive popup only gets its direction stored. Activating it triggers OnEnable, which
		// shows it.
		if (popup != null && NGUITools.GetActive(popupObject)) {
			popup.DisplayOverlayPopup(upDirection);
		} else {
			if (popup != null) {
				popup.upDirection = upDirection;
			}
			NGUITools.SetActive(popupObject, true);
		}

		if (SingletonMonoBehaviour<SceneManager>.Instance.CurrentScene == "LevelScene") {

            ObjectiveController.Main.Paused = true;
		}
	}

	public static void Dismiss (GameObject popupObject)
	{
		var popup = popupObject.GetComponent<OverlayPopup>();
		if (popup != null) {
			popup.DismissOverlayPopup();
		} else {
			// An object without an OverlayPopup is simply deactivated, with no animation and no
			// stack pop.
			NGUITools.SetActive(popupObject, false);
		}

		if (SingletonMonoBehaviour<SceneManager>.Instance.CurrentScene == "LevelScene") {
            ObjectiveController.Main.Paused = false;
		}
	}

	
}
