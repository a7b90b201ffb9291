/*
 * Fills in and shows the level details panel. ShowPanel, called after LevelData is set, shows the
 * earned stars, the power-up slots unlocked by level number and their inventory counts. It also
 * shows a target: the first star goal for an unbeaten level, a leaderboard friend's next score
 * when connected, or else the next star goal. Inventory labels refresh on save-data changes while
 * enabled. Buttons play the level if lives remain, open power-up purchases, or dismiss the panel,
 * which undoes the leaderboard and banner changes.
 */
using UnityEngine;
using System.Collections;
using Facebook;

public class MapLocationInfo : MonoBehaviour
{
	public GameObject					panel;
	
	public GameObject					star1;
	public GameObject					star2;
	public GameObject					star3;
	
	public GameObject					powerUpObject1;
	public GameObject					powerUpObject2;
	public GameObject					powerUpObject3;
	public GameObject					powerUpTitle;

	public GameObject					powerUpAdd1;
	public GameObject					powerUpAdd2;
	public GameObject					powerUpAdd3;
	
	public UILabel						powerUpQty1;
	public UILabel						powerUpQty2;
	public UILabel						powerUpQty3;
	
	public UILabel						levelLabel;

	public GameObject					starTarget;
	public UILabel						starTargetValue;

	public GameObject					facebookTarget;
	public UILabel						facebookTargetValue;
	public UITexture					facebookTargetAvatar;

	public PuzzleData					LevelData						{ get { return mLevelData; } set { mLevelData = value; } }
	private PuzzleData					mLevelData;
	
	public PopupMenu					popupMenu;
	
	/// <summary>
	/// Kept so its picture callback can be removed when the panel is dismissed or destroyed.
	/// </summary>
	private FacebookUser				nextFacebookTarget;

	private void Start()
	{
	}

	private void OnDestroy()
	{
		if (nextFacebookTarget != null)
		{
			nextFacebookTarget.RemoveCallback(LoadedPicture);
			nextFacebookTarget	= null;
		}
	}
	
	private void OnEnable()
	{
		// Subscribed on enable and removed on disable, so a disabled panel gets no inventory
		// updates.
		SaveData.OnSaveDataChanged	+= OnSaveDataChanged;
	}
	
	private void OnDisable()
	{
		SaveData.OnSaveDataChanged	-= OnSaveDataChanged;
	}
	
	private void OnSaveDataChanged()
	{
		powerUpQty1.text = SaveData.GetPowerUpInventory("pu_game_hammer").ToString();
		powerUpQty2.text = SaveData.GetPowerUpInventory("pu_game_grenade").ToString();
		powerUpQty3.text = SaveData.GetPowerUpInventory("pu_game_reinforce").ToString();
	}

	public void ShowPanel()
	{
		NGUITools.SetActive(panel.gameObject, true);
		
		// LevelData must already be set; every line below reads it.
		int levelScore	= SaveData.GetScore(mLevelData);
		int levelStars	= SaveData.GetStars(mLevelData);

		levelLabel.text	= "Level " + mLevelData.Level;

		// Both targets are hidden and cleared first, so no earlier level's target stays visible.
		NGUITools.SetActive(starTarget, false);
		starTargetValue.text	= string.Empty;
		NGUITools.SetActive(facebookTarget, false);
		facebookTargetValue.text	= string.Empty;
		
		if (levelStars == 0)
		{
			// Star level target
			NGUITools.SetActive(starTarget, true);
			starTargetValue.text	= mLevelData.StarGoals[0].ToString();
		}
		else if (FacebookManager.Instance.Connected)
		{
			// Facebook target
			StartCoroutine(LeaderboardInfo());
		}
		else
		{
			// Star target
			NGUITools.SetActive(starTarget, true);
			// Goals are indexed by stars earned: 1 star shows StarGoals[1], 2 stars StarGoals[2],
			// and 3 or more shows the saved score.
			if (levelStars == 1)
				starTargetValue.text	= mLevelData.StarGoals[1].ToString();
			else if (levelStars == 2)
				starTargetValue.text	= mLevelData.StarGoals[2].ToString();
			else
				starTargetValue.text	= levelScore.ToString();
		}

		NGUITools.SetActive(star1, levelStars >= 1);
		NGUITools.SetActive(star2, levelStars >= 2);
		NGUITools.SetActive(star3, levelStars >= 3);
		
		// Level 12 shows the title and first slot, 15 the second and 18 the third, so level 16
		// shows two slots.
		NGUITools.SetActive(powerUpTitle, mLevelData.Level >= 12);
		NGUITools.SetActive(powerUpObject1, mLevelData.Level >= 12);
		NGUITools.SetActive(powerUpObject2, mLevelData.Level >= 15);
		NGUITools.SetActive(powerUpObject3, mLevelData.Level >= 18);

		// Fills the quantity labels now, because the event only fires on later changes.
		OnSaveDataChanged();
		
		// The leaderboard is shown only in the idle or syncing states; if it becomes visible, the
		// banner moves to the top.
		if (FacebookManager.Instance.State == FacebookManager.FacebookState.ReadyAndIdle ||
			FacebookManager.Instance.State == FacebookManager.FacebookState.Syncing)
		{
			LeaderboardPanel.Main.Show(mLevelData);
			if (LeaderboardPanel.Main.IsVisible)
				AdMobManager.Instance.ShowBanner(GoogleMobileAds.Api.AdPosition.Top);
		}
	}
	
	private IEnumerator LeaderboardInfo()
	{
		// Polls once per frame until the next target is known, and stops without showing it if the
		// panel has closed.
		while (!LeaderboardPanel.Main.HasNextTargetData)
		{
			yield return new WaitForEndOfFrame();
			if (!NGUITools.GetActive(panel))
				yield break;
		}
		
		NGUITools.SetActive(facebookTarget, true);
		nextFacebookTarget = LeaderboardPanel.Main.NextFacebookTarget;
		nextFacebookTarget.LoadPicture(LoadedPicture);

		facebookTargetValue.text	= LeaderboardPanel.Main.NextFacebookScore.ToString();
	}
	
	private void LoadedPicture(Texture2D picture)
	{
		facebookTargetAvatar.mainTexture	= picture;
	}

	public void DismissPanel()
	{
		// Undoes ShowPanel's leaderboard and top-banner changes.
		if (LeaderboardPanel.Main.IsVisible)
		{
			LeaderboardPanel.Main.Hide();
			AdMobManager.Instance.ShowBanner(GoogleMobileAds.Api.AdPosition.Bottom);
		}
		if (nextFacebookTarget != null)
		{
			nextFacebookTarget.RemoveCallback(LoadedPicture);
			nextFacebookTarget	= null;
		}
		
		OverlayPopup.Dismiss(panel);
	}

	private void PlayLevel()
	{
		FlurryManager.Instance.LogEvent("Location Panel - Play Clicked",
										new string[] { "Level = " + mLevelData.Level,
													   "Lives = " + SaveData.Lives });
		
		if (SaveData.Lives > 0)
		{
			AdMobManager.Instance.HideBanner();
			SceneManager.Instance.CurrentLevelData	= mLevelData;
			// Clears the last level played, which MapNode.Configure compares with node IDs to
			// choose node animations.
			SceneManager.Instance.LastLevelPlayed	= -1;
			SceneManager.Instance.LoadLevel("LevelScene");
		}
		else
		{
			// With no lives, the get-more-lives popup opens and this panel closes instead of
			// loading the level.
			popupMenu.ShowGetMoreLives();
			DismissPanel();
		}
	}
	
	private void PowerUpClicked1()
	{
		FlurryManager.Instance.LogEvent("Location Panel - Buy Power-up Clicked",
										new string[] { "Power-up = " + M3GameData.Main.powerupHammerTitle });
		
		BuyPowerUp(PowerUps.Type.GameHammer);
	}

	private void PowerUpClicked2()
	{
		FlurryManager.Instance.LogEvent("Location Panel - Buy Power-up Clicked",
										new string[] { "Power-up = " + M3GameData.Main.powerupGrenadeTitle });
		
		BuyPowerUp(PowerUps.Type.GameGrenade);
	}

	private void PowerUpClicked3()
	{
		FlurryManager.Instance.LogEvent("Location Panel - Buy Power-up Clicked",
										new string[] { "Power-up = " + M3GameData.Main.powerupBodyguardTitle });
		
		BuyPowerUp(PowerUps.Type.GameReinforce);
	}
	
	/// <summary>
	/// All three power-up buttons log their own title and then route here with the matching type.
	/// </summary>
	private void BuyPowerUp(PowerUps.Type type)
	{
		BuyPowerUpPopup.ShowPowerUpPurchase(type);
	}
}
