using System.Collections.Generic;
using UnityEngine;
using models.content.building;

/// <summary>
/// The units (or, for the workshop, the towers) of one unit building, one entry each in the
/// grid, named "Entry 1", "Entry 2"... Each entry's train button opens the unit's info window.
/// </summary>
public class UITownBuildingOfUnitsWindow : MonoBehaviour
{
	public UIGrid grid;
	public UITownBuildingOfUnitsWindowEntry entryPrefab;

	[System.NonSerialized]
	public List<UITownBuildingOfUnitsWindowEntry> entries = new List<UITownBuildingOfUnitsWindowEntry>();

	public void Show(int buildingId)
	{
		foreach (var old in entries)
		{
			Destroy(old.gameObject);
		}
		entries.Clear();
		entryPrefab.gameObject.SetActive(false);

		int[] units = BuildingModel.GetById(buildingId).GetAllUnits();
		for (int i = 0; i < units.Length; i++)
		{
			var entry = (UITownBuildingOfUnitsWindowEntry)Instantiate(entryPrefab);
			entry.name = "Entry " + (i + 1);
			entry.transform.parent = grid.transform;
			entry.transform.localScale = Vector3.one;
			entry.gameObject.SetActive(true);
			entry.buildingId = buildingId;
			entry.SetID(units[i]);
			entries.Add(entry);
		}
		grid.repositionNow = true;

		Window window = GetComponent<Window>();
		window.header = string.Format("BUILDING_CAPTION_{0}", ProjectSettingsDbBuildings.GetTypeString(buildingId).ToUpper());
		FindObjectOfType<WindowsPanel>().Activate(window);
	}
}
