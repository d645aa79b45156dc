using System.Collections.Generic;
using UnityEngine;
using models.user;
using models.user.building;

/// <summary>
/// The HUD slots of the hired units that go to battle: portrait and count of each, empty slots
/// hidden.
/// </summary>
public class UITownUnitSlots : MonoBehaviour
{
	public UISprite[] unitSprites;
	public UILabel[] countLabels;

	public void Refresh()
	{
		List<UnitSlot> units = UserModel.Instance.GetPlayerUnits();
		for (int i = 0; i < unitSprites.Length; i++)
		{
			bool used = i < units.Count;
			unitSprites[i].gameObject.SetActive(used);
			countLabels[i].gameObject.SetActive(used);
			if (used)
			{
				unitSprites[i].spriteName = ProjectSettingsDbUnits.sprites[units[i].id];
				countLabels[i].text = "x" + units[i].count;
			}
		}
	}
}
