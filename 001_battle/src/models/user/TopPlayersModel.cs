/*
 * Plain data record for one leaderboard row: name, rating, win counts and rank.
 */
namespace models.user
{
	public class TopPlayersModel
	{
		public string name;
		public int rating;
		public int pvpWon;
		public int defWin;
		public int rank;
	}
}
