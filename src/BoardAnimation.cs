/*
 * A reusable one-shot board effect. Show activates this object, hides the animator child, resets
 * the transforms and starts a coroutine. After the delay, that coroutine reveals the animator,
 * loads the named controller, plays the state, moves into place and resets the tint. With
 * autohide, it waits for the animator to leave and then return to the "Empty" state, then
 * deactivates, which frees it for the pool.
 */
using UnityEngine;
using System.Collections;

public class BoardAnimation : MonoBehaviour 
{
	public class PackedData
	{
		public string prefix;
		public Vector3 location;
		public float delay;
		public bool autohide;
	}
	
	public SpriteRenderer sprite;
	public Animator animator;
	private string mPrefix;

	public void Show(string prefix, Vector3 location, float delay, bool autohide, string animationController)
	{
		NGUITools.SetActive(gameObject, true);
		// Hidden until the delay ends, so nothing appears before the animation plays.
		NGUITools.SetActive(animator.gameObject, false);

		transform.localRotation = Quaternion.identity;
		transform.localScale = Vector3.one;

		animator.transform.localRotation = Quaternion.identity;
		animator.transform.localScale = new Vector3(1.2f,1.2f,1f);

		StartCoroutine(PlayAnimation(prefix, location, delay, autohide, animationController));
	}
	
	IEnumerator PlayAnimation(string prefix, Vector3 location, float delay, bool autohide, string animationController)
	{
		if (delay > 0){
			yield return new WaitForSeconds(delay);
		}
		NGUITools.SetActive(animator.gameObject, true);
		animator.runtimeAnimatorController = M3Slot.GetAnimationController(animationController);
		animator.Play(prefix);
		mPrefix = prefix;
		transform.localPosition = new Vector3(location.x,location.y,location.z);
		animator.GetComponent<SpriteRenderer>().color = Color.white;

		if (autohide)
		{
			yield return StartCoroutine(RunAnimation());
		}
	}
	
	public void EndAnimation()
	{
		animator.Play("Empty");
		sprite.sprite = null;
		Hide();
	}
	
	public void Hide()
	{
		NGUITools.SetActive(gameObject, false);

	}
	
	IEnumerator RunAnimation()
	{
		// The first loop waits until the played state is actually entered, because Play takes
		// effect on a later update. The second loop waits for the return to Empty.
		while(animator.GetCurrentAnimatorStateInfo(0).IsName("Empty"))
			yield return new WaitForEndOfFrame();
		
		while(!animator.GetCurrentAnimatorStateInfo(0).IsName("Empty"))
			yield return new WaitForEndOfFrame();
		
		Hide();
	}

	public string Prefix{
		get{ return mPrefix; }
	}
}
