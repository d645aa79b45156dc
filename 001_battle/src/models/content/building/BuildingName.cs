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
		Embassy_Desertians,
		// Town map pieces with an id but no building content; the map gives them no caption and no tap.
		Crypt,
		SecureVault,
		Port,
		// Older names of the melee, distance and magic unit buildings.
		KnightsHall = Warriors,
		Catapult = Archers,
		Lair = Mages
	}
}
