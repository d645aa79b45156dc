/*
 * On click, opens the spell info window for this entry's spell in non-info mode, setting the mode
 * before the ID.
 */
using UnityEngine;

public class UITownSpellTowerWindowShopEntryUpgradeButton : MonoBehaviour
{
	[HideInInspector]
	public UITownSpellTowerWindowShopEntry entry;

	private void OnClick()
	{
		PlayerTownStructure.thisStatic.spellInfo.IsInfo = false;
		PlayerTownStructure.thisStatic.spellInfo.Set(this.entry.id);
		PlayerTownStructure.thisStatic.spellInfo.OpenWindow();
	}
}
