using UnityEngine;

/// <summary>
/// A page shown in a web view over the game. No web view plug-in is linked, so the popup shows the
/// address it would load. While it is open the back key closes it (state WEB_VIEW).
/// </summary>
public class WebViewPopup : SingletonPopup<WebViewPopup>
{
	public UILabel urlLabel;

	public string Url;

	public static void Display(string url)
	{
		// WEB_VIEW goes on the stack first, so OverlayPopup adds no state of its own and its
		// dismiss pops this one.
		NoodleBackHandler.SetStateWithDelegate(NoodleBackHandler.State.WEB_VIEW, Close);
		WebViewPopup popup = Display("UI/WebViewPopup", false);
		popup.Url = url;
		popup.urlLabel.text = url;
	}

	static void Close()
	{
		Dismiss();
	}

	private void CloseClicked()
	{
		Dismiss();
	}
}
