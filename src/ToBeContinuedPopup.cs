using UnityEngine;

/// <summary>
/// Shown at the end of the map: more levels are on their way.
/// </summary>
public class ToBeContinuedPopup : SingletonPopup<ToBeContinuedPopup>
{
	public static void Display()
	{
		Display("UI/ToBeContinuedPopup", false);
	}

	private void CloseClicked()
	{
		Dismiss();
	}
}
