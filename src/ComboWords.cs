using UnityEngine;
using System.Collections;

/// <summary>
/// The cascade callout over the board ("neato" up to "monstermatch"): shows the word's sprite with
/// a pulse, then hides it after displayTime. A new word replaces the one showing.
/// </summary>
public class ComboWords : MonoBehaviour
{
	public UISprite sprite;
	public float displayTime = 1.5f;

	public void Animate(string word)
	{
		StopAllCoroutines();
		sprite.spriteName = word;
		NGUITools.SetActive(sprite.gameObject, true);
		TweenPulse.Begin(sprite.gameObject, 0.3f, 1.5f);
		StartCoroutine(HideAfterDelay());
	}

	IEnumerator HideAfterDelay()
	{
		yield return new WaitForSeconds(displayTime);
		NGUITools.SetActive(sprite.gameObject, false);
	}
}
