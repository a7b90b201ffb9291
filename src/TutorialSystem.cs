/*
 * Keeps a static reference to the last instance to wake, and passes a command code to each direct
 * child that has a TutorialPiece.
 */
using UnityEngine;

public class TutorialSystem : MonoBehaviour {

	static TutorialSystem main = null;

	void Awake() {
		main = this;
	}
	
	public static TutorialSystem Main {
		get { return main; }
	}

	public void Command(string code) {
		foreach(Transform child in transform) {
			TutorialPiece piece = child.gameObject.GetComponent<TutorialPiece>();
			if(piece != null) {
				piece.Command(code);
			}
		}
	}
}
