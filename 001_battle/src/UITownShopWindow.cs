using UnityEngine;

/// <summary>
/// The town shop: a window with one tab per ShopResourceType, each showing its page. The crystal
/// page is a UITownCrystalShopWindow, which starts the purchases.
/// </summary>
public class UITownShopWindow : MonoBehaviour
{
	public UITownShopTab[] tabs;
	public GameObject[] pages;
	public UITownCrystalShopWindow crystalShop;

	void Awake()
	{
		// Each tab reports its own index back to SelectTab.
		for (int i = 0; i < tabs.Length; i++)
		{
			tabs[i].index = i;
			tabs[i].window = this;
		}
	}

	/// <summary>
	/// Opens the window on the tab of the type. Turning a toggle on selects its tab through
	/// UITownShopTab, so SelectTab is called here only when the toggle is on already.
	/// </summary>
	public void ShowShop(ShopResourceType type)
	{
		FindObjectOfType<WindowsPanel>().Activate(GetComponent<Window>());
		UIToggle toggle = tabs[(int)type].GetComponent<UIToggle>();
		if (toggle.value)
			SelectTab((int)type);
		else
			toggle.value = true;
	}

	public void SelectTab(int index)
	{
		for (int i = 0; i < pages.Length; i++)
			pages[i].SetActive(i == index);
	}

	public void BuyCrystals(int crystals)
	{
		crystalShop.BuyCrystals(crystals);
	}
}
