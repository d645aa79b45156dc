/*
 * Enables or disables a spell's select button. Refresh disables it when the spell tower grade is
 * below id, when no spell slot is empty, or when the spell is already selected. Update separately
 * disables it whenever labelCount reads below 1.
 */
using System;
using UnityEngine;
using models.user;
using models.user.building;

public class UITownSpellTowerWindowShopEntrySelectButton : MonoBehaviour
{
    [HideInInspector]
    public UITownSpellTowerWindow spellTowerWindow;
    [HideInInspector]
    public int id;
    [HideInInspector]
    public UIButton button;
	
	public UILabel labelCount;
    
    public void Refresh()
    {    
        BuildingSlot spellTowerSlot = UserModel.Instance.GetBuildingWithId(6);
        // The id is compared directly with the tower grade. For example, id 3 with tower grade 2
        // stays disabled.
        bool isAvailable = id <= spellTowerSlot.grade;

        if (!isAvailable) 
        {
            button.isEnabled = false;
            return;
        }

        int[] spellsList = PlayerTownStructure.thisStatic.selectedSpells;
        // A zero entry in selectedSpells marks an empty slot. With no zeros there is nowhere to
        // put the spell.
        int emptySlotsCount = Array.FindAll(spellsList, x => x == 0).Length;

        if (emptySlotsCount < 1) 
        {
            button.isEnabled = false;
            return;
        }

        for (int i = 0; i < spellsList.Length; i++)
        {
            if (id == spellsList[i]) 
            {
                button.isEnabled = false;
                return;
            }
        }
		
        button.isEnabled = true;
    }
	
	void Update() {
		
		// Update can only switch the button off; switching it back on is left to Refresh.
		var count = int.Parse(labelCount.text);
		
		if (count < 1)
        {
            button.isEnabled = false;
            return;
        }
	}
}
