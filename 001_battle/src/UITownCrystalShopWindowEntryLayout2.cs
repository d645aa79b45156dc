/*
 * Only holds references to one layout-2 shop entry's widgets, which the crystal shop window fills
 * and toggles.
 */
using UnityEngine;

public class UITownCrystalShopWindowEntryLayout2 : MonoBehaviour 
{
	public GameObject background;
	
	public UILabel nameLabel;
	public UILabel buttonLabel;
	public UISprite buttonCrystalSprite;
	public UILabel bonusLabel;
	public UILabel priceLabel;
	public UISprite noPriceSprite;
	
	public UISprite slotSprite;

	public GameObject bonusObject;
	public GameObject hotObject;
}
