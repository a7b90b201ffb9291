/*
 * ReportScores checks each running total against its own threshold table, and every table entry
 * the total has reached gets unlocked. The two combo reports unlock one fixed ID each. Every path
 * ends in Unlock, which checks the Play Games sign-in separately for each ID.
 */
using UnityEngine;

/// <summary>
/// Unlocks the Play Games achievements that the player's totals and combos have earned. Reports
/// are dropped while the player is not signed in to Play Games; unlocking one again is harmless.
/// </summary>
public class AchievementManager : SingletonMonoBehaviour<AchievementManager>
{
	private class Threshold
	{
		public string Id;
		public int Value;

		public Threshold(string id, int value)
		{
			Id = id;
			Value = value;
		}
	}

	private static readonly Threshold[] StarAchievements = {
		new Threshold("ach_stars_10", 10), new Threshold("ach_stars_25", 25), new Threshold("ach_stars_48", 48) };
	private static readonly Threshold[] ZombieAchievements = {
		new Threshold("ach_zombies_100", 100), new Threshold("ach_zombies_1000", 1000) };
	private static readonly Threshold[] SniperAchievements = { new Threshold("ach_sniper_10", 10) };
	private static readonly Threshold[] GrenadeAchievements = { new Threshold("ach_grenade_10", 10) };
	private static readonly Threshold[] BodyguardAchievements = { new Threshold("ach_bodyguard_10", 10) };

	private const string MONSTER_COMBO = "ach_monster_combo";
	private const string RADICAL_COMBO = "ach_radical_combo";

	public void ReportScores(int totalStars, int zombiesKilled, int sniperShotsUsed, int grenadesUsed, int bodyguardsUsed)
	{
		Report(StarAchievements, totalStars);
		Report(ZombieAchievements, zombiesKilled);
		Report(SniperAchievements, sniperShotsUsed);
		Report(GrenadeAchievements, grenadesUsed);
		Report(BodyguardAchievements, bodyguardsUsed);
	}

	public void ReportMonsterCombo()
	{
		Unlock(MONSTER_COMBO);
	}

	public void ReportRadicalCombo()
	{
		Unlock(RADICAL_COMBO);
	}

	/// <summary>
	/// Every threshold is checked, with no stop at the first miss, so a table need not be sorted. A
	/// total of 30 stars unlocks both ach_stars_10 and ach_stars_25 in one call.
	/// </summary>
	private void Report(Threshold[] thresholds, int value)
	{
		foreach (Threshold threshold in thresholds)
		{
			// Reaching a value exactly counts, so 10 sniper shots unlocks ach_sniper_10.
			if (value >= threshold.Value)
			{
				Unlock(threshold.Id);
			}
		}
	}

	private void Unlock(string achievementId)
	{
		if (!PlayGameServices.isSignedIn())
			return;
		PlayGameServices.unlockAchievement(achievementId);
	}
}
