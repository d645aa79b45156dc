using System.Collections.Generic;
using System.Linq;
using models.content;
using models.content.building;

/// <summary>
/// Unit settings the content does not carry, indexed by unit id like UnitModel.idToType: the
/// portrait sprite, the type circle sprite and the prefab name; and the order units are listed in.
/// </summary>
public static class ProjectSettingsDbUnits
{
	public static readonly string[] sprites =
	{
		"",
		"human_warrior_T1", "human_warrior_T2", "human_warrior_T3",
		"human_archer_T1", "human_archer_T2", "human_archer_T3",
		"human_mage_T1", "human_mage_T2", "human_mage_T3",
		"tower_thresher_T1", "tower_electro_T1", "tower_mortar_T1",
		"tower_thresher_T2", "tower_electro_T2", "tower_mortar_T2",
		"tower_thresher_T3", "tower_electro_T3", "tower_mortar_T3",
		"tower_thresher_T4", "tower_electro_T4", "tower_mortar_T4",
		"tutorial_slime",
		"elf_warrior_T1", "elf_warrior_T2", "elf_archer_T1", "elf_archer_T2", "elf_mage_T1", "elf_mage_T2",
		"dwarf_warrior_T1", "dwarf_warrior_T2", "dwarf_archer_T1", "dwarf_archer_T2", "dwarf_mage_T1", "dwarf_mage_T2",
		"desert_warrior_T1", "desert_archer_T1", "desert_mage_T1", "desert_warrior_T2", "desert_archer_T2", "desert_mage_T2"
	};

	/// <summary>
	/// The type circle of each unit, e.g. "circle_warrior"; towers get "circle_tower".
	/// </summary>
	public static readonly string[] spritesTypes = UnitModel.idToType.Select(type => "circle_" + type.ToString().ToLower()).ToArray();

	public static readonly string[] prefabs =
	{
		"",
		"Human_Warrior_T1", "Human_Warrior_T2", "Human_Warrior_T3",
		"Human_Archer_T1", "Human_Archer_T2", "Human_Archer_T3",
		"Human_Mage_T1", "Human_Mage_T2", "Human_Mage_T3",
		"Tower_Wrecker_T1", "Tower_Electro_T1", "Tower_Cannon_T1",
		"Tower_Wrecker_T2", "Tower_Electro_T2", "Tower_Cannon_T2",
		"Tower_Wrecker_T3", "Tower_Electro_T3", "Tower_Cannon_T3",
		"Tower_Wrecker_T4", "Tower_Electro_T4", "Tower_Cannon_T4",
		"Tutorial_Slime",
		"Elf_Warrior_T1", "Elf_Warrior_T2", "Elf_Archer_T1", "Elf_Archer_T2", "Elf_Mage_T1", "Elf_Mage_T2",
		"Dwarf_Warrior_T1", "Dwarf_Warrior_T2", "Dwarf_Archer_T1", "Dwarf_Archer_T2", "Dwarf_Mage_T1", "Dwarf_Mage_T2",
		"Desert_Warrior_T1", "Desert_Archer_T1", "Desert_Mage_T1", "Desert_Warrior_T2", "Desert_Archer_T2", "Desert_Mage_T2"
	};

	/// <summary>
	/// Every unit (not tower) a building of the content unlocks, ordered by the building grade that
	/// unlocks it, then by building (warriors, archers, mages, then the embassies), then by id.
	/// For example the grade 1 units of buildings 7, 8 and 9 come first.
	/// </summary>
	public static int[] sortedByTier
	{
		get
		{
			var ids = new List<int>();
			foreach (BuildingModel building in BuildingModel.buildings.Values)
			{
				foreach (int id in building.GetAllUnits())
				{
					if (UnitModel.idToType[id] != UnitType.Tower && !ids.Contains(id))
					{
						ids.Add(id);
					}
				}
			}
			return ids.OrderBy(id => UnitModel.GetById(id).UnlockingGrade)
				.ThenBy(id => BuildingModel.GetByUnitId(id).buildingId)
				.ThenBy(id => id)
				.ToArray();
		}
	}
}
