using UnityEngine;

/// <summary>
/// Tells how many crystals are missing. The buy button closes the pop-up and opens the crystal
/// shop of the scene: the town's shop on its crystal tab, else the defence or battle crystal shop.
/// </summary>
public class ShowMeHow_BuyCrystals : MonoBehaviour
{
	public UIButton buyButton;
	public UILabel lackValue;

	void Awake()
	{
		EventDelegate.Set(buyButton.onClick, delegate() {
			ShowMeHow_HideOnClick.Hide(NGUITools.FindInParents<ShowMeHow>(gameObject), delegate() {
				if (null != PlayerTownStructure.thisStatic)
					PlayerTownStructure.thisStatic.shopWindow.ShowShop(ShopResourceType.Crystals);
				else if (null != DefenseConstructorHUD.instance && DefenseConstructorHUD.instance.gameObject.activeInHierarchy)
					DefenseConstructorHUD.instance.crystalShopWindow.Show();
				else if (null != UIBattlePlayer.thisStatic)
					UIBattlePlayer.thisStatic.crystalShopWindow.Show();
			});
		});
	}
}
