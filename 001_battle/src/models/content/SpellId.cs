namespace models.content
{
	/// <summary>
	/// Spell ids as the tutorial names them. second_chance is the free spell, id 5, the one cast
	/// from the "Free Spell" button.
	/// </summary>
	public enum SpellId
	{
		second_chance = 5
	}
}
