/*
 * Shows one enemy unit slot. It always activates the icon, looks up the sprite by unit id, and
 * fills in the level and the health, attack and speed grades. An "xN" count appears only when the
 * count is nonzero, so 3 gives "x3"; hiding empty slots is left to the caller.
 */
using UnityEngine;
using models.user.building;

public class UITownDefenseLogWindowEntryUnit : MonoBehaviour
{
	public UISprite unitSprite;
	public UILabel unitLevelLabel;
	public UIUnitStats unitStats;
	public UILabel unitCount;

	public void SetUnit (UnitSlot slot)
	{
		unitSprite.gameObject.SetActive(true);
		unitSprite.spriteName = ProjectSettingsDbUnits.sprites[slot.id];
		unitLevelLabel.text = slot.CurrentLevel.ToString();
        unitStats.SetStats(slot.healthGrade, slot.attackGrade, slot.speedGrade);
		unitCount.gameObject.SetActive(slot.count != 0);
		unitCount.text = (slot.count != 0 ? string.Format("x{0}", slot.count) : string.Empty);
	}
}
