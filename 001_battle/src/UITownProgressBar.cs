using System;
using UnityEngine;

/// <summary>
/// A stat bar of the town windows: the slider shows the current value, the mid sprite the value
/// after an upgrade, with the value labels and, for unit stats, an upgrade button.
/// </summary>
public class UITownProgressBar : MonoBehaviour
{
	public UISlider slider;
	public UISprite foregroundSprite;
	public UISprite midSprite;
	public UISprite iconSprite;
	public UISprite iconBackgroundSprite;
	public UISprite dividerSprite;
	public UILabel captionLabel;
	public UILabel progressLabel;
	public UILabel progressLabel2;
	/// <summary>
	/// The level marks: 1 is the current level, 2 the next.
	/// </summary>
	public UILabel[] levelLabels;
	public UIButton upgradeButton;

	/// <summary>
	/// Runs when upgradeButton is tapped.
	/// </summary>
	[NonSerialized]
	public Action upgradeButtonAction;

	/// <summary>
	/// Divides the bar into sections parts, for example "progressDivider_6".
	/// </summary>
	public void SetDividerSprite(int sections)
	{
		dividerSprite.spriteName = "progressDivider_" + sections;
	}

	public void RefreshLabel(int index, int level)
	{
		levelLabels[index - 1].text = level.ToString();
	}

	void Awake()
	{
		if (upgradeButton != null)
		{
			EventDelegate.Add(upgradeButton.onClick, OnUpgradeButtonClick);
		}
	}

	void OnUpgradeButtonClick()
	{
		if (upgradeButtonAction != null)
		{
			upgradeButtonAction();
		}
	}
}
