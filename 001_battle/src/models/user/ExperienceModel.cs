/*
 * Holds per-level experience values and rewards in a static registry keyed by level; a repeated
 * level replaces the earlier one, and unknown levels throw.
 */
using System.Collections.Generic;
namespace models.user
{
	public class ExperienceModel
	{
		public int level;
		public int exp;
		public int pvpExp;
		public int goldReward;
		public int foodReward;
		public int stoneReward;
		public int woodReward;
		public int crystalReward;
		private static Dictionary<int, ExperienceModel> levels = new Dictionary<int, ExperienceModel>();
		public void Save()
		{
			if (levels.ContainsKey(level)) levels[level] = this;
			else levels.Add(level, this);
		}
		public static ExperienceModel GetById(int id)
		{
			return levels[id];
		}
	}
}
