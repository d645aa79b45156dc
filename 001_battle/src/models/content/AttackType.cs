/*
 * Attack kinds; Any is 0, so an unset field defaults to it.
 */
namespace models.content
{
	public enum AttackType
	{
		Any = 0,
		Target = 1,
		Area = 2
	}
}
