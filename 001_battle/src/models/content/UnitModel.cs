/*
 * Describes one unit or tower kind: base stats, attack and projectile timings, animation tuning,
 * and per-rank upgrade prices and times. Static tables indexed by unit id give each kind's type,
 * favoured enemy, attack distance and attack type. Instances go into a static dictionary through
 * Save and come back through GetById. Grade-based getters scale the base stats by the Ranks table
 * for the unit's type and divide by STAT_SCALE, while movement subtracts cumulative speed boosts.
 * Unlock and tier lookups go through the building that BuildingModel.GetByUnitId returns for the
 * unit, and CanBeTrainedAtGrade reads the player's slot for that building from UserModel.
 */
using System;
using System.Collections.Generic;
using models.content.building;
using models.user;
using models.user.building;

namespace models.content
{
	public class UnitModel
	{
		public const int LAST_GRADE = 5;
		public const int STAT_SCALE = 10;
		/// <summary>
		/// Amount removed from the movement period at each grade, summed from grade 0 up to the
		/// given grade by GetMovementPeriod; the six entries cover grades 0 to 5.
		/// </summary>
		public static readonly int[] speed_boosts_per_grade = { 0, 7, 7, 4, 4, 3 };

		/// <summary>
		/// Indexed directly by unitId, with 41 entries covering ids 0 to 40; entry 0 is Any and ids
		/// 10 to 21 are towers. The three tables below use the same index, so a new unit id needs
		/// an entry in all four, or the getters that read them throw IndexOutOfRangeException.
		/// </summary>
		public static readonly UnitType[] idToType = new UnitType[]{
			UnitType.Any,
			UnitType.Warrior, UnitType.Warrior, UnitType.Warrior,
			UnitType.Archer, UnitType.Archer, UnitType.Archer,
			UnitType.Mage, UnitType.Mage, UnitType.Mage,

			UnitType.Tower, UnitType.Tower, UnitType.Tower, UnitType.Tower, UnitType.Tower, UnitType.Tower, 
			UnitType.Tower, UnitType.Tower, UnitType.Tower, UnitType.Tower, UnitType.Tower, UnitType.Tower,
			UnitType.Warrior, UnitType.Warrior, UnitType.Warrior, 
			UnitType.Archer, UnitType.Archer,
			UnitType.Mage, UnitType.Mage,
			UnitType.Warrior, UnitType.Warrior,
			UnitType.Archer, UnitType.Archer,
			UnitType.Mage, UnitType.Mage,
			UnitType.Warrior, UnitType.Archer, UnitType.Mage,
			UnitType.Warrior, UnitType.Archer, UnitType.Mage
		};

		/// <summary>
		/// Parallel to idToType, entry for entry.
		/// </summary>
		public static readonly UnitType[] idToFavouredEnemy = new UnitType[]{
			UnitType.Any,
			UnitType.Archer, UnitType.Archer, UnitType.Archer,
			UnitType.Mage, UnitType.Mage, UnitType.Mage,
			UnitType.Warrior, UnitType.Warrior, UnitType.Warrior,

			UnitType.Warrior, UnitType.Mage, UnitType.Archer, UnitType.Warrior, UnitType.Mage, UnitType.Archer, 
			UnitType.Warrior, UnitType.Mage, UnitType.Archer, UnitType.Warrior, UnitType.Mage, UnitType.Archer,
			UnitType.Any, UnitType.Archer, UnitType.Archer, UnitType.Mage, UnitType.Mage,
			UnitType.Warrior, UnitType.Warrior,
			UnitType.Archer, UnitType.Archer,
			UnitType.Mage, UnitType.Mage,
			UnitType.Warrior, UnitType.Warrior,
			UnitType.Archer, UnitType.Mage, UnitType.Warrior,
			UnitType.Archer, UnitType.Mage, UnitType.Warrior
		};

		public static readonly AttackDistance[] idToAttackDistance = new AttackDistance[]{
			AttackDistance.Any,
			AttackDistance.Melee, AttackDistance.Melee, AttackDistance.Melee,
			AttackDistance.Ranged, AttackDistance.Ranged, AttackDistance.Ranged,
			AttackDistance.Ranged, AttackDistance.Ranged, AttackDistance.Ranged,

			AttackDistance.Melee, AttackDistance.Ranged, AttackDistance.Ranged, AttackDistance.Melee, AttackDistance.Ranged, AttackDistance.Ranged,
			AttackDistance.Melee, AttackDistance.Ranged, AttackDistance.Ranged, AttackDistance.Melee, AttackDistance.Ranged, AttackDistance.Ranged,
			AttackDistance.Any, AttackDistance.Melee, AttackDistance.Melee, AttackDistance.Ranged, AttackDistance.Ranged,
			AttackDistance.Ranged, AttackDistance.Ranged,
			AttackDistance.Melee, AttackDistance.Melee,
			AttackDistance.Ranged, AttackDistance.Ranged,
			AttackDistance.Ranged, AttackDistance.Ranged,
			AttackDistance.Melee, AttackDistance.Ranged, AttackDistance.Ranged,
			AttackDistance.Melee, AttackDistance.Ranged, AttackDistance.Ranged
		};

		public static readonly AttackType[] idToAttackType = new AttackType[]{
			AttackType.Any,
			AttackType.Target, AttackType.Target, AttackType.Target,
			AttackType.Target, AttackType.Target, AttackType.Target,
			AttackType.Area, AttackType.Area, AttackType.Area,

			AttackType.Area, AttackType.Target, AttackType.Area, AttackType.Area, AttackType.Target, AttackType.Area,
			AttackType.Area, AttackType.Target, AttackType.Area, AttackType.Area, AttackType.Target, AttackType.Area,
			AttackType.Any, AttackType.Target, AttackType.Target, AttackType.Target, AttackType.Target,
			AttackType.Area, AttackType.Area,
			AttackType.Target, AttackType.Target,
			AttackType.Target, AttackType.Target,
			AttackType.Area, AttackType.Area,
			AttackType.Target, AttackType.Target, AttackType.Area,
			AttackType.Target, AttackType.Target, AttackType.Area
		};

		/// <summary>
		/// Unit ids of the first tier of each human unit type.
		/// </summary>
		public enum TypeId
		{
			/// <summary>
			/// Each value is the unit id of the first tier of that line: ids 1, 4 and 7 in idToType
			/// are Warrior, Archer and Mage.
			/// </summary>
			Warrior = 1,
			Archer = 4,
			Mage = 7
		}

		public int unitId;
		public int? battleGoldPrice;
		public int? battleFoodPrice;
		public int? battleWoodPrice;
		public int? battleStonePrice;
		public int? productionTime;//sets how often units will spawn
		public int spawnPrice;
		public int health;
		public int movementRate;//sets the time between movement frames
		public int sensorRadiusFar;
		public int sensorRadiusNear;
		public int meleePower;
		public int rangePower;
		public int magicalPower;
		public int meleeReceptivity;
		public int rangeReceptivity;
		public int magicalReceptivity;

		public int meleeDistance;
		public int meleePeriod;
		public int meleeDelay;
		public int rangeDistance;
		public int rangePeriod;
		public int rangeDelay;
		public int launchProjectileDelay;
		public int projectileFlightPeriod;
		public int aoeDelay;
		public int aoeRadius;
		public int aoeRepetitions;
		public int aoeRepeatPeriod;
		public int targetRepetitions;
		public int targetRepeatPeriod;

		public int animationSpeedPercentMelee;
		public int animationSpeedPercentRange;
		public int animationSpeedPercentMovementMin;
		public int animationSpeedPercentMovementMax;
		public int movementBlendingPercentMin;
		public int movementBlendingPercentMax;

		public int rank1price;
		public int rank2price;
		public int rank3price;
		public int rank4price;
		public int rank5price;
		public int rank6price;
		public int rank7price;
		public int rank8price;
		public int rank9price;
		public int rank1priceWood;
		public int rank2priceWood;
		public int rank3priceWood;
		public int rank4priceWood;
		public int rank5priceWood;
		public int rank6priceWood;
		public int rank1priceStone;
		public int rank2priceStone;
		public int rank3priceStone;
		public int rank4priceStone;
		public int rank5priceStone;
		public int rank6priceStone;
		public int hire1price;
		public int hire2price;
		public int hire3price;
		public int hire4price;
		public int hire5price;
		public int hire6price;
		public int hire7price;
		public int hire8price;
		public int hire9price;

		public int rank1time;
		public int rank2time;
		public int rank3time;
		public int rank4time;
		public int rank5time;
		public int rank6time;
		public int rank7time;
		public int rank8time;
		public int rank9time;

		/// <summary>
		/// Stat multipliers in tenths, indexed by grade and divided by STAT_SCALE, so 15 means 1.5
		/// times the base value; towers use the steeper table.
		/// </summary>
		public static readonly int[] unitsRanks = { 10, 15, 20, 25, 30, 35 };
		public static readonly int[] towersRanks = { 10, 20, 40, 80, 120, 120 };
		public static readonly int[] workshopRequiredGrade = { 1, 2, 2, 3, 3, 4, 4 };

		[NonSerialized]
		public int requiredLevel;

		//-----------------------------------

		static Dictionary<int, UnitModel> units = new Dictionary<int, UnitModel>();

		//-----------------------------------

		public void Save()
		{
			// Saving an id that is already present replaces the stored model, so the last save
			// wins.
			if (units.ContainsKey(unitId))
				units[unitId] = this;
			else
				units.Add(unitId, this);
		}

		//---------------------------------

		public static UnitModel GetById(int id)
		{
			// Throws KeyNotFoundException when the id was never saved.
			return units[id];
		}

		/// <summary>
		/// Looks through the building's grades in order and checks all three unlock slots of each.
		/// It returns the 1-based position of the first grade that names this unitId, or 0 if none
		/// does. GetByUnitId must return a building here, because the result is used without a null
		/// check.
		/// </summary>
		public int UnlockingGrade
		{
			get
			{
				BuildingModel layer = BuildingModel.GetByUnitId(unitId);
				for (int i = 0; i < layer.grades.Count; i++)
				{
					Grade grade = layer.grades[i];
					if (grade.unlockUnit != null && grade.unlockUnit.Value == unitId)
						return i + 1;

					if (grade.unlockUnit2 != null && grade.unlockUnit2.Value == unitId)
						return i + 1;

					if (grade.unlockUnit3 != null && grade.unlockUnit3.Value == unitId)
						return i + 1;
				}

				return 0;
			}
		}

		public string StringType
		{
			get
			{
				return idToType[unitId].ToString();
			}
		}

		/// <summary>
		/// Returns the smallest grade count g, starting at 1, for which
		/// GetUnlockedUnitsUpToGrade(g) contains this unitId. Unlike the grade lookups above, it
		/// returns 0 when GetByUnitId yields null as well as when no grade matches.
		/// </summary>
		public int Tier
		{
			get
			{
				BuildingModel workshopModel = BuildingModel.GetByUnitId(unitId);
				if (workshopModel != null)
				{
					for (int i = 0; i < workshopModel.grades.Count; i++)
					{
						if (Array.IndexOf(workshopModel.GetUnlockedUnitsUpToGrade(i + 1), unitId) >= 0)
						{
							return i + 1;
						}
					}
				}

				return 0;
			}
		}

		/// <summary>
		/// Returns 2 when grade has reached the cap (7 for towers, 10 for other units), 4 while the
		/// player's building is upgrading, 5 while its inner upgrade runs, and 0 otherwise. The cap
		/// is checked first, so a tower at grade 7 returns 2 even during an upgrade.
		/// </summary>
		public int CanBeTrainedAtGrade(int grade)
		{
			bool isTower = idToType[unitId] == UnitType.Tower;
			int lastGrade = isTower ? 7 : 10;
			if (grade >= lastGrade)
				return 2;

			BuildingSlot workshop = UserModel.Instance.GetBuildingWithId(BuildingModel.GetByUnitId(unitId).buildingId);

			if (workshop.IsBuildingUpgrading)
				return 4;
			if (workshop.IsInnerUpgrading)
				return 5;
			return 0;
		}

		/// <summary>
		/// Uses the same scan as UnlockingGrade and gives the same result for every unit.
		/// </summary>
		public int RequiredBuildingGrade
		{
			get
			{
				BuildingModel layer = BuildingModel.GetByUnitId(unitId);
				for (int i = 0; i < layer.grades.Count; i++)
				{
					Grade grade = layer.grades[i];
					if (grade.unlockUnit != null && grade.unlockUnit.Value == unitId)
						return i + 1;

					if (grade.unlockUnit2 != null && grade.unlockUnit2.Value == unitId)
						return i + 1;

					if (grade.unlockUnit3 != null && grade.unlockUnit3.Value == unitId)
						return i + 1;
				}

				return 0;
			}
		}

		/// <summary>
		/// Picks the multiplier table from idToType; every grade-scaled stat getter goes through
		/// this.
		/// </summary>
		public int[] Ranks
		{
			get
			{
				if (idToType[unitId] == UnitType.Tower)
					return towersRanks;
				else
					return unitsRanks;
			}
		}

		public int[] RankPricesGold
		{
			get
			{
				// Slot 0 is zero so that array index equals rank number; each read builds a new
				// array, and writing to it does not change the model.
				return new int[]{0, rank1price,
								rank2price,
								rank3price,
								rank4price,
								rank5price,
								rank6price,
								rank7price,
								rank8price,
								rank9price
				};
			}
		}

		public int[] RankTowerPricesWood
		{
			get
			{
				// Only six wood ranks exist, so this array is shorter than the gold and hire
				// arrays.
				return new int[]{0, rank1priceWood,
								rank2priceWood,
								rank3priceWood,
								rank4priceWood,
								rank5priceWood,
								rank6priceWood
				};
			}
		}

		public int[] RankTowerPricesStone
		{
			get
			{
				return new int[]{0, rank1priceStone,
								rank2priceStone,
								rank3priceStone,
								rank4priceStone,
								rank5priceStone,
								rank6priceStone
				};
			}
		}

		public int[] HirePrices
		{
			get
			{
				return new int[]{0, hire1price,
								hire2price,
								hire3price,
								hire4price,
								hire5price,
								hire6price,
								hire7price,
								hire8price,
								hire9price
				};
			}
		}

		public int[] RanksTimes
		{
			get
			{
				return new int[]{0, rank1time,
								rank2time,
								rank3time,
								rank4time,
								rank5time,
								rank6time,
								rank7time,
								rank8time,
								rank9time
				};
			}
		}

		public int GetHealth(int grade)
		{
			// Integer math truncates. Example: a non-tower with health 200 at grade 1 gives 200 *
			// 15 / 10 = 300. A grade above 5 throws, because Ranks has six entries.
			return health * Ranks[grade] / STAT_SCALE;
		}

		public int GetMeleePower(int grade)
		{
			return meleePower * Ranks[grade] / STAT_SCALE;
		}

		public int GetRangePower(int grade)
		{
			return rangePower * Ranks[grade] / STAT_SCALE;
		}

		public int GetMagicalPower(int grade)
		{
			return magicalPower * Ranks[grade] / STAT_SCALE;
		}

		public int GetMovementPeriod(int grade)
		{
			int speedBoost = 0;
			// Sums the boosts from grade 0 through grade inclusive. Example: movementRate 60 at
			// grade 2 gives 60 - (0 + 7 + 7) = 46.
			for (int i = 0; i <= grade; i++)
				speedBoost += speed_boosts_per_grade[i];
			return movementRate - speedBoost;
		}

		/// <summary>
		/// Speed rises as the movement period falls: a period of 46 gives 150 - 46 = 104. Towers
		/// always report 0.
		/// </summary>
		public int GetSpeed(int grade)
		{
			bool isTower = idToType[unitId] == UnitType.Tower;
			if (isTower)
				return 0;
			return 150 - GetMovementPeriod(grade);
		}
	}
}
