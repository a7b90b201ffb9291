/*
 * Replaces all children with fresh instances of the given prefabs, each keeping its prefab name
 * and with its X scale set to width / MapPage.MAP_WIDTH, so a width of 1280 gives 2.
 */
using UnityEngine;

public class MapAnimationRoot : MonoBehaviour
{
	public void GenerateAnimations(BetterList<GameObject> mapAnimations, float width)
	{
		while (transform.childCount > 0)
			NGUITools.Destroy(transform.GetChild(0).gameObject);

		foreach (GameObject prefab in mapAnimations)
		{
			GameObject inst	= NGUITools.AddChild(gameObject, prefab, false);
			inst.name		= prefab.name;
			inst.transform.localScale = new Vector3(width / MapPage.MAP_WIDTH, inst.transform.localScale.y, inst.transform.localScale.z);
		}
	}
}
