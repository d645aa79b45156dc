/*
 * Plain data record that pairs an id with integer x and y coordinates.
 */
namespace models.content.level
{
	public class Unit
	{
		public int id;
		public int x;
		public int y;
	}
}
