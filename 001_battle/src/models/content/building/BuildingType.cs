/*
 * Building kinds; Normal is 0, so an unset field defaults to it.
 */
namespace models.content.building
{
	public enum BuildingType
	{
		Normal = 0,
		Resource = 1
	}
}
