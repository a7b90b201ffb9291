using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// Friends' best scores for one level, in the map and results scenes. The component's object stays
/// active (Main is set in Awake); Show and Hide toggle the panel child.
/// </summary>
public class LeaderboardPanel : MonoBehaviour
{
	public static LeaderboardPanel Main { get; private set; }

	public GameObject panel;
	public UILabel titleLabel;
	public UIGrid grid;
	public GameObject cellPrefab;

	private PuzzleData levelData;
	private bool visible;
	private FacebookUser nextTarget;
	private int nextScore;

	public bool IsVisible { get { return visible; } }

	/// <summary>
	/// False until the rows for the shown level are built.
	/// </summary>
	public bool HasNextTargetData { get { return nextTarget != null; } }

	/// <summary>
	/// The friend just above the player on this level, or the player when on top.
	/// </summary>
	public FacebookUser NextFacebookTarget { get { return nextTarget; } }
	public int NextFacebookScore { get { return nextScore; } }

	void Awake()
	{
		Main = this;
		NGUITools.SetActive(panel, false);
	}

	void OnDestroy()
	{
		if (Main == this)
			Main = null;
	}

	public void Show(PuzzleData levelData)
	{
		this.levelData = levelData;
		visible = true;
		nextTarget = null;
		ClearGrid();
		titleLabel.text = "Level " + levelData.Level;
		NGUITools.SetActive(panel, true);
	}

	public void Hide()
	{
		visible = false;
		levelData = null;
		nextTarget = null;
		ClearGrid();
		NGUITools.SetActive(panel, false);
	}

	void Update()
	{
		// Rows wait for a running sync, so they use the friends' latest scores.
		if (visible && nextTarget == null && FacebookManager.Instance.State == FacebookManager.FacebookState.ReadyAndIdle)
			Build();
	}

	void Build()
	{
		FacebookManager facebook = FacebookManager.Instance;
		List<KeyValuePair<FacebookUser, int>> entries = new List<KeyValuePair<FacebookUser, int>>();
		entries.Add(new KeyValuePair<FacebookUser, int>(facebook.CurrentUser, SaveData.GetScore(levelData)));
		foreach (FacebookUser friend in facebook.Friends)
		{
			int score = facebook.GetFriendScore(friend, levelData);
			if (score > 0)
				entries.Add(new KeyValuePair<FacebookUser, int>(friend, score));
		}
		// Stable sort, so the player stays above friends with the same score.
		entries = entries.OrderByDescending(entry => entry.Value).ToList();

		int playerIndex = entries.FindIndex(entry => entry.Key == facebook.CurrentUser);
		KeyValuePair<FacebookUser, int> target = entries[Mathf.Max(0, playerIndex - 1)];
		nextTarget = target.Key;
		nextScore = target.Value;

		for (int i = 0; i < entries.Count; i++)
		{
			FacebookUser user = entries[i].Key;
			LeaderboardCell cell = NGUITools.AddChild(grid.gameObject, cellPrefab).GetComponent<LeaderboardCell>();
			cell.Load(i + 1, user, entries[i].Value, user != facebook.CurrentUser && !SaveData.HasGifted(user));
		}
		grid.Reposition();
	}

	void ClearGrid()
	{
		foreach (Transform child in grid.transform)
		{
			// Hidden at once, since Destroy waits for the end of the frame.
			NGUITools.SetActive(child.gameObject, false);
			Object.Destroy(child.gameObject);
		}
	}
}
