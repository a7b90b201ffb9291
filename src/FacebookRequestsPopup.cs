/*
 * Lists pending Facebook app requests that carry life data as rows in a popup, one row per
 * request, and lets the player accept a gift or answer a friend's request for a life.
 * ShowConditionally opens the popup only when some life request is newer than the time stored in
 * PlayerPrefs, and Show builds the rows through CheckForLifeRequests. Each row cell keeps its
 * request and the name of a popup method. Its button sends that name back to the popup with
 * SendMessage, so AcceptGift or SendGift receives the cell. Both handlers delete the request first
 * and act only once the deletion reports success.
 */
using UnityEngine;

public class FacebookRequestCell : MonoBehaviour {
	
	public FacebookRequestsPopup facebookRequestsPopup;
	
	public FacebookAppRequest appRequest;
	/// <summary>
	/// Name of the popup method that SendMessage calls on click; it is set to AcceptGift or
	/// SendGift when the row is built and must match a method on the popup's GameObject.
	/// </summary>
	public string callbackMessage;
	public UITexture avatarTexture;
	public UILabel titleLabel;
	public UILabel messageLabel;
	public GameObject buttonObject;
	public UILabel buttonLabel;
	
	void OnButtonClick(GameObject button){
		facebookRequestsPopup.gameObject.SendMessage(callbackMessage, this);
	}
	
	/// <summary>
	/// Picture callback registered through From.LoadPicture when the row is built.
	/// </summary>
	public void LoadedPicture(Texture2D picture){
		avatarTexture.mainTexture = picture;
	}
	
	/// <summary>
	/// Unregisters the callback added in CheckForLifeRequests when the row is destroyed, for
	/// example by ClearGrid.
	/// </summary>
	void OnDestroy(){
		appRequest.From.RemoveCallback(LoadedPicture);
	}
}

public class FacebookRequestsPopup : SingletonPopup<FacebookRequestsPopup> {

	public const string APPREQUEST_RECEIVED_LIFE = "RECEIVED_LIFE";
	public const string APPREQUEST_REQUESTING_LIFE = "REQUESTING_LIFE";
	/// <summary>
	/// PlayerPrefs key holding the creation time of the newest life request already announced,
	/// stored as DateTime.ToString text.
	/// </summary>
	private const string LATEST_REQUEST_KEY = "Facebook_Latest_Request";
	
	public UILabel titleLabel;
	public UIGrid listGrid;
	public UIDraggablePanel listDraggablePanel;
	public GameObject listCellPrefab;
	
	public static void ShowConditionally(){
		if(HasNewRequests()){
			FlurryManager.Instance.LogEvent("Facebook Requests Popup - Displayed Automatically");
			Show();
		}
	}
	
	public static void Show(){
		FacebookRequestsPopup popup = Display("UI/FacebookRequestsPopup", false);
		popup.CheckForLifeRequests();
	}
	
	/// <summary>
	/// Finds the newest CreatedTime among life requests and compares it with the stored time. With
	/// no life requests the newest stays DateTime.MinValue, which is never greater than
	/// lastReadTime, so the result is false. On true it also stores the new time, so a second call
	/// with the same requests returns false.
	/// </summary>
	static bool HasNewRequests(){
		System.DateTime appRequestTime = System.DateTime.MinValue;
		foreach(FacebookAppRequest appRequest in FacebookManager.Instance.AppRequests){
			if(appRequest.Data == APPREQUEST_RECEIVED_LIFE || appRequest.Data == APPREQUEST_REQUESTING_LIFE){
				appRequestTime = appRequest.CreatedTime > appRequestTime ? appRequest.CreatedTime : appRequestTime;
			}
		}
		
		System.DateTime lastReadTime = System.DateTime.MinValue;
		if(PlayerPrefs.HasKey(LATEST_REQUEST_KEY)){
			// Parses the text written by ToString below, using the same current culture.
			lastReadTime = System.DateTime.Parse(PlayerPrefs.GetString(LATEST_REQUEST_KEY));
		}
		
		if(appRequestTime > lastReadTime){
			// We have new app requests!
			PlayerPrefs.SetString(LATEST_REQUEST_KEY, appRequestTime.ToString());
			PlayerPrefs.Save();
			return true;
		} else {
			return false;
		}
	}
	
	/// <summary>
	/// Rebuilds every row from scratch; requests whose Data matches neither constant get no row.
	/// </summary>
	void CheckForLifeRequests(){
		listDraggablePanel.ResetPosition();
		ClearGrid();
		foreach(FacebookAppRequest appRequest in FacebookManager.Instance.AppRequests){
			if(appRequest.Data == APPREQUEST_RECEIVED_LIFE){
				FacebookRequestCell cell = NGUITools.AddChild(listGrid.gameObject, listCellPrefab).GetComponent<FacebookRequestCell>();
				cell.facebookRequestsPopup = this;
				cell.appRequest = appRequest;
				cell.callbackMessage = "AcceptGift";
				cell.titleLabel.text = "You got a gift!";
				cell.messageLabel.text = appRequest.Message;
				NGUITools.SetActive(cell.buttonObject, true);
				cell.buttonLabel.text = "Accept";
				appRequest.From.LoadPicture(cell.LoadedPicture);
			} else if(appRequest.Data == APPREQUEST_REQUESTING_LIFE){
				FacebookRequestCell cell = NGUITools.AddChild(listGrid.gameObject, listCellPrefab).GetComponent<FacebookRequestCell>();
				cell.facebookRequestsPopup = this;
				cell.appRequest = appRequest;
				cell.callbackMessage = "SendGift";
				cell.titleLabel.text = "Your friend needs help!";
				cell.messageLabel.text = appRequest.Message;
				NGUITools.SetActive(cell.buttonObject, true);
				cell.buttonLabel.text = "Send";
				appRequest.From.LoadPicture(cell.LoadedPicture);
			}
		}
		// Lays out the new rows, then resets the panel and forces the clip range x to 0.
		listGrid.Reposition();
		listDraggablePanel.ResetPosition();
		Vector4 clipRange = listDraggablePanel.panel.clipRange;
		clipRange.x = 0;
		listDraggablePanel.panel.clipRange = clipRange;
	}
	
	void AcceptGift(FacebookRequestCell cell){
		FlurryManager.Instance.LogEvent("Facebook Requests Popup - Accept Gift Clicked", new string[] { "Facebook ID = " + cell.appRequest.From.Id});
		// The life is granted and the button hidden only after the request is deleted
		// successfully, so a failed deletion leaves the row clickable and grants nothing.
		FacebookManager.Instance.DeleteAppRequest(cell.appRequest, (success) => {
			if(success){
				FlurryManager.Instance.LogEvent("Facebook Requests Popup - Received Life");
				++SaveData.Lives;
				NGUITools.SetActive(cell.buttonObject, false);
			}
		});
	}
	
	void SendGift(FacebookRequestCell cell){
		FlurryManager.Instance.LogEvent("Facebook Requests Popup - Send Gift Clicked", new string[] { "Facebook ID = " + cell.appRequest.From.Id});
		FacebookManager.Instance.DeleteAppRequest(cell.appRequest, (success) => {
			if(success){
				FlurryManager.Instance.LogEvent("Facebook Requests Popup - Sent Life");
				NGUITools.SetActive(cell.buttonObject, false);
				// Replies only to the sender, with RECEIVED_LIFE data, which CheckForLifeRequests
				// turns into an Accept row for them.
				FacebookManager.Instance.SendAppRequest(FacebookManager.Instance.CurrentUser.Name + " sent you a life!", new FacebookUser[]{ cell.appRequest.From}, APPREQUEST_RECEIVED_LIFE, "Your friend helped you!");
			}
		});
	}
	
	void ClearGrid(){
		// Each child is deactivated before Destroy because Destroy takes effect only at the end of
		// the frame, so the old rows are hidden at once.
		foreach(Transform child in listGrid.transform){
			NGUITools.SetActive(child.gameObject, false);
			Object.Destroy(child.gameObject);
		}
	}
	
	void CloseClicked(){
		Dismiss();
	}
}
