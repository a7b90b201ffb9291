/*
 * Draws the border of a board cell from four edge lines and four corner pieces, each shown or
 * hidden by setting its GameObject active through NGUITools. Setting any Line property toggles
 * that edge and then recomputes every corner. A corner shows only when both edges beside it are
 * active. For example, top-left needs both top and left.
 */
using UnityEngine;

public class BackTile : MonoBehaviour 
{
	[SerializeField] private SpriteRenderer lineTop;
	[SerializeField] private SpriteRenderer lineBottom;
	[SerializeField] private SpriteRenderer lineLeft;
	[SerializeField] private SpriteRenderer lineRight;

	[SerializeField] private SpriteRenderer cornerTopLeft;
	[SerializeField] private SpriteRenderer cornerTopRight;
	[SerializeField] private SpriteRenderer cornerBottomLeft;
	[SerializeField] private SpriteRenderer cornerBottomRight;
	
	/// <summary>
	/// Returns true only when the object of every given sprite is active. With no arguments it
	/// returns true.
	/// </summary>
	private bool GetActive(params SpriteRenderer[] sprites)
	{
		foreach(SpriteRenderer sprite in sprites)
		{
			if(!NGUITools.GetActive(sprite.gameObject))
				return false;
		}
		return true;
	}
	private void SetActive(SpriteRenderer sprite, bool value)
	{
		NGUITools.SetActive(sprite.gameObject, value);
	}
	
	/// <summary>
	/// Called after each edge change so that the corners always match the current edges.
	/// </summary>
	private void SetCorners()
	{
		SetActive(cornerTopLeft, GetActive(new SpriteRenderer[]{lineTop,lineLeft}));
		SetActive(cornerTopRight, GetActive(new SpriteRenderer[]{lineTop,lineRight}));
		SetActive(cornerBottomLeft, GetActive(new SpriteRenderer[]{lineBottom,lineLeft}));
		SetActive(cornerBottomRight, GetActive(new SpriteRenderer[]{lineBottom,lineRight}));
	}
	
	public bool LineTop 
	{
		get { return GetActive(lineTop); }
		set { SetActive(lineTop, value); SetCorners(); }
	}
	public bool LineBottom 
	{
		get { return GetActive(lineBottom); }
		set { SetActive(lineBottom, value); SetCorners(); }
	}
	public bool LineLeft 
	{
		get { return GetActive(lineLeft); }
		set { SetActive(lineLeft, value); SetCorners(); }
	}
	public bool LineRight 
	{
		get { return GetActive(lineRight); }
		set { SetActive(lineRight, value); SetCorners(); }
	}
}
