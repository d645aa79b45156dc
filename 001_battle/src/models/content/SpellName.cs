/*
 * Spell names start at 1, so default(SpellName), which is 0, matches no member.
 */
namespace models.content
{
	public enum SpellName
	{
		Heal = 1,
		Meteor,
		Shield,
		Freeze,
		Cannon
	}
}
