/*
 * Component holding an editor-assigned array of crisis cards, with no logic.
 */
using UnityEngine;

public class CrisisDeck:MonoBehaviour {
	public CrisisCard[] cards;
}
