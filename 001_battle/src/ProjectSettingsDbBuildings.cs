using models.content.building;
using models.user.defense;

/// <summary>
/// Town building settings the content does not carry: type names (for localization keys and map
/// object names), the order the building menu steps through, and texture depths.
/// </summary>
public static class ProjectSettingsDbBuildings
{
	public enum Type
	{
		/// <summary>
		/// Node type of a tower in a defense layout.
		/// </summary>
		Tower = (int)DefenseModel.NodeType.tower,
		/// <summary>
		/// The building whose grades hold the nexus health.
		/// </summary>
		Nexus = (int)BuildingName.Garrison
	}

	/// <summary>
	/// Indexed by building id (0 is no building).
	/// </summary>
	private static readonly string[] typeStrings =
	{
		"", "Castle", "GoldMine", "Farm", "Sawmill", "Quarry", "SpellTower", "Warriors", "Archers", "Mages",
		"Workshop", "Garrison", "Embassy_Elves", "Embassy_Dwarves", "Embassy_Desertians", "Crypt", "SecureVault", "Port"
	};

	/// <summary>
	/// The buildings the menu's arrows step through, in this order.
	/// </summary>
	public static readonly int[] BuildingsScrollIds = { 1, 2, 3, 4, 5, 6, 7, 8, 9, 10, 11, 12, 13, 14 };

	/// <summary>
	/// Depth of each building's texture on the map, by building id. All buildings share one
	/// layer; their captions and bars are drawn in front of it.
	/// </summary>
	public static readonly int[] textureDepths = { 1, 1, 1, 1, 1, 1, 1, 1, 1, 1, 1, 1, 1, 1, 1, 1, 1, 1 };

	/// <summary>
	/// For example 2 gives "GoldMine"; callers upper-case it for localization keys.
	/// </summary>
	public static string GetTypeString(int buildingId)
	{
		return typeStrings[buildingId];
	}

	/// <summary>
	/// Path of the building's object on the town map, for example
	/// "UI town scene/GUI/Town map panel/Buildings/2GoldMine".
	/// </summary>
	public static string GetMapName(BuildingName building)
	{
		return "UI town scene/GUI/Town map panel/Buildings/" + (int)building + GetTypeString((int)building);
	}
}
