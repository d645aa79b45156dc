/*
 * Attack distance kinds; Any is 0, so an unset field defaults to it.
 */
namespace models.content
{
	public enum AttackDistance
	{
		Any = 0,
		Melee = 1,
		Ranged = 2
	}
}
