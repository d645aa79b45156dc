/// <summary>
/// Ids the battle scene compares with content and defence data.
/// </summary>
public static class ProjectSettings
{
	/// <summary>
	/// Spell ids; the free spell is spell 5.
	/// </summary>
	public enum SpellType
	{
		FreeSpell = 5
	}

	/// <summary>
	/// object_type values of a defence layout; a unit (tower) is 1, as DefenseModel.NodeType.tower.
	/// </summary>
	public enum EntityType
	{
		Unit = 1
	}

	/// <summary>
	/// Building ids; the nexus (castle) is building 11.
	/// </summary>
	public enum BuildingType
	{
		Nexus = 11
	}
}
