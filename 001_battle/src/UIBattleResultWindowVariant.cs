using System.Collections.Generic;
using UnityEngine;

using Rendering;

/// <summary>
/// The content of the battle result window: victory or defeat, stars, loot, experience and
/// rating, the units spent, and the replay and defence-constructor buttons.
/// </summary>
public class UIBattleResultWindowVariant : MonoBehaviour
{
	public GameObject victoryObject;
	public GameObject defeatObject;
	public GameObject[] replayButtons;
	public GameObject defenseConstructorButton;

	public UISprite[] stars;

	public UILabel stoneLabel;
	public UILabel woodLabel;
	public UILabel goldLabel;
	public UILabel expLabel;
	public UILabel ratingLabel;

	public UILabel spentUnitsLabel;
	public UIBattleResultUnit[] spentUnits;

	public UITweener[] animations;

	public void SetWin(bool win)
	{
		victoryObject.SetActive(win);
		defeatObject.SetActive(!win);
	}

	public void ToggleReplayButtons(bool on)
	{
		foreach (var button in replayButtons)
		{
			button.SetActive(on);
		}
	}

	public void ToggleDefenseConstructorButton(bool on)
	{
		defenseConstructorButton.SetActive(on);
	}

	public void SetStars(int count)
	{
		for (int i = 0; i < stars.Length; i++)
		{
			stars[i].gameObject.SetActive(i < count);
		}
	}

	/// <summary>
	/// A fight's loot counts up from zero; a replay's, taken from the log, is written at once.
	/// </summary>
	public void SetResources(int stone, int wood, int gold, bool isReplay = false)
	{
		SetAmount(stoneLabel, stone, isReplay);
		SetAmount(woodLabel, wood, isReplay);
		SetAmount(goldLabel, gold, isReplay);
	}

	private void SetAmount(UILabel label, int amount, bool plain)
	{
		label.text = amount.FormatNumber();
		if (plain)
			return;

		var lerp = label.GetComponent<LerpSliderAnimation>();
		if (null == lerp)
			lerp = label.gameObject.AddComponent<LerpSliderAnimation>();
		lerp.StartNumberAnimation(null, label, 0, amount, amount, 1.0F, string.Empty, true);
	}

	/// <summary>
	/// A null value hides its label: campaign results show no rating, replays no experience.
	/// </summary>
	public void SetExpRating(int? exp, int? rating = null)
	{
		expLabel.gameObject.SetActive(null != exp);
		if (null != exp)
			expLabel.text = exp.Value.FormatNumber();

		ratingLabel.gameObject.SetActive(null != rating);
		if (null != rating)
			ratingLabel.text = rating.Value.ToString();
	}

	/// <summary>
	/// One slot per unit id in CuteTowers.lostTroops, in the order they were first spent; slots
	/// past the list are hidden.
	/// </summary>
	public void SetLostTroops()
	{
		int index = 0;
		foreach (KeyValuePair<int, int> lost in CuteTowers.thisStatic.lostTroops)
		{
			if (index >= spentUnits.Length)
				break;
			if (lost.Value <= 0)
				continue;

			spentUnits[index].gameObject.SetActive(true);
			spentUnits[index].SetId(lost.Key, lost.Value);
			index++;
		}

		for (; index < spentUnits.Length; index++)
		{
			spentUnits[index].gameObject.SetActive(false);
		}
	}

	public void ToggleAnimation(bool on)
	{
		foreach (var animation in animations)
		{
			animation.enabled = on;
		}
	}
}
