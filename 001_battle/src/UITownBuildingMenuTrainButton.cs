using UnityEngine;

/// <summary>
/// Opens the window of the units (or towers) a unit building trains.
/// </summary>
public class UITownBuildingMenuTrainButton : MonoBehaviour
{
	public void OpenWindow(int buildingId)
	{
		PlayerTownStructure.thisStatic.unitsBuilding.Show(buildingId);
	}

	void OnClick()
	{
		if (UITownBuildingMenu.selectedBuilding != null)
		{
			OpenWindow(UITownBuildingMenu.selectedBuilding.buildingId);
		}
	}
}
