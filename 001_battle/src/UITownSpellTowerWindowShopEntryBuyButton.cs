/*
 * Shows a spell's crystal price and forwards clicks to its owning shop entry, whose Awake assigns
 * entry.
 */
using UnityEngine;
using models.content;

public class UITownSpellTowerWindowShopEntryBuyButton : MonoBehaviour 
{
    public UILabel labelPrice;
    [HideInInspector]
    public UITownSpellTowerWindowShopEntry entry;
    
    public void Set(int id) 
    {
        SpellModel spell = SpellModel.GetById(id);

        labelPrice.text = spell.crystalPrice.ToString();
    }
    
    void OnClick()
    {
        entry.BuySpell();
    }
}
