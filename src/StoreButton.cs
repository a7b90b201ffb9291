/*
 * Opens the coin purchase popup when the button is clicked.
 */
using UnityEngine;

public class StoreButton : MonoBehaviour {
	void OnClick () {
		BuyCoinsPopup.Show ();
	}
}
