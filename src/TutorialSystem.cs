using UnityEngine;

/// <summary>
/// Forwards a command code to every TutorialPiece among its direct children only.
/// </summary>
public class TutorialSystem : MonoBehaviour {

	static TutorialSystem main = null;

	/// <summary>
	/// The most recently woken instance becomes Main.
	/// </summary>
	void Awake() {
		main = this;
	}
	
	public static TutorialSystem Main {
		get { return main; }
	}

	public void Command(string code) {
		foreach(Transform piece in transform) {
			TutorialPiece tp = piece.gameObject.GetComponent<TutorialPiece>();
			if(tp != null) {
				tp.Command(code);
			}
		}
	}
}
