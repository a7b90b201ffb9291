using UnityEngine;

/// <summary>
/// The mission panel shown when a (non-tutorial) level opens: the level, the card's description,
/// its objectives and its limit. Play is locked until the player taps it away; then the play is
/// logged as started.
/// </summary>
public class CrisisPanel : MonoBehaviour
{
	public UILabel titleLabel;
	public UILabel descriptionLabel;
	public UILabel limitLabel;
	public Objective[] objectiveCells;

	public void Setup(PuzzleCard card)
	{
		ObjectiveController.Main.ActionLock = true;

		titleLabel.text = "Level " + SingletonMonoBehaviour<SceneManager>.Instance.CurrentLevelData.Level.ToString();
		descriptionLabel.text = card.Description;

		for (int i = 0; i < objectiveCells.Length; i++)
		{
			bool used = i < card.objectives.Length;
			NGUITools.SetActive(objectiveCells[i].gameObject, used);
			if (used)
			{
				objectiveCells[i].Reset();
				objectiveCells[i].LoadModel(card.objectives[i]);
			}
		}

		if (card.ObjectiveMask[(int)PuzzleObjective.Type.NoLimit])
		{
			limitLabel.text = string.Empty;
		}
		else if (card.Objective_TurnLimit > 0)
		{
			limitLabel.text = card.Objective_TurnLimit + " moves";
		}
		else
		{
			limitLabel.text = card.Objective_TimeLimit + " seconds";
		}
	}

	/// <summary>
	/// Sent by the panel's play button.
	/// </summary>
	void OnPlay()
	{
		NGUITools.SetActive(gameObject, false);
		ObjectiveController.Main.ActionLock = false;
		SingletonMonoBehaviour<LoggingManager>.Instance.StartPlay(SingletonMonoBehaviour<SceneManager>.Instance.CurrentLevelData);
	}
}
