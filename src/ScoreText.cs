/*
 * Removes its own game object 1.1 seconds after Start runs, using DestroyImmediate.
 */
using UnityEngine;
using System.Collections;

public class ScoreText : MonoBehaviour {
	// Use this for initialization
	void Start () {
		StartCoroutine(DelayedDestroy());
	}
	
	IEnumerator DelayedDestroy() {
		yield return new WaitForSeconds(1.1f);
		DestroyImmediate(this.gameObject);
	}
}
