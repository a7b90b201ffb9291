using UnityEngine;

/// <summary>
/// Loads the game's scenes and carries what one scene hands to the next: the package and level
/// being played, the last level finished and the pre-level boosts. Started once, it loads the save
/// (SaveData.Load) and survives scene loads.
/// </summary>
public class SceneManager : SingletonMonoBehaviour<SceneManager>
{
	private PuzzlePackage mCurrentPackage;

	public PuzzleData CurrentLevelData { get; set; }
	/// <summary>
	/// The level just finished, or -1 when the map was entered some other way.
	/// </summary>
	public int LastLevelPlayed { get; set; }
	public bool GameLaunched { get; set; }
	public bool PowerUp1 { get; set; }
	public bool PowerUp2 { get; set; }
	public bool PowerUp3 { get; set; }

	/// <summary>
	/// The package on the map; the Master package until another is set.
	/// </summary>
	public PuzzlePackage CurrentPackage
	{
		get
		{
			if (mCurrentPackage == null)
			{
				mCurrentPackage = PuzzlePackageManager.GetPackageByName(PuzzlePackageManager.MASTER_PACKAGE_NAME);
			}
			return mCurrentPackage;
		}
		set { mCurrentPackage = value; }
	}

	public string CurrentScene
	{
		get { return Application.loadedLevelName; }
	}

	protected override void Init()
	{
		LastLevelPlayed = -1;
		SaveData.Load();
	}

	public void LoadLevel(string scene)
	{
		Application.LoadLevel(scene);
	}
}
