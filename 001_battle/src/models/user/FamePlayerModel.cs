/*
 * Holds one player's name, rating, position and reward as plain fields.
 */
namespace models.user
{
	public class FamePlayerModel
	{
		public string name;
		public int rating;
		public int position;
		public int reward;
	}
}
