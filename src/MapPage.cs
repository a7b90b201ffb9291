/*
 * A map page. Awake takes its first child as the board and loads each named animation prefab from
 * Resources that is not already a child of mapAnimations. Enable shows or hides the board and
 * assigns its map texture the first time it is shown.
 */
using UnityEngine;

public class MapPage : MonoBehaviour
{
	public const float				MAP_WIDTH						= 640;
	public const float				MAP_HEIGHT						= 960;

	public GameObject				mapBoard;
	public int						mapID;
	
	public MapAnimationRoot			mapAnimations;
	public string[]					mapAnimationNames;

	public PuzzlePackage			package;
	
	private void Awake()
	{
		mapBoard					= transform.GetChild(0).gameObject;
		
		foreach(string name in mapAnimationNames)
		{
			if (mapAnimations.transform.FindChild(name) == null)
			{
				GameObject	anim	= Resources.Load<GameObject>("Map/Animations/" + name);
				if (anim != null)
					NGUITools.AddChild(mapAnimations.gameObject, anim, false);
			}
		}
	}

	public void Enable(bool enable)
	{
		NGUITools.SetActive(mapBoard, enable);

		if (enable)
		{
			UITexture	mapTexture	= mapBoard.GetComponentInChildren<UITexture>();
			if (mapTexture.mainTexture == null)
				mapTexture.mainTexture	= package.GetMapTexture(mapID);
		}
	}
}
