/*
 * Holds the widgets of one layout-1 shop entry and keeps its values row horizontally centered each
 * time the grid repositions.
 */
using UnityEngine;

public class UITownCrystalShopWindowEntryLayout1 : MonoBehaviour 
{
	public GameObject background;
	
	public UILabel nameLabel;
	public UILabel crystalLabel;
	public UILabel bonusLabel;
	public UILabel priceLabel;
	public UIGrid valuesGrid;
	
	public UISprite slotSprite;
	public UISprite discountSprite;
	
	private float gridPositionY;
	
	public void Refresh()
	{
		valuesGrid.repositionNow = true;
	}
	
	private void Awake()
	{
		gridPositionY = valuesGrid.transform.localPosition.y;
		valuesGrid.onReposition = () =>
		{
			Bounds textBounds = NGUIMath.CalculateRelativeWidgetBounds(valuesGrid.transform);
			// Keeps the original height and shifts x by minus the bounds center, with 4 more units
			// to the left.
			valuesGrid.transform.localPosition = new Vector3(-textBounds.center.x - 4, gridPositionY, 0);
		};
	}
}
