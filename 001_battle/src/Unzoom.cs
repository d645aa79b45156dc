using UnityEngine;

/// <summary>
/// Takes the town out of a building close-up before a hint points at the map: the selected
/// building is let go, which closes its menu, and its zoom is toggled off, so the camera moves
/// back out. Without a selected building in close-up nothing changes.
/// </summary>
public static class Unzoom
{
	public static void Invoke()
	{
		var selected = UITownBuildingMenu.selectedBuilding;
		if (null == selected || !UITownCamera.focused) return;

		PlayerTownStructure.thisStatic.buildingMenu.UnselectBuilding();
		selected.GetComponent<ZoomableObject>().Toggle(false);
	}
}
