/*
 * Holds building content: each building's grades, kept in a static registry by buildingId and
 * queried for the units, spells, resources and upgrade counts they unlock. Grade ids are 1-based,
 * so gradeId 1 maps to grades[0]. Fixed id tables map resource types to buildings and mark embassy
 * and unit buildings.
 */
using System.Collections.Generic;
using System;
namespace models.content.building
{
	public class BuildingModel
	{
		public int buildingId;
		public List<Grade> grades;
		
		/// <summary>
		/// Indexed by ResourceType value: value 0 gives building 2, and value 3 gives building 5.
		/// </summary>
		public static readonly int[] collectBuildingsIds = new int[]{2, 3, 4, 5};
		public static readonly HashSet<int> embassies = new HashSet<int>{12, 13, 14};
		public static readonly HashSet<int> unitBuildings = new HashSet<int>{7, 8, 9, 10};
		public static Dictionary<int, BuildingModel> buildings = new Dictionary<int, BuildingModel>();
		public void Save()
		{
			if (buildings.ContainsKey(buildingId)) buildings[buildingId] = this;
			else buildings.Add(buildingId, this);
		}
		public static BuildingModel GetById(int id)
		{
			return buildings[id];
		}
		public static BuildingModel GetByUnitId(int id)
		{
			// Scans every building's full unit list and returns the first match in dictionary
			// enumeration order, or null if no building unlocks the unit.
			foreach (KeyValuePair<int, BuildingModel> bm in buildings)
			{
				int[] ids = bm.Value.GetAllUnits();
				foreach (int id2 in ids)
				{
					if (id == id2) return bm.Value;
				}
			}
			return null;
		}
		public static int GetResourceBuildingId(ResourceType type)
		{
			// A value outside 0 to 3 throws IndexOutOfRangeException.
			return collectBuildingsIds[(int)type];
		}
		public static ResourceType? GetResourceTypeForBuildingId(int buildingId)
		{
			int index;
			// This is the inverse of GetResourceBuildingId: building 4 gives ResourceType 2, and
			// building 7 gives null.
			if ((index = Array.IndexOf(collectBuildingsIds, buildingId)) != -1)
			{
				return (ResourceType)index;
			}
			else
			{
				return null;
			}
		}
		public int[] GetUnitsOfGrade(int gradeId)
		{
			List<int> unlockedUnits = new List<int>();
			// A gradeId of 0 or past the last grade throws ArgumentOutOfRangeException; duplicates
			// are not removed.
			Grade grade = this.grades[gradeId - 1];
			if (grade.unlockUnit.HasValue) 
			{
				unlockedUnits.Add(grade.unlockUnit.Value);
			}
			if (grade.unlockUnit2.HasValue) 
			{
				unlockedUnits.Add(grade.unlockUnit2.Value);
			}
			if (grade.unlockUnit3.HasValue) 
			{
				unlockedUnits.Add(grade.unlockUnit3.Value);
			}
			return unlockedUnits.ToArray();
		}
		public int[] GetUnlockedUnitsUpToGrade(int gradeId)
		{
			List<int> unlockedUnits = new List<int>();
			//this building does not produce units
			if (buildingId == 12 || 
			    buildingId == 13 ||
			    buildingId == 14)
			{
				// Ids 12, 13 and 14 are the same as embassies, so those buildings yield an empty
				// array.
				return unlockedUnits.ToArray();
			}
			// Takes the first gradeId grades, stopping early at grades.Count, and keeps each unit
			// once in first-seen order.
			for (int i = 0; i < gradeId && i < grades.Count; i++)
			{
				Grade grade = grades[i];
				if (grade.unlockUnit.HasValue && !unlockedUnits.Contains(grade.unlockUnit.Value)) 
				{
					unlockedUnits.Add(grade.unlockUnit.Value);
				}
				if (grade.unlockUnit2.HasValue && !unlockedUnits.Contains(grade.unlockUnit2.Value)) 
				{
					unlockedUnits.Add(grade.unlockUnit2.Value);
				}
				if (grade.unlockUnit3.HasValue && !unlockedUnits.Contains(grade.unlockUnit3.Value))
				{
					unlockedUnits.Add(grade.unlockUnit3.Value);
				}
			}
			return unlockedUnits.ToArray();
		}
		public int[] GetAllUnits()
		{
			List<int> allUnits = new List<int>();
			for (int i = 0; i < grades.Count; i++)
			{
				Grade grade = grades[i];
				if (grade.unlockUnit.HasValue && !allUnits.Contains(grade.unlockUnit.Value)) 
				{
					allUnits.Add(grade.unlockUnit.Value);
				}
				if (grade.unlockUnit2.HasValue && !allUnits.Contains(grade.unlockUnit2.Value)) 
				{
					allUnits.Add(grade.unlockUnit2.Value);
				}
				if (grade.unlockUnit3.HasValue && !allUnits.Contains(grade.unlockUnit3.Value))
				{
					allUnits.Add(grade.unlockUnit3.Value);
				}
			}
			return allUnits.ToArray();
		}
		public int GetUpgradeCount(int startingGrade, int castleGrade, int playerLevel)
		{
			// startingGrade is 1-based; the loop runs from it to the last grade inclusive.
			if (startingGrade < 1)
			{
				return 0;
			}
			int count = 0;
			for (int i = startingGrade - 1; i < this.grades.Count; ++i)
			{
				// Building 1 is checked against playerLevel and requiredLevel, and every other
				// building against castleGrade and requiredCastleLevel; a grade with no
				// requirement set is not counted.
				if (this.buildingId == 1)
				{
					if (this.grades[i].requiredLevel.HasValue && 
					    playerLevel >= this.grades[i].requiredLevel.Value)
					{
						count++;
					}
				}
				else if (this.grades[i].requiredCastleLevel.HasValue && 
				         castleGrade >= this.grades[i].requiredCastleLevel.Value)
				{
					count++;
				}
			}
			// Subtracts one for the starting grade itself: startingGrade 2, castleGrade 3 and
			// requirements 1, 2, 3, 4 on grades 2 to 5 count 3 and return 2; no match returns -1.
			return count - 1;
		}
		public HashSet<int> GetUnlockedSpellsUpToGrade(int gradeId)
		{
			HashSet<int> unlockedSpells = new HashSet<int>();
			
			// The HashSet drops repeated spells, and the break skips grades past the end.
			for (int i = 0; i < gradeId; i++)
			{
				if (this.grades.Count <= i) break;
				Grade grade = this.grades[i];
				if (grade.unlockSpell.HasValue) 
				{
					unlockedSpells.Add(grade.unlockSpell.Value);
				}
			}
			return unlockedSpells;
		}
		public int[] GetAllSpells()
		{
			List<int> allSpells = new List<int>();
			for (int i = 0; i < grades.Count; i++)
			{
				Grade grade = grades[i];
				if (grade.unlockSpell.HasValue) 
				{
					allSpells.Add(grade.unlockSpell.Value);
				}
			}
			return allSpells.ToArray();
		}
		public int GetResourceForGrade(int gradeId)
		{
			Grade grade = grades[gradeId-1];
			// Throws InvalidOperationException if the grade has no resourceTick; GetLimitForGrade
			// does the same for resourceLimit.
			return grade.resourceTick.Value;
		}
		public int GetLimitForGrade(int gradeId)
		{
			Grade grade = grades[gradeId-1];
			return grade.resourceLimit.Value;
		}
	}
	/// <summary>
	/// One grade of a building; each nullable field is null when that grade does not set it.
	/// </summary>
	public class Grade
	{
		public int? unlockUnit;
		public int? unlockUnit2;
		public int? unlockUnit3;
		public int? unlockSpell;
		public int? upgradeWoodPrice;
		public int? upgradeStonePrice;
		public int? upgradeTime;
		public int? resourceTick;
		public int? resourceLimit;
		public int? requiredLevel;
		public int? requiredCastleLevel;
		public int? requiredCampaignId;
		public int? economicsLevel;
		public int? wavesCount;
		public int? wavesDelay;
		public int? nexusHealth;
		public int? towersCount;
		public int? barriersCount;
		public int? towersBlockX;
		public int? pvpChangePrice;
		public int? unitQueueTotalUnits;
	}
}
