/*
 * Holds one level's content, such as nexuses, units, towers, obstacles, sequence and rewards, in a
 * static registry keyed by levelId that Save fills and GetById reads.
 */
using System.Collections.Generic;
namespace models.content.level
{
	public class LevelModel
	{
		public int levelId;
		public bool tutorial;
		public int mapX;
		public int mapY;
		public int sceneId;
		public int? nextLevel;
		public int expReward;
		public int goldReward;
		public int foodReward;
		public int stoneReward;
		public int woodReward;
		public int crystalReward;
		public Nexus playerNexus;
		public Nexus enemyNexus;
		/// <summary>
		/// These lists start empty rather than null.
		/// </summary>
		public List<Unit> initUnits = new List<Unit>();
		public List<Unit> towers = new List<Unit>();
		public List<Obstacle> obstacles = new List<Obstacle>();
		public List<SequenceFrame> sequence = new List<SequenceFrame>();
		public int? playerBallistaId;
		public int? enemyBallistaId;
		public bool replayable;
		public List<UnitGrade> grades = new List<UnitGrade>();
		
		private static Dictionary<int, LevelModel> levels = new Dictionary<int, LevelModel>();
		public void Save()
		{
			// A repeated levelId replaces the earlier level; GetById throws KeyNotFoundException
			// for an unknown id.
			if (levels.ContainsKey(levelId)) levels[levelId] = this;
			else levels.Add(levelId, this);
		}
		public static LevelModel GetById(int id)
		{
			return levels[id];
		}
	}
}
