/*
 * A level node on the map. In play mode it adds a star-rating prefab and a boss animator as
 * children, then shows one to three stars from the saved star count. When ShowBoss has been
 * called, each enable places the boss and plays its alive animation if the level has no stars yet,
 * or its defeated idle animation otherwise. Tapping an unlocked node logs an event, loads this
 * level into the scene's location panel, opens it and records the current map.
 */
using UnityEngine;

[ExecuteInEditMode]
public class LevelNode : MapNode
{
	public GameObject					star1;
	public GameObject					star2;
	public GameObject					star3;
	public Animator						boss;

	public bool							showBoss = false;
	public M3Slot.BossEnemyType			bossType;
	
	/// <summary>
	/// Base local position for the boss; the Icy and Drake bosses are shifted from it by (-20, -20,
	/// 0) and (-10, -10, 0).
	/// </summary>
	private Vector3						BOSS_ORIGIN						= new Vector3(0f, 50f, -1f);
	
	protected override void Awake()
	{
		base.Awake();
		// The class also runs in the editor, so prefabs are only added while playing and edit mode
		// keeps the inspector-assigned fields.
		if (Application.isPlaying)
		{
			GameObject	rating	= NGUITools.AddChild(gameObject, Resources.Load<GameObject>("UI/LevelNode/Rating"), true);
			// The Rating prefab must have children named "1 Star", "2 Star" and "3 Star";
			// otherwise FindChild returns null and reading .gameObject throws.
			star1				= rating.transform.FindChild("1 Star").gameObject;
			star2				= rating.transform.FindChild("2 Star").gameObject;
			star3				= rating.transform.FindChild("3 Star").gameObject;
			boss				= NGUITools.AddChild(gameObject, Resources.Load<GameObject>("UI/LevelNode/Boss"), true).GetComponent<Animator>();
		}
	}
	
	private void Start()
	{
		SetStars();
	}
	
	private void OnEnable()
	{
		// The boss is decided only here, so ShowBoss and HideBoss take effect the next time the
		// node is enabled.
		if (showBoss)
		{
			if (LevelData != null)
			{
				int	stars	= SaveData.GetStars(LevelData);
				// Zero stars means the level is unbeaten, so the boss plays its live animation;
				// any stars select the matching "_dead_idle" state.
				if (stars == 0)
				{
					if (bossType == M3Slot.BossEnemyType.Zombie)
					{
						boss.transform.localPosition	= BOSS_ORIGIN;
						boss.Play("boss_zombie");
					}
					else if (bossType == M3Slot.BossEnemyType.Icy)
					{
						boss.transform.localPosition	= BOSS_ORIGIN + new Vector3(-20f, -20f, 0f);
						boss.Play("miniboss_zombie");
					}
					else if (bossType == M3Slot.BossEnemyType.Drake)
					{
						boss.transform.localPosition	= BOSS_ORIGIN + new Vector3(-10f, -10f, 0f);
						boss.Play("fireboss_zombie");
					}
				}
				else
				{
					if (bossType == M3Slot.BossEnemyType.Zombie)
					{
						boss.transform.localPosition	= BOSS_ORIGIN;
						boss.Play("boss_zombie_dead_idle");
					}
					else if (bossType == M3Slot.BossEnemyType.Icy)
					{
						boss.transform.localPosition	= BOSS_ORIGIN + new Vector3(-20f, -20f, 0f);
						boss.Play("miniboss_zombie_dead_idle");
					}
					else if (bossType == M3Slot.BossEnemyType.Drake)
					{
						boss.transform.localPosition	= BOSS_ORIGIN + new Vector3(-10f, -10f, 0f);
						boss.Play("fireboss_zombie_dead_idle");
					}
				}
			}
			
			// The boss is activated even if LevelData is null or no bossType branch matched,
			// keeping its last position and animation.
			NGUITools.SetActive(boss.gameObject, true);
		}
		else
		{
			NGUITools.SetActive(boss.gameObject, false);
		}
	}
	
	private void SetStars()
	{
		// Example: 2 saved stars shows star1 and star2 and hides star3; missing level data counts
		// as 0 stars and hides all three.
		int	stars	= LevelData != null ? SaveData.GetStars(LevelData) : 0;
		
		NGUITools.SetActive(star1, stars >= 1);
		NGUITools.SetActive(star2, stars >= 2);
		NGUITools.SetActive(star3, stars >= 3);
	}
	
	protected override void HandleTap()
	{
		if (nodeState != NodeState.Locked)
		{
			FlurryManager.Instance.LogEvent("Map Screen - Level Node Clicked",
											new string[] { "Level = " + levelID,
														   "Current Score = " + SaveData.GetScore(LevelData),
														   "Current Stars = " + SaveData.GetStars(LevelData) });
			
			// Requires a scene object named "LocationPanel" that has a MapLocationInfo component.
			MapLocationInfo	mapLocationInfo	= GameObject.Find("LocationPanel").GetComponent<MapLocationInfo>();
			mapLocationInfo.LevelData	= GetComponentInParent<MapPage>().package.GetLevelData(levelID);
			mapLocationInfo.ShowPanel();
			
			SaveData.CurrentMap = NGUITools.FindInParents<MapPage>(gameObject).mapID;
		}
	}
	
	protected override void Configure()
	{
		base.Configure();
		// The level number goes into the first UILabel found on this object or its children.
		UILabel	label	= gameObject.GetComponentInChildren<UILabel>();
		label.text	= levelID.ToString();
	}
	
	public void ShowBoss(M3Slot.BossEnemyType bossType)
	{
		showBoss		= true;
		this.bossType	= bossType;
	}
	
	public void HideBoss()
	{
		showBoss	= false;
	}
}
