/*
 * Holds a nexus position and health for a level.
 */
namespace models.content.level
{
	public class Nexus
	{
		public int x;
		public int y;
		public int health;
	}
}
