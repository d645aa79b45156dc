using UnityEngine;

public class ShowCrystalShopWindow : MonoBehaviour {
	public ShopResourceType type;

	/// <summary>
	/// Ignored while a tutorial overlay shows, either in town or in the defense constructor HUD.
	/// </summary>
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

        PlayerTownStructure.thisStatic.shopWindow.ShowShop(type);
	}
}
