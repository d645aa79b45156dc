using System.Collections.Generic;
using UnityEngine;
using models.user;

/// <summary>
/// The player's level and experience in the HUD. The bar shows the experience gathered towards
/// the next level (experience is counted from zero on each level); at the last level it is full.
/// </summary>
public class ExperienceStructure : MonoBehaviour
{
	public static ExperienceStructure thisStatic;

	public UILabel levelLabel;
	public UILabel experienceLabel;
	public UISlider progressBar;

	public void UpdateHUD()
	{
		ProgressModel progress = UserModel.Instance.progress;
		levelLabel.text = progress.level.ToString();
		ExperienceModel next;
		try
		{
			next = ExperienceModel.GetById(progress.level + 1);
		}
		catch (KeyNotFoundException)
		{
			next = null;
		}
		if (next == null || next.exp <= 0)
		{
			experienceLabel.text = progress.exp.FormatNumber();
			progressBar.value = 1f;
		}
		else
		{
			experienceLabel.text = progress.exp.FormatNumber() + " / " + next.exp.FormatNumber();
			progressBar.value = Mathf.Clamp01((float)progress.exp / next.exp);
		}
	}

	void Awake()
	{
		thisStatic = this;
	}

	void Start()
	{
		UpdateHUD();
	}
}
