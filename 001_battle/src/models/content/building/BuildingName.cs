namespace models.content.building
{
	/// <summary>
	/// Starts at 1, so 0 names no building; Embassy_Desertians is 14.
	/// </summary>
	public enum BuildingName
	{
		Castle = 1,
		GoldMine,
		Farm,
		Sawmill,
		Quarry,
		SpellTower,
		Warriors,
		Archers,
		Mages,
		Workshop,
		Garrison,
		Embassy_Elves,
		Embassy_Dwarves,
		Embassy_Desertians
	}
}
