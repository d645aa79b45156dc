/*
 * Builds the reward summary for one campaign mission. The id constructor compares the id with the
 * player's nextCampaignId. Ids below it get three stars and zero rewards. Any other id gets 0
 * stars and the rewards from that level's LevelModel.
 */
using models.content.level;

namespace models.user
{
	public class MissionInfo
	{
		public int id;
		public int starsCount;
		public int gold;
		public int food;
		public int wood;
		public int stone;
		public int crystal;
		public int exp;
		
		public MissionInfo ()
		{
		}
		
		public MissionInfo (int id) 
		{
			this.id = id;
			
			// E.g. with nextCampaignId 4, mission 3 gets 3 stars and no rewards, and mission 4
			// gets its LevelModel rewards.
			int claimedLevelsCount = UserModel.Instance.progress.nextCampaignId;
			if (id < claimedLevelsCount) 
			{
				this.starsCount = 3;
				this.gold = this.food = this.wood = this.stone = this.crystal = this.exp = 0;
			} 
			else 
			{
				LevelModel model = LevelModel.GetById(id);
				this.starsCount = 0;
				this.gold = model.goldReward;
				this.food = model.foodReward;
				this.wood = model.woodReward;
				this.stone = model.stoneReward;
				this.crystal = model.crystalReward;
				this.exp = model.expReward;
			}
		}
	}
}
