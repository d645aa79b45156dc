/*
 * Shows one spell slot in a log row. A null slot hides the icon; otherwise the icon is looked up
 * by spell id, and an "xN" count appears only when the count is nonzero.
 */
using UnityEngine;
using models.user.spell;
using models.user.building;

public class UITownDefenseLogWindowEntrySpell : MonoBehaviour
{
	public UISprite spellSprite;
	public UILabel unitCount;

	public void SetSpell (SpellSlotModel slot)
	{
		if (slot == null) {
			spellSprite.gameObject.SetActive(false);
		} else {
			spellSprite.gameObject.SetActive(true);
			spellSprite.spriteName = ProjectSettingsDbSpells.spriteSquare[slot.id];
			unitCount.gameObject.SetActive(slot.count != 0);
			unitCount.text = (slot.count != 0 ? string.Format("x{0}", slot.count) : string.Empty);
		}
	}
}
