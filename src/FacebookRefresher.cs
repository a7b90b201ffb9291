/*
 * Drives a Facebook refresh button. Its background and spinner are hidden while Facebook is
 * disabled or not authorized, and the spinner turns only while authorizing or syncing. A click
 * logs an event and requests a sync.
 */
using UnityEngine;

public class FacebookRefresher : MonoBehaviour
{
	public GameObject background;
	public GameObject spinner;

	public TweenSpin tween;

	void Update()
	{
		if ( FacebookManager.Instance.State != FacebookManager.FacebookState.FacebookDisabled &&
			 FacebookManager.Instance.State != FacebookManager.FacebookState.NotAuthorized )
		{
			NGUITools.SetActive( background, true );
			NGUITools.SetActive( spinner, true );

			tween.enabled = FacebookManager.Instance.State == FacebookManager.FacebookState.Authorizing || FacebookManager.Instance.State == FacebookManager.FacebookState.Syncing;

			if ( !tween.enabled )
			{
				// When idle, the spinner is put back upright and the tween is reset, so the next
				// spin starts from zero rotation.
				spinner.transform.localRotation = Quaternion.identity;
				tween.Reset();
			}
		}
		else
		{
			NGUITools.SetActive( background, false );
			NGUITools.SetActive( spinner, false );
		}
	}

	void OnClick(GameObject go)
	{
		SingletonMonoBehaviour<FlurryManager>.Instance.LogEvent( "Map Screen - Facebook Refresh Clicked" );
		FacebookManager.Instance.Sync();
	}
}
