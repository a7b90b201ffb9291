using UnityEngine;

/// <summary>
/// A message or a yes/no question. The buttons dismiss the popup, then run the delegate given for
/// them; the back key counts as "no" (or "OK" for a message).
/// </summary>
public class GenericPopup : SingletonPopup<GenericPopup>
{
	private const string PREFAB_PATH = "UI/GenericPopup";

	public UILabel titleLabel;
	public UILabel messageLabel;
	public GameObject confirmButton;
	public UILabel confirmLabel;
	public GameObject cancelButton;
	public UILabel cancelLabel;

	public delegate void ButtonDelegate();

	private ButtonDelegate onConfirm;
	private ButtonDelegate onCancel;

	public static void ShowConfirmation(string title, string message, ButtonDelegate onConfirm, ButtonDelegate onCancel, bool upDirection)
	{
		GenericPopup popup = Show(title, message, upDirection);
		popup.confirmLabel.text = "YES";
		popup.cancelLabel.text = "NO";
		NGUITools.SetActive(popup.cancelButton, true);
		popup.onConfirm = onConfirm;
		popup.onCancel = onCancel;
	}

	public static void ShowMessage(string title, string message)
	{
		GenericPopup popup = Show(title, message, false);
		popup.confirmLabel.text = "OK";
		NGUITools.SetActive(popup.cancelButton, false);
		popup.onConfirm = null;
		popup.onCancel = null;
	}

	private static GenericPopup Show(string title, string message, bool upDirection)
	{
		GenericPopup popup = Display(PREFAB_PATH, upDirection);
		popup.titleLabel.text = title;
		popup.messageLabel.text = message;
		// OverlayPopup registered a plain dismiss for the back key; it is swapped for Cancel so
		// the back key also runs the cancel delegate.
		if (NoodleBackHandler.GetState() == NoodleBackHandler.State.OVERLAY_POPUP)
		{
			NoodleBackHandler.PopStack();
			NoodleBackHandler.SetStateWithDelegate(NoodleBackHandler.State.OVERLAY_POPUP, popup.CancelClicked);
		}
		return popup;
	}

	private void ConfirmClicked()
	{
		ButtonDelegate callback = onConfirm;
		Dismiss();
		if (callback != null) callback();
	}

	private void CancelClicked()
	{
		ButtonDelegate callback = onCancel;
		Dismiss();
		if (callback != null) callback();
	}
}
