/*
 * A map node that, unless locked, logs an analytics event on tap and shows the to-be-continued
 * popup; on configuration its first child label is set to an ellipsis.
 */
using UnityEngine;

[ExecuteInEditMode]
public class EndNode : MapNode
{
	protected override void HandleTap()
	{
		// Locked end nodes ignore taps.
		if ( nodeState != NodeState.Locked )
		{
			SingletonMonoBehaviour<FlurryManager>.Instance.LogEvent( "Map Screen - End Node Clicked" );
			ToBeContinuedPopup.Display();
		}
	}

	protected override void Configure()
	{
		base.Configure();

		UILabel label = base.gameObject.GetComponentInChildren<UILabel>();
		label.text = "...";
	}
}
