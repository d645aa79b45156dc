using System.Collections.Generic;
using UnityEngine;
using models.content.building;

/// <summary>
/// One part of the building info window: the stat bars of a building, the unit, tower or spell a
/// level unlocks, or the grid of those already unlocked. The grid's items are entries too, each
/// showing one unit. Tapping an entry that shows a unit or spell opens its info window.
/// </summary>
public class UITownBuildingInfoWindowEntry : MonoBehaviour
{
	[HideInInspector]
	public BuildingName buildingName;
	[HideInInspector]
	public int id;

	public UILabel captionLabel;
	public UILabel label;
	public UILabel description;
	public UISprite portrait;
	public UISprite unitType;

	public UITownProgressBar[] progressBars;

	public UISpellInfo[] spells;
	public UIGrid spellGrid;

	public UIGrid unitsGrid;
	public UITownBuildingInfoWindowEntry[] unitsInGrid;
	public UIWidget unitGridBackground;

	/// <summary>
	/// Shows unit id.
	/// </summary>
	public void SetID(int id)
	{
		this.id = id;
		portrait.spriteName = ProjectSettingsDbUnits.sprites[id];
		unitType.spriteName = ProjectSettingsDbUnits.spritesTypes[id];
	}

	/// <summary>
	/// Keeps count unit items in the grid (at least the first), copying the first for more.
	/// </summary>
	public void UpdateUnitsCount(int count)
	{
		var items = new List<UITownBuildingInfoWindowEntry>(unitsInGrid);
		while (items.Count < count)
		{
			var item = (UITownBuildingInfoWindowEntry)Instantiate(unitsInGrid[0]);
			item.transform.parent = unitsGrid.transform;
			item.transform.localScale = Vector3.one;
			item.name = "Unit " + items.Count;
			items.Add(item);
		}
		for (int i = items.Count - 1; i >= Mathf.Max(count, 1); i--)
		{
			Destroy(items[i].gameObject);
			items.RemoveAt(i);
		}
		unitsInGrid = items.ToArray();
		for (int i = 0; i < unitsInGrid.Length; i++)
		{
			unitsInGrid[i].gameObject.SetActive(i < count);
		}
		unitsGrid.repositionNow = true;
	}

	void OnClick()
	{
		if (id < 1)
		{
			return;
		}
		if (buildingName == BuildingName.SpellTower)
		{
			PlayerTownStructure.thisStatic.spellInfo.Set(id);
			PlayerTownStructure.thisStatic.spellInfo.OpenWindow();
		}
		else
		{
			PlayerTownStructure.thisStatic.unitInfo.Set(id);
			PlayerTownStructure.thisStatic.unitInfo.OpenWindow();
		}
	}
}
