/*
 * Shows the in-app crystal shop. Each entry in two grid layouts is filled from product settings by
 * position, and a click on an entry buys that product's total crystals. Show opens the window
 * through the shared windows panel only when the bank is available; otherwise it opens a server
 * error window. Awake collects the entries from the grids' children. Enabling the window refreshes
 * the entries, springs the scroll view to the left and, in the defense scene outside battle, turns
 * off the defense camera's input; disabling turns that input back on.
 */
using UnityEngine;
using System.Collections.Generic;

public class UITownCrystalShopWindow : MonoBehaviour 
{
	public UIGrid crystalButtonGrid1;
	public UIGrid crystalButtonGrid2;
	
	public GameObject layout1;
	public GameObject layout2;
	
	public UIScrollView crystalScrollView;
  
  public UIBattlePlayer battlePlayer;
  
  private WindowsPanel windowsPanel;
  
  private List<UITownCrystalShopWindowEntryLayout1> crystalShopEntries1;
    private List<UITownCrystalShopWindowEntryLayout2> crystalShopEntries2;
  
  public void Show()
  {
    if (InAppBilling.instance.IsBankAvailable)
    {
      if (windowsPanel == null)
      {
        windowsPanel = FindObjectOfType(typeof(WindowsPanel)) as WindowsPanel;
      }
        
      windowsPanel.Activate(GetComponent<Window>());
      windowsPanel.OnClose += windowsPanel_OnClose;
    }
    else
    {
      ConnectionChecker.thisStatic.OpenServerErrorWindow();
    }
  }
	
  /// <summary>
  /// On close, if a defense constructor HUD is in the scene, hides its help hint and drops the
  /// pending object from the defense commands.
  /// </summary>
  private void windowsPanel_OnClose()
  {
    if (FindObjectOfType(typeof(DefenseConstructorHUD)) != null)
    {
      DefenseConstructorHUD hud = DefenseSceneReferences.thisStatic.defenseHUD;
      hud.showMeHow.gameObject.SetActive(false);
      (FindObjectOfType(typeof(DefenseContructor.DefenseCommands)) as DefenseContructor.DefenseCommands).RemovePendingObject();
    }
  }
	
  /// <summary>
  /// Entries pass a product's crystalsTotal, so a purchase starts only if GetProductByCrystalAmount
  /// finds a product for that value; otherwise only an error is logged.
  /// </summary>
  public void BuyCrystals(int amount)
  {
    ProjectSettingsDbInAppProducts.InAppProduct iap = ProjectSettingsDbInAppProducts.GetProductByCrystalAmount(amount);

    if (iap != null)
    {
      InAppBilling.instance.PurchaseProduct(iap.sku);
    }
    else
    {
      Debug.LogError("PurcaseProductFailed: Empty product for "+amount.ToString()+" crystals");
    }
  }
  
	
	/// <summary>
	/// Each grid child becomes one entry in transform order. The list index later picks the product
	/// position, so index 0 maps to position 1.
	/// </summary>
	private void Awake()
	{
		crystalShopEntries1 = new List<UITownCrystalShopWindowEntryLayout1>();
		
    foreach (Transform child in crystalButtonGrid1.gameObject.transform)
    {
      UITownCrystalShopWindowEntryLayout1 entry = child.GetComponent<UITownCrystalShopWindowEntryLayout1>();
      
      crystalShopEntries1.Add(entry);
    }
		
		crystalShopEntries2 = new List<UITownCrystalShopWindowEntryLayout2>();
		
    foreach (Transform child in crystalButtonGrid2.gameObject.transform)
    {
      UITownCrystalShopWindowEntryLayout2 entry = child.GetComponent<UITownCrystalShopWindowEntryLayout2>();
      
      crystalShopEntries2.Add(entry);
    }
	}
	
	private void RefreshWindow()
	{
		// Only layout 2 is made visible, but the entries of both layouts are filled below.
		layout1.SetActive(false);
		layout2.SetActive(true);
		
        for (int i = 0; i < crystalShopEntries1.Count; i++)
        {
          // Positions are one-based: entry i shows product i+1.
          ProjectSettingsDbInAppProducts.InAppProduct iap = ProjectSettingsDbInAppProducts.GetProductByPosition(i+1);
          // A per-iteration local, so each click closure below keeps the amount for its own entry.
          int crystals = iap.crystalsTotal;

          // The entry root and its background get the same handler, so a click on either one buys.
          crystalShopEntries1[i].GetOrAddComponent<UIEventListener>().onClick =
            delegate(GameObject button2)
            {
              BuyCrystals(crystals);
            };
          UIEventListener.Get(crystalShopEntries1[i].background).onClick =
            delegate(GameObject button3)
            {
              BuyCrystals(crystals);
            };
					
					
					
				crystalShopEntries1[i].nameLabel.text = iap.name;
				// Layout 1 shows the base crystals and a plus-signed bonus separately; layout 2's
				// button shows the total.
				crystalShopEntries1[i].crystalLabel.text = iap.crystals.FormatNumber(false);
				if( iap.bonus > 0 )
					crystalShopEntries1[i].bonusLabel.text = "+"+iap.bonus.FormatNumber(false);
				else
					crystalShopEntries1[i].bonusLabel.text = "";
				crystalShopEntries1[i].priceLabel.text = iap.price;
				
				// Slot art is picked by position, for example crystalShop_slot1 for the first
				// entry.
				crystalShopEntries1[i].slotSprite.spriteName = "crystalShop_slot" + (i+1);
				
				crystalShopEntries1[i].discountSprite.gameObject.SetActive(false);
				
				// Asks the values grid to reposition so it recenters after the label texts
				// changed.
				crystalShopEntries1[i].Refresh();
        }
				
 			for (int i = 0; i < crystalShopEntries2.Count; i++)
			{
          ProjectSettingsDbInAppProducts.InAppProduct iap = ProjectSettingsDbInAppProducts.GetProductByPosition(i+1);
          int crystals = iap.crystalsTotal;

          crystalShopEntries2[i].GetOrAddComponent<UIEventListener>().onClick =
            delegate(GameObject button2)
            {
              BuyCrystals(crystals);
            };
          UIEventListener.Get(crystalShopEntries2[i].background).onClick =
            delegate(GameObject button3)
            {
              BuyCrystals(crystals);
            };
					
					crystalShopEntries2[i].nameLabel.text = iap.name;
					crystalShopEntries2[i].buttonLabel.text = crystals.FormatNumber(false);
					if( iap.bonus > 0 )
						crystalShopEntries2[i].bonusLabel.text = iap.bonus.FormatNumber(false);
					else
						crystalShopEntries2[i].bonusLabel.text = "";
					crystalShopEntries2[i].priceLabel.text = iap.price;
					
					// An empty price string shows the no-price sprite.
					crystalShopEntries2[i].noPriceSprite.gameObject.SetActive(iap.price == string.Empty);
					
					crystalShopEntries2[i].slotSprite.spriteName = iap.sprite;
					
					crystalShopEntries2[i].bonusObject.SetActive(iap.bonus > 0);
					crystalShopEntries2[i].hotObject.SetActive(iap.isHot);
			 }
	}
	
	private void ScrollToLeft()
	{
		// Springs the scroll view back to a fixed local offset, using a high strength for a quick
		// move.
		SpringPanel spring = crystalScrollView.GetOrAddComponent<SpringPanel>();
		spring.target = new Vector3(-17, -2, 0);
		spring.strength = 100;
		spring.enabled = true;
	}
	
	private void OnEnable()
	{
		RefreshWindow();
		ScrollToLeft();
        // Scene index 2 is treated as the defense scene; there, camera input is blocked only when
        // not in battle.
        bool shopInDefense = Application.loadedLevel == 2;
        if (shopInDefense && !DefenseSceneReferences.is_battle)
        {
          DefenseContructor.DefenseCamera back = FindObjectOfType(typeof(DefenseContructor.DefenseCamera))  as DefenseContructor.DefenseCamera;
          back.input_enabled = false;
        }
        // OnLocalize refreshes the entries again; NGUI also calls it when the language changes.
        OnLocalize();
	}

  private void OnLocalize()
  {
        RefreshWindow();
  }
	
  private void OnDisable()
  {
    // With a battle player set, its crystal count is updated and battle camera input is restored;
    // otherwise the defense camera check from OnEnable runs in reverse.
    if (battlePlayer != null)
    {
      battlePlayer.UpdateCrystals();
      UIBattleCamera.thisStatic.inputEnabled = true;
    }
    else
    {
        bool shopInDefense = Application.loadedLevel == 2;
        if (shopInDefense && !DefenseSceneReferences.is_battle)
        {
            DefenseContructor.DefenseCamera back = FindObjectOfType(typeof (DefenseContructor.DefenseCamera)) as DefenseContructor.DefenseCamera;
            back.input_enabled = true;
        }
    }
  }
}
