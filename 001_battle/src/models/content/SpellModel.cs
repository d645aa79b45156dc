/*
 * Holds the content data for one spell (prices, cooldown and delay, area and target repeats, power
 * values, radius, and per-rank values with their prices and level gates) and keeps every saved
 * instance in a static dictionary keyed by spellId. Save must run for an id before GetById asks
 * for it, and saving again with the same id replaces the earlier entry. RequiredSpellTowerGrade
 * finds which grade of building 6 unlocks this spell. CanBeUpgraded checks the player's level
 * against the rank level gates and records the level still needed.
 */
using System;
using System.Collections.Generic;
using models.content.building;
using models.user;

namespace models.content
{
	public class SpellModel
	{
		/// <summary>
		/// FireSpell is the free spell, SpellName.Cannon.
		/// </summary>
		public enum TypeId
		{
			FireSpell = SpellName.Cannon
		}

		public int spellId;
		public int goldPrice;
		public int crystalPrice;
		public int crystalBattlePrice;
		public int cooldown;
		public int delay;
		public int aoeRepetitions;
		public int aoeRepeatPeriod;
		public int targetRepetitions;
		public int targetRepeatPeriod;
		public int meleePower;
		public int rangePower;
		public int magicalPower;
		public int radius;
		public int rank1;
		public int rank2;
		public int rank3;
		public int rank1price;
		public int rank2price;
		public int rank3price;
		public int levelForRank1;
		public int levelForRank2;
		public int levelForRank3;

		/// <summary>
		/// Not filled from the content data: CanBeUpgraded writes it only when it returns 1, and it
		/// keeps its last value otherwise.
		/// </summary>
		[NonSerialized]
		public int requiredPlayerLevel;

		//-----------------------------------

		static Dictionary<int, SpellModel> spells = new Dictionary<int, SpellModel>();

		//-----------------------------------

		public void Save()
		{
			if(spells.ContainsKey(spellId))
				spells[spellId] = this;
			else
				spells.Add(spellId, this);
		}

		//---------------------------------

		public static SpellModel GetById(int id)
		{
			// Throws KeyNotFoundException when no spell with this id has been saved.
			return spells[id];
		}

		public int RequiredSpellTowerGrade
		{
			get
			{
				int witchHutId = 6;
				BuildingModel witchHut = BuildingModel.GetById(witchHutId);
				// Scans the grades in order and returns the 1-based position of the first one
				// whose unlockSpell equals this spellId; returns 0 when no grade unlocks the
				// spell.
				for (int i = 0; i < witchHut.grades.Count; i++)
				{
					Grade grade = witchHut.grades[i];
					if (grade.unlockSpell != null && grade.unlockSpell.Value == spellId)
						return i + 1;
				}

				return 0;
			}
		}

		/// <summary>
		/// Returns 2 when grade is 3 or more, 1 when the player's level is below the gate for the
		/// next rank, and 0 when the upgrade is allowed. Example: grade 1, levelForRank2 10, player
		/// level 8 gives 1 and sets requiredPlayerLevel to 10.
		/// </summary>
		public int CanBeUpgraded(int grade)
		{
			int playerLevel = UserModel.Instance.progress.level;

			// Slot 0 is a zero filler so that index grade + 1 reads the gate for the next rank;
			// grade 0 checks levelForRank1.
			int[] ranksLevelRequirements = new int[] { 0, levelForRank1, levelForRank2, levelForRank3 };

			if (grade >= 3)
				return 2;
			if (playerLevel < ranksLevelRequirements[grade + 1])
			{
				requiredPlayerLevel = ranksLevelRequirements[grade + 1];
				return 1;
			}
			return 0;
		}
	}
}
