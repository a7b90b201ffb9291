/*
 * Gives all four scrolling layers the same speed factor at start. Then, every bgChangeInterval
 * seconds, it picks a random background name for the back layer to switch to as its sprites wrap.
 */
using UnityEngine;
using System.Collections;

public class ScrollingBgController : MonoBehaviour {

    public ScrollingBackground backScroller;
    public ScrollingBackground midScroller;
    public ScrollingBackground foreScroller;
    public ScrollingBackground groundScroller;
	
	public EnvironmentSet environmentSet;

    public float scrollFactor = 1.0f;
    public float bgChangeInterval = 10.0f;
    
	
	// Use this for initialization
	void Start ()
	{

		backScroller.speedFactor = scrollFactor;
		midScroller.speedFactor = scrollFactor;
		foreScroller.speedFactor = scrollFactor;
		groundScroller.speedFactor = scrollFactor;
		StartCoroutine(EnvironmentChange());
	}
	
	IEnumerator EnvironmentChange ()
	{
		while(true) 
		{
			yield return new WaitForSeconds(bgChangeInterval);
			
			// Random.Range with int arguments excludes the upper bound, so any index from 0 to
			// Length-1 can be picked.
			backScroller.TransitionNewSprite(environmentSet.backgroundSet[Random.Range(0,environmentSet.backgroundSet.Length)]);
		}
	}
	
}
