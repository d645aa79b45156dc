using System;
using UnityEngine;

/// <summary>
/// Asks before a defence tower is sold and shows the stone and wood given back. The confirm button
/// closes the pop-up and runs the callback, which sells the tower.
/// </summary>
public class ShowMeHow_ConfirmTowerSell : MonoBehaviour
{
	public UIButton confirmButton;

	public UILabel stoneLabel;
	public UILabel woodLabel;

	[HideInInspector]
	public ShowMeHow showMeHow;
	[HideInInspector]
	public Action callback;

	/// <summary>
	/// A zero amount hides its label.
	/// </summary>
	public void SetResources(int stone, int wood)
	{
		stoneLabel.text = stone.FormatNumber();
		woodLabel.text = wood.FormatNumber();

		stoneLabel.gameObject.SetActive(stone > 0);
		woodLabel.gameObject.SetActive(wood > 0);
	}

	void Awake()
	{
		EventDelegate.Set(confirmButton.onClick, delegate() {
			ShowMeHow_HideOnClick.Hide(showMeHow, callback);
			callback = null;
		});
	}
}
