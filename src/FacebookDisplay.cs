/*
 * Shows the count of pending Facebook app requests and opens the requests popup on click. A sync
 * starts in Awake. Every frame after that, the child objects are shown only when the manager is
 * ready and idle with at least one request, and hidden otherwise.
 */
using UnityEngine;

public class FacebookDisplay : MonoBehaviour
{
	public PopupMenu popupMenu;	
	public UILabel quantityLabel;
		 
	void Awake() 
	{
		FacebookManager.Instance.Sync();
	}

	void Update()
	{
		if ( FacebookManager.Instance.State == FacebookManager.FacebookState.ReadyAndIdle )
		{
			quantityLabel.text = FacebookManager.Instance.AppRequests.Count.ToString();

			foreach ( Transform child in transform )
			{
				NGUITools.SetActive( child.gameObject, FacebookManager.Instance.AppRequests.Count > 0 );
			}
		}
		else
		{
			foreach ( Transform child in transform )
			{
				NGUITools.SetActive( child.gameObject, false );
			}
		}
	}

	void OnClick(GameObject go)
	{
		SingletonMonoBehaviour<FlurryManager>.Instance.LogEvent( "Map Screen - Facebook Notifications Clicked", "Messages = " + quantityLabel.text );
		FacebookRequestsPopup.Show();
	}
}
