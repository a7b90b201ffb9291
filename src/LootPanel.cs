using System.Collections;
using UnityEngine;

/// <summary>
/// The loot box on the results panel. ShowLootAvailable only tells the player loot is there to be
/// won; ShowLootReward opens the box after a short wait (or at once on SkipAnimation), adds the
/// power-up to the inventory and names it on the results panel.
/// </summary>
public class LootPanel : MonoBehaviour
{
	private const float REVEAL_DELAY = 2.0f;

	/// <summary>
	/// Icon sprite names, indexed by PowerUps.Type.
	/// </summary>
	public string[] iconSprites;
	public UISprite itemSprite;
	public GameObject availableObject;
	public GameObject rewardObject;

	private bool rewardPending;
	private PowerUps.Type reward;

	public void ShowLootAvailable()
	{
		NGUITools.SetActive(gameObject, true);
		NGUITools.SetActive(availableObject, true);
		NGUITools.SetActive(rewardObject, false);
	}

	public void ShowLootReward(PowerUps.Type type)
	{
		NGUITools.SetActive(gameObject, true);
		NGUITools.SetActive(availableObject, false);
		NGUITools.SetActive(rewardObject, true);
		NGUITools.SetActive(itemSprite.gameObject, false);
		reward = type;
		rewardPending = true;
		StartCoroutine(Reveal());
	}

	public void SkipAnimation()
	{
		GiveReward();
	}

	IEnumerator Reveal()
	{
		yield return new WaitForSeconds(REVEAL_DELAY);
		GiveReward();
	}

	private void GiveReward()
	{
		if (!rewardPending)
			return;
		rewardPending = false;
		StopAllCoroutines();

		NGUITools.SetActive(itemSprite.gameObject, true);
		ResultsPanel results = GetComponentInParent<ResultsPanel>();
		if (results != null)
		{
			results.SetLootMessage(PowerUps.TitleForPowerup(reward));
		}
		SaveData.AddPowerUpInventory(reward, 1);
	}
}
