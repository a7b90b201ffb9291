using UnityEngine;

/// <summary>
/// One row of the leaderboard: rank, name, best score and picture, with a button to gift a life
/// to a friend once a day.
/// </summary>
public class LeaderboardCell : MonoBehaviour
{
	public UILabel rankLabel;
	public UILabel nameLabel;
	public UILabel scoreLabel;
	public UITexture avatarTexture;
	public GameObject giftButton;

	private FacebookUser user;

	public void Load(int rank, FacebookUser user, int score, bool canGift)
	{
		this.user = user;
		rankLabel.text = rank.ToString();
		nameLabel.text = user.Name;
		scoreLabel.text = score.ToString();
		NGUITools.SetActive(giftButton, canGift);
		user.LoadPicture(LoadedPicture);
	}

	void LoadedPicture(Texture2D picture)
	{
		avatarTexture.mainTexture = picture;
	}

	void GiftClicked(GameObject button)
	{
		SaveData.SendGift(user);
		NGUITools.SetActive(giftButton, false);
	}

	void OnDestroy()
	{
		if (user != null)
			user.RemoveCallback(LoadedPicture);
	}
}
