/*
 * Holds an obstacle's position, size, id and angle for a level.
 */
namespace models.content.level
{
	public class Obstacle
	{
		public int x;
		public int y;
		public int width;
		public int height;
		public int id;
		public int angle;
	}
}
