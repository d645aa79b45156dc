/*
 * Player experience, level, next campaign id and claimed achievement ids; level and campaign id
 * both start at 1.
 */
using System.Collections.Generic;

namespace models.user
{
	public class ProgressModel
	{
		public int exp;
		public int level = 1;
		public int nextCampaignId = 1;
		public List<int> claimedAchievements = new List<int>();
		
		public ProgressModel () 
		{
		}
	}
}
