/*
 * Holds achievement content rows in a static registry keyed by achievementId, filled by Save and
 * read by GetById and GetAll.
 */
using System.Collections.Generic;
namespace models.content
{
	public class AchievementModel
	{
		public enum TypeId
		{
			BuildSpelllTower1st = 7,
			BattleWin1st = 52,
			Defenses1st = models.user.MetricType.pvp_def
		}

		public int achievementId;
		public string googleId;
		public int achievementGroup;
		public int levelId;
		public int metricType;
		public int? metricIndex;
		public int metricValue;
		public int crystalReward;
		
		private static Dictionary<int, AchievementModel> achievements = new Dictionary<int, AchievementModel>();
		public void Save()
		{
			// A duplicate id replaces the earlier row.
			if (achievements.ContainsKey(achievementId)) achievements[achievementId] = this;
			else achievements.Add(achievementId, this);
		}
		public static AchievementModel GetById(int id)
		{
			// An unknown id throws KeyNotFoundException.
			return achievements[id];
		}
		public static ICollection<AchievementModel> GetAll()
		{
			// This is a live view, so later Saves show up in it.
			return achievements.Values;
		}
	}
}
