/*
 * On click, opens the town's shop for the set type, or the defense constructor's crystal shop when
 * there is no town, unless that screen's showMeHow overlay is active.
 */
using UnityEngine;

public class ShowCrystalShopWindow : MonoBehaviour {
	public ShopResourceType type;

	void OnClick() {
	    if (PlayerTownStructure.thisStatic != null)
	    {
		    if (PlayerTownStructure.thisStatic.showMeHow.gameObject.activeSelf) {
                return;
            }
        }
        else if (DefenseConstructorHUD.instance != null && DefenseConstructorHUD.instance.showMeHow.gameObject.activeSelf) {
	        return;
	    }

        // The defense constructor has only its crystal shop.
        if (PlayerTownStructure.thisStatic != null)
            PlayerTownStructure.thisStatic.shopWindow.ShowShop(type);
        else
            DefenseConstructorHUD.instance.crystalShopWindow.Show();
	}
}
