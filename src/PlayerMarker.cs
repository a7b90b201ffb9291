/*
 * Shows the player's Facebook picture on the map marker while Facebook is ready and idle, and a
 * default picture otherwise. The marker can also be snapped or tweened to a point. The picture is
 * requested once per instance but kept in a static field, so a later marker can show a picture
 * loaded earlier right away.
 */
using UnityEngine;

public class PlayerMarker : MonoBehaviour {
	public GameObject defaultPicture;
	public UITexture facebookTexture;
	
	private bool pictureRequested = false;

	void Update(){
		if(FacebookManager.Instance.State == FacebookManager.FacebookState.ReadyAndIdle){
			if(!pictureRequested){
				FacebookManager.Instance.CurrentUser.LoadPicture(LoadedPicture);
				pictureRequested = true;
			}
			// pictureTexture is static, so an earlier instance may already have set it.
			if(pictureTexture != null){
				NGUITools.SetActive(defaultPicture, false);
				NGUITools.SetActive(facebookTexture.gameObject, true);
				if(facebookTexture.mainTexture != pictureTexture){
					facebookTexture.mainTexture = pictureTexture;
				}
			}
		} else {
			NGUITools.SetActive(defaultPicture, true);
			NGUITools.SetActive(facebookTexture.gameObject, false);
		}
	}
	
	void OnDestroy(){
		if(pictureRequested){
			FacebookManager.Instance.CurrentUser.RemoveCallback(LoadedPicture);
		}
	}

	/// <summary>
	/// Shared by all instances; the callback from any marker overwrites it.
	/// </summary>
	static Texture2D pictureTexture = null;
	void LoadedPicture(Texture2D picture){
		pictureTexture = picture;
	}

	public void SnapToPoint(Vector3 targetPosition){
		this.transform.localPosition = targetPosition;
	}

	public void MoveToPoint(Vector3 targetPosition){
		// Moves the marker over one second with an ease-in-out curve, played once.
		TweenPosition tween = TweenPosition.Begin(this.gameObject, 1f, targetPosition);
		tween.method = UITweener.Method.EaseInOut;
		tween.delay = 0;
		tween.style = UITweener.Style.Once;
	}
}
