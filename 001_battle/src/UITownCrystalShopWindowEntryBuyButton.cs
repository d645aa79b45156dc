/*
 * On click, forwards the stored crystal amount to the assigned shop window's purchase method.
 */
using UnityEngine;

public class UITownCrystalShopWindowEntryBuyButton : MonoBehaviour 
{
  [HideInInspector]
  public UITownShopWindow crystalShop; 
  [HideInInspector]
  public int crystals;

  void OnClick()
  {
    crystalShop.BuyCrystals(crystals);
  }
}
