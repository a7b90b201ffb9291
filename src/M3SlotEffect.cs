using UnityEngine;

[ExecuteInEditMode]
public class M3SlotEffect : MonoBehaviour
{
	/// <summary>
	/// Adds the effect as a child of the given object if needed and plays it, or stops an existing
	/// one; only the first child with the component is used.
	/// </summary>
	public static void Toggle( GameObject go, bool toggle )
	{
		GameObject m3SlotEffectPrefab = Resources.Load( "M3SlotEffect" ) as GameObject;

		// figure out if effect already exists
		M3SlotEffect m3SlotEffect = null;
		for ( int i = 0; i < go.transform.childCount; ++i )
		{
			m3SlotEffect = go.transform.GetChild( i ).gameObject.GetComponent<M3SlotEffect>();
			if ( m3SlotEffect != null )
				break;
		}

		if ( toggle )
		{
			// if something else told us this is a good idea, create it!
			if ( m3SlotEffect == null )
			{
				// Created only when turning on, so turning off never creates an effect.
				m3SlotEffect = NGUITools.AddChild( go, m3SlotEffectPrefab, false, false ).GetComponent<M3SlotEffect>();
			}

			// goes away after its complete
			m3SlotEffect.particleSystem.Play();	
		}
		else
		{
			if ( m3SlotEffect != null )
			{
				m3SlotEffect.particleSystem.Stop();
			}
		}
	}

	void Awake()
	{
		// Draws particles on the BoardElements layer at order 1 so they show over board sprites.
		particleSystem.renderer.sortingLayerName = "BoardElements";
		particleSystem.renderer.sortingOrder = 1;
	}
}
