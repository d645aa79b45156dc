/// <summary>
/// Atlas sprite names of the spells, indexed by spell id (0 is no spell): the round battle button
/// and the square town icon.
/// </summary>
public static class ProjectSettingsDbSpells
{
	public static readonly string[] spriteNormal =
	{
		"", "spell_heal", "spell_meteor", "spell_shield", "spell_freeze", "spell_cannon", "spell_entanglement", "spell_bombing"
	};

	public static readonly string[] spriteSquare =
	{
		"", "spell_heal_square", "spell_meteor_square", "spell_shield_square", "spell_freeze_square", "spell_cannon_square",
		"spell_entanglement_square", "spell_bombing_square"
	};
}
