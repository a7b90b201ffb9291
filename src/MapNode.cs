/*
 * Base class for map nodes. In play mode, Awake adds a node prefab whose animator shows the node
 * state and whose button messages target this object. Setting the configure flag makes the next
 * Update run Configure. Configure picks Locked, Available or Cleared from saved scores, then plays
 * a clear or unlock animation for the level just played or sets a static sprite. OnTapLocation
 * ignores taps that follow a drag past the threshold, and otherwise records the map and calls the
 * subclass's HandleTap.
 */
using UnityEngine;
using System.Collections;

[ExecuteInEditMode]
public abstract class MapNode : MonoBehaviour
{
	public enum NodeState
	{
		Locked,
		Available,
		Cleared
	}
	
	public Animator				animator;
	public string				testAnimation;
	public bool					configure;

	public int					levelID;
	public int[]				levelPrerequisites;
	/// <summary>
	/// Looked up on every access through the nearest parent MapPage, so a MapPage ancestor is
	/// required.
	/// </summary>
	public PuzzleData			LevelData						{ get { return GetComponentInParent<MapPage>().package.GetLevelData(levelID); } }
	public PuzzleData			PreqrequisiteLevelData(int index)
	{
		return GetComponentInParent<MapPage>().package.GetLevelData(levelPrerequisites[index]);
	}

	protected NodeState			nodeState;
	
	protected virtual void Awake()
	{
		if (Application.isPlaying)
		{
			GameObject	node		= NGUITools.AddChild(gameObject, Resources.Load<GameObject>("UI/LevelNode/Node"), true);
			animator				= node.GetComponentInChildren<Animator>();
			animator.GetComponent<UIButtonMessage>().target	= gameObject;
		}
	}
	
	/// <summary>
	/// The flag clears itself, so Configure runs once per setting; this also works in edit mode.
	/// </summary>
	private void Update()
	{
		if (configure)
		{
			configure			= false;
			Configure();
		}
	}

	public NodeState Node_State	{ get { return nodeState; } }
	
	public int MapID
	{
		get
		{
			// Expects the MapPage exactly three levels up; returns 0 if that object has none.
			MapPage	page		= transform.parent.parent.parent.GetComponent<MapPage>();
			if (page != null)
			{
				return page.mapID;
			}

			return 0;
		}
	}

	protected IEnumerator PlayAnimation(string anim, float delay)
	{
		yield return new WaitForSeconds(delay);
		
		animator.Play(anim);
		// After the unlock animation only, the node waits 0.75 s, acts as if tapped, re-enables
		// map touch and clears LastLevelPlayed.
		if (anim == "Node_BlackRed")
		{
			AudioController.Main.PlaySound("node_shine", false);
			yield return new WaitForSeconds(0.75f);
			OnTapLocation();
			MapBoardInput.TouchPanel.DisableTouch	= false;
			SceneManager.Instance.LastLevelPlayed	= -1;
		}
	}

	protected void SetSprite()
	{
		switch (nodeState)
		{
			case NodeState.Available:
				animator.Play("Node_Red");
				break;
				
			case NodeState.Cleared:
				animator.Play("Node_Green");
				break;
				
			default:
				animator.Play("Node_Black");
				break;
		}
	}

	protected virtual void OnTapLocation()
	{
		if (MapBoardInput.TouchPanel.MapDragDistance >= MapBoardInput.NODE_DRAG_THRESHOLD)
			return;
		
		if (nodeState != NodeState.Locked)
		{
			SaveData.CurrentMap = NGUITools.FindInParents<MapPage>(gameObject).mapID;
		}
		
		HandleTap();
	}
	
	protected abstract void HandleTap();
	
	protected virtual void Configure()
	{
		// With no prerequisites, or a first prerequisite of 0, the node is available; otherwise
		// any prerequisite with a score, or with no level data, unlocks it.
		if (levelPrerequisites.Length == 0 || levelPrerequisites[0] == 0)
		{
			nodeState	= NodeState.Available;
		}
		else
		{
			for (int i = 0; i < levelPrerequisites.Length; ++i)
			{
				if (PreqrequisiteLevelData(i) == null || SaveData.GetScore(PreqrequisiteLevelData(i)) > 0)
				{
					nodeState	= NodeState.Available;
				}
			}
		}
		
		// A saved score on this level overrides the result to Cleared.
		if (LevelData != null && SaveData.GetScore(LevelData) > 0)
		{
			nodeState	= NodeState.Cleared;
		}

		// Example: returning from level 5 when 5 is the highest finished plays the clear animation
		// on node 5 at once, and the unlock animation on node 6 after 1 s.
		if (SceneManager.Instance.LastLevelPlayed == levelID && LevelData != null && SceneManager.Instance.LastLevelPlayed == GetComponentInParent<WorldMap>().HighestLevelFinished)
		{
			StartCoroutine(PlayAnimation("Node_RedGreen", 0.0f));
		}
		else if (SceneManager.Instance.LastLevelPlayed + 1 == levelID && LevelData != null && SceneManager.Instance.LastLevelPlayed == GetComponentInParent<WorldMap>().HighestLevelFinished)
		{
			StartCoroutine(PlayAnimation("Node_BlackRed", 1.0f));
		}
		else
		{
			SetSprite();
		}
	}
}
