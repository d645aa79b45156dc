/*
 * Stores one unit type the player owns: a count, a grade from the server, and three stat upgrade
 * records. Everything else is derived from the stat grades combined with UnitModel content. Towers
 * differ from other units: they cap at level 7 instead of 10, leave speed out of the level, and
 * pay reset costs in stone and wood rather than gold. Computed members are marked JsonIgnore, and
 * the two NonSerialized fields are filled only as a side effect of reading CanBeTrained.
 */
using JsonFx.Json;
using models.content;
using System;
using UnityEngine;
using models.content;


namespace models.user.building {
	public class UnitSlot {

		public int id;
		public int count;
		/// <summary>
		/// Star grade of the unit as the server sends it; the train and tower upgrade replies set it.
		/// </summary>
		public int grade;

		/// <summary>
		/// canNotBeTrainedReason codes, as UnitModel.CanBeTrainedAtGrade returns them.
		/// </summary>
		public static class CanNotBeFinishedReason {
			public const int HireBuildingIsUpgraded = 4;
			public const int AnotherUpgradeInProgress = 5;
		}
		
		/// <summary>
		/// Meaningful only after CanBeTrained has been read; a zero reason means trainable.
		/// </summary>
		[NonSerialized, JsonIgnore]
		public int canNotBeTrainedReason;
		[NonSerialized, JsonIgnore]
		public int requiredLevel;


		/// <summary>
		/// Index 0 is health, 1 attack and 2 speed, as the grade properties below map them. The
		/// constructor fills each position with a fresh UnitSlotStat.
		/// </summary>
		public UnitSlotStat[] stats = new UnitSlotStat[3];

		public UnitSlot() {
			for (int i = 0; i < stats.Length; ++i) {
				stats[i] = new UnitSlotStat();
			}
		}


		public UnitSlot(int id) : this() {
			this.id = id;
		}
		
		[JsonIgnore]
		public int healthGrade {
			get {
				return stats[0].grade;
			}
			set {
				stats[0].grade = value;
			}
		}

		[JsonIgnore]
		public int attackGrade {
			get {
				return stats[1].grade;
			}
			set {
				stats[1].grade = value;
			}
		}

		[JsonIgnore]
		public int speedGrade {
			get {
				return stats[2].grade;
			}
			set {
				stats[2].grade = value;
			}
		}

		/// <summary>
		/// Stat values go into the clone's own UnitSlotStat objects, so editing one slot's stats
		/// never changes the other.
		/// </summary>
		public UnitSlot Clone() {
			UnitSlot unitSlot = new UnitSlot();
			unitSlot.id = id;
			for (int i = 0; i < stats.Length; ++i) {
				unitSlot.stats[i].grade = stats[i].grade;
				unitSlot.stats[i].upgradeEndTime = stats[i].upgradeEndTime;
			}
			unitSlot.count = count;
			return unitSlot;
		}
		
		public bool IsUnlocked {
			get {
				// Checks against the shared UserModel's unlocks, not against whichever model holds
				// this slot.
				foreach (int unitId in UserModel.Instance.GetUnlockedUnits()) {
					if (this.id == unitId) {
						return true;
					}
				}
				return false;
			}
		}
		
		[JsonIgnore]
		public bool CanBeTrained {
			get {
				models.content.UnitModel unit = models.content.UnitModel.GetById(this.id);
				// Gets the reason for the current level and the required level from content, and
				// stores both on this slot.
				canNotBeTrainedReason = unit.CanBeTrainedAtGrade(this.CurrentLevel);
				requiredLevel = unit.requiredLevel;
				return 0 == canNotBeTrainedReason;
			}
		}
		
		[JsonIgnore]
		public int AvailableUpgradeCount {
			get {
				if (!IsUnlocked) {
					return 0;
				}
				
				bool isTower = UnitModel.idToType[id] == UnitType.Tower;
				int availableUpgrades = 0;
				if (isTower) {
					// Upgrades left before the cap: a non-tower with grades 2, 3 and 1 is level 7
					// and has 3 left. Locked units report 0.
					availableUpgrades = 7 - this.CurrentLevel;
				} else {
					availableUpgrades = 10 - this.CurrentLevel;
				}
				return availableUpgrades;
			}
		}

		[JsonIgnore]
		public int CurrentUpgradingStat {
			get {
				for (int i = 0; i < stats.Length; ++i) {
					// Returns 1 to 3 for the first stat with an upgrade end time, or 0 when none
					// is running.
					if (stats[i].upgradeEndTime != null) {
						return i + 1;
					}
				}
				return 0;
			}
		}

		[JsonIgnore]
		public long? StatUpgradeEndTime {
			get {
				for (int i = 0; i < stats.Length; ++i) {
					if (stats[i].upgradeEndTime != null) {
						return stats[i].upgradeEndTime;
					}
				}
				return null;
			}
		}
		
		[JsonIgnore]
		public int CurrentLevel {
			get {
				try {
					bool isTower = UnitModel.idToType[id] == UnitType.Tower;
					// Level starts at 1 and adds each grade: health 2 and attack 3 give 6 for a
					// tower, and non-towers add speed too.
					int level = 1 + healthGrade + attackGrade;
					if (!isTower) {
						level += speedGrade;
					}
					return level;
				} catch {
					string args = "id: " + id + "; stats: " + JsonWriter.Serialize(stats);
					Debug.LogError(args);
					throw new CurrentLevelException(args);
				}
			}
		}
		
		[JsonIgnore]
		public bool IsMaxLevel {
			get {
				bool isTower = UnitModel.idToType[id] == UnitType.Tower;
				if (isTower) {
					return this.CurrentLevel >= 7;
				} else {
					return this.CurrentLevel >= 10;
				}
			}
		}
		
		[JsonIgnore]
		public int ResetStatsCostGold {
			get {
				bool isTower = UnitModel.idToType[id] == UnitType.Tower;
				if (isTower) {
					return 0;
				}
				models.content.UnitModel unit = models.content.UnitModel.GetById(this.id);
				int totalPrice = 0;
				// Sums the gold prices from index 1 up to level minus 1 and charges a third,
				// rounded down. Level 4 with prices 100, 200 and 300 costs 200; towers cost no
				// gold.
				for (int i = 1; i < this.CurrentLevel; ++i) {
					totalPrice += unit.RankPricesGold[i];
				}
				return (int)Math.Floor(totalPrice / 3.0f);
			}
		}
		
		[JsonIgnore]
		public int ResetStatsCostStone {
			get {
				bool isTower = UnitModel.idToType[id] == UnitType.Tower;
				// Applies to towers only, using the same one-third sum over stone prices; wood
				// below follows the same rule.
				if (!isTower) {
					return 0;
				}
				models.content.UnitModel unit = models.content.UnitModel.GetById(this.id);
				int totalPrice = 0;
				for (int i = 1; i < this.CurrentLevel; ++i) {
					totalPrice += unit.RankTowerPricesStone[i];
				}
				return (int)Math.Floor(totalPrice / 3.0f);
			}
		}
		
		[JsonIgnore]
		public int ResetStatsCostWood {
			get {
				bool isTower = UnitModel.idToType[id] == UnitType.Tower;
				if (!isTower) {
					return 0;
				}
				models.content.UnitModel unit = models.content.UnitModel.GetById(this.id);
				int totalPrice = 0;
				for (int i = 1; i < this.CurrentLevel; ++i) {
					totalPrice += unit.RankTowerPricesWood[i];
				}
				return (int)Math.Floor(totalPrice / 3.0f);
			}
		}
		
		/// <summary>
		/// Each combat value pairs one stat grade with content: health uses the health grade, the
		/// three powers use the attack grade, and movement uses the speed grade.
		/// </summary>
		[JsonIgnore]
		public int Health {
			get {
				models.content.UnitModel unit = models.content.UnitModel.GetById(this.id);
				return unit.GetHealth(this.healthGrade);
			}
		}
		
		[JsonIgnore]
		public int MeleePower {
			get {
				models.content.UnitModel unit = models.content.UnitModel.GetById(this.id);
				return unit.GetMeleePower(this.attackGrade);
			}
		}
		
		[JsonIgnore]
		public int RangePower {
			get {
				models.content.UnitModel unit = models.content.UnitModel.GetById(this.id);
				return unit.GetRangePower(this.attackGrade);
			}
		}
		
		[JsonIgnore]
		public int MagicalPower {
			get {
				models.content.UnitModel unit = models.content.UnitModel.GetById(this.id);
				return unit.GetMagicalPower(this.attackGrade);
			}
		}
		
		[JsonIgnore]
		public int MovementRate {
			get {
				models.content.UnitModel unit = models.content.UnitModel.GetById(this.id);
				return unit.GetMovementPeriod(this.speedGrade);
			}
		}
	}

	public class UnitSlotStat {
		public int grade;
		/// <summary>
		/// Null while no upgrade of this stat is running.
		/// </summary>
		public long? upgradeEndTime;
	}
}
