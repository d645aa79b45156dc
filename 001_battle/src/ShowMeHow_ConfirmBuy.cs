using System;
using UnityEngine;

/// <summary>
/// Asks before a purchase and lists what it costs. Each amount above zero shows its label. The
/// confirm button closes the pop-up and runs the callback, which makes the purchase.
/// </summary>
public class ShowMeHow_ConfirmBuy : MonoBehaviour
{
	public UIButton confirmButton;

	public UILabel stoneLabel;
	public UILabel woodLabel;
	public UILabel foodLabel;
	public UILabel goldLabel;
	public UILabel shieldLabel;
	public UILabel crystalLabel;

	[HideInInspector]
	public Action callback;

	public void SetResources(int stone, int wood, int food, int gold, int shield, int crystal)
	{
		SetLabel(stoneLabel, stone);
		SetLabel(woodLabel, wood);
		SetLabel(foodLabel, food);
		SetLabel(goldLabel, gold);
		SetLabel(shieldLabel, shield);
		SetLabel(crystalLabel, crystal);
	}

	static void SetLabel(UILabel label, int value)
	{
		label.text = value.FormatNumber();
		label.gameObject.SetActive(value > 0);
	}

	void Awake()
	{
		EventDelegate.Set(confirmButton.onClick, delegate() {
			ShowMeHow_HideOnClick.Hide(NGUITools.FindInParents<ShowMeHow>(gameObject), callback);
			callback = null;
		});
	}
}
