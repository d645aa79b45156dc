/*
 * On click, opens the spell info window for the owning entry's spell id; the entry's Awake assigns
 * entry.
 */
using UnityEngine;

public class UITownSpellTowerWindowShopEntryInfoButton : MonoBehaviour
{
    [HideInInspector]
    public UITownSpellTowerWindowShopEntry entry;
    
    void OnClick()
    {
        PlayerTownStructure.thisStatic.spellInfo.Set(entry.id);
        PlayerTownStructure.thisStatic.spellInfo.OpenWindow();
    }
}
