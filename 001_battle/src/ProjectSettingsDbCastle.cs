using System.Collections.Generic;
using models.content.building;

/// <summary>
/// What the castle's grade gives: the crystals of the daily PvE and PvP quests, by castle grade,
/// and the buildings each castle grade unlocks.
/// </summary>
public static class ProjectSettingsDbCastle
{
	public class Unlock
	{
		public int[] buildingIDs;
	}

	public static readonly int[] dailyPVEReward = { 0, 5, 5, 10, 10, 15, 15, 20, 20, 25, 25, 30, 30, 35, 35, 40 };
	public static readonly int[] dailyPVPReward = { 0, 10, 10, 15, 15, 20, 20, 25, 25, 30, 30, 35, 35, 40, 40, 50 };

	/// <summary>
	/// unlocks[castleGrade] lists the buildings (castle left out) with a grade that requires
	/// exactly that castle grade, in building id order. Read from the content on each use.
	/// </summary>
	public static Unlock[] unlocks
	{
		get
		{
			int castleGrades = BuildingModel.GetById((int)BuildingName.Castle).grades.Count;
			var lists = new List<int>[castleGrades + 1];
			for (int i = 0; i < lists.Length; i++)
			{
				lists[i] = new List<int>();
			}
			var ids = new List<int>(BuildingModel.buildings.Keys);
			ids.Sort();
			foreach (int id in ids)
			{
				if (id == (int)BuildingName.Castle)
				{
					continue;
				}
				foreach (Grade grade in BuildingModel.GetById(id).grades)
				{
					int level = grade.requiredCastleLevel ?? 0;
					if (level >= 0 && level <= castleGrades && !lists[level].Contains(id))
					{
						lists[level].Add(id);
					}
				}
			}
			var result = new Unlock[lists.Length];
			for (int i = 0; i < lists.Length; i++)
			{
				result[i] = new Unlock { buildingIDs = lists[i].ToArray() };
			}
			return result;
		}
	}
}
