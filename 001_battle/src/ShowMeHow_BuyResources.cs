using System;
using UnityEngine;

/// <summary>
/// Offers the missing resources for crystals. ShowMeHow.SetBuyResources fills the price, the two
/// resource slots and the callback; the buy button closes the pop-up and runs the callback, which
/// makes the exchange.
/// </summary>
public class ShowMeHow_BuyResources : MonoBehaviour
{
	public UIButton buyButton;

	public UILabel crystalsValue;
	public GameObject resourceGrid;
	public UISprite resource1Sprite;
	public UILabel resource1Value;
	public UISprite resource2Sprite;
	public UILabel resource2Value;

	[HideInInspector]
	public ShowMeHow showMeHow;
	[HideInInspector]
	public Action callback;

	void Awake()
	{
		EventDelegate.Set(buyButton.onClick, delegate() {
			ShowMeHow_HideOnClick.Hide(showMeHow, callback);
			callback = null;
		});
	}
}
