using UnityEngine;
using models.user;

/// <summary>
/// Congratulates the player on a new level and lists the level's rewards.
/// </summary>
public class LevelUpWindow : MonoBehaviour
{
	public UILabel levelLabel;
	public UILabel goldLabel;
	public UILabel foodLabel;
	public UILabel woodLabel;
	public UILabel stoneLabel;
	public UILabel crystalLabel;
	public UIButton okButton;

	/// <summary>
	/// The rewards shown are those of the level held in the user's progress when this is called.
	/// </summary>
	public void Show()
	{
		int level = UserModel.Instance.progress.level;
		ExperienceModel rewards = ExperienceModel.GetById(level);
		levelLabel.text = level.ToString();
		goldLabel.text = rewards.goldReward.FormatNumber();
		foodLabel.text = rewards.foodReward.FormatNumber();
		woodLabel.text = rewards.woodReward.FormatNumber();
		stoneLabel.text = rewards.stoneReward.FormatNumber();
		crystalLabel.text = rewards.crystalReward.FormatNumber();
		gameObject.SetActive(true);
		ExperienceStructure.thisStatic.UpdateHUD();
	}

	void Awake()
	{
		// Added once in Awake; OK only hides the object, so every later Show reuses the same
		// window and labels.
		EventDelegate.Add(okButton.onClick, () => gameObject.SetActive(false));
	}
}
