/*
 * Plain data record of a tournament result: league, position, rating, reward and season end time.
 */
namespace models.user
{
	public class TournamentHistoryEntryModel
	{
		public int league;
		public int position;
		public int rating;
		public int reward;
		public long seasonEndTime;
	}
}
