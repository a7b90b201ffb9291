// Stand-in for NGUI's layout parts (UIPanel, UIAnchor, UIStretch, UIRoot, UIGrid, UIDraggablePanel): they keep their settings; UIGrid lays its children out.
using UnityEngine;

public class UIPanel : MonoBehaviour
{
	/// <summary>Clip centre (x, y) and size (z, w).</summary>
	public Vector4 clipRange;
	public float alpha = 1f;
}

/// <summary>Keeps its offsets; the host's scene gives the object its place.</summary>
public class UIAnchor : MonoBehaviour
{
	public Vector2 relativeOffset;
	public Vector2 pixelOffset;
}

public class UIStretch : MonoBehaviour
{
	public Vector2 relativeSize = Vector2.one;
}

public class UIRoot : MonoBehaviour
{
	/// <summary>Height of the virtual screen in UI units.</summary>
	public int activeHeight = 960;
}

public class UIGrid : MonoBehaviour
{
	public enum Arrangement { Horizontal, Vertical }

	public Arrangement arrangement = Arrangement.Horizontal;
	/// <summary>Cells per line before wrapping; 0 never wraps.</summary>
	public int maxPerLine = 0;
	public float cellWidth = 200f;
	public float cellHeight = 200f;

	/// <summary>Places the active children in order, cell by cell, from the grid's origin rightwards and downwards.</summary>
	public void Reposition()
	{
		int along = 0, line = 0;
		foreach (Transform child in transform)
		{
			if (!child.gameObject.activeSelf)
				continue;
			float z = child.localPosition.z;
			child.localPosition = arrangement == Arrangement.Horizontal
				? new Vector3(cellWidth * along, -cellHeight * line, z)
				: new Vector3(cellWidth * line, -cellHeight * along, z);
			if (++along >= maxPerLine && maxPerLine > 0)
			{
				along = 0;
				line++;
			}
		}
	}
}

/// <summary>A scroll view. Nothing drags it here, but ResetPosition still returns it to where it started.</summary>
public class UIDraggablePanel : MonoBehaviour
{
	bool mHasStart;
	Vector3 mStartPosition;
	Vector2 mStartClip;

	public UIPanel panel { get { return GetComponent<UIPanel>(); } }

	void Awake()
	{
		Remember();
	}

	void Remember()
	{
		if (mHasStart)
			return;
		mHasStart = true;
		mStartPosition = transform.localPosition;
		if (panel != null)
			mStartClip = new Vector2(panel.clipRange.x, panel.clipRange.y);
	}

	public void ResetPosition()
	{
		Remember();
		transform.localPosition = mStartPosition;
		if (panel != null)
		{
			Vector4 clip = panel.clipRange;
			clip.x = mStartClip.x;
			clip.y = mStartClip.y;
			panel.clipRange = clip;
		}
	}
}
