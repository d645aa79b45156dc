namespace models.enums
{
	/// <summary>
	/// Spells whose first hit stops a non-tower target (SystemModificatorHealth2Target). The
	/// content's spells are models.content.SpellName (1 to 5); none of them is one of these.
	/// </summary>
	public enum SpellIdEnum
	{
		ENTANGLEMENT = 6,
		BOMBING
	}
}
