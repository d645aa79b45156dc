/*
 * Holds the signed-in player's state in one shared UserModel, reached through Instance and
 * replaced wholesale by Reset. Lookup helpers find a spell, unit, building or mission slot by id
 * and append a fresh one when none exists, so plain reads can grow these lists. Unlocked units and
 * spells are derived from the buildings list, and hired counts combine that with the unit slots.
 * Static helpers order and time production queues by productionEndTime. Setting progress fires
 * level-up analytics, and the Twitter setters mirror non-null values into PlayerPrefs.
 */
using DevToDev;
using System.Collections.Generic;
using models.user.defense;
using models.user.spell;
using models.user.building;
using models.user.queue;
using UnityEngine;

namespace models.user {

	public class UserModel {

		/// <summary>
		/// Created when the class is first used. Reset swaps in a new object, and references taken
		/// before that keep pointing at the old one.
		/// </summary>
		private static UserModel instance = new UserModel();

		public List<SpellSlotModel> spells;
		private ProgressModel _progress;

		public WalletModel wallet;
		public List<BuildingSlot> buildings;
		public MetricsModel metrics;
		public List<UnitSlot> units;

		public List<EntityProduction> unitTrainQueue;
		public List<EntityProduction> spellProductionQueue;
		public List<MissionInfo> missionInfo;
		
		public DefenseModel defense2;
		/// <summary>
		/// Read-only view of defense2, which holds the actual value.
		/// </summary>
		public DefenseModel defense {
			get {
				return defense2;
			}
		}
		
		public string name;
		public long[] dailyPvp;
		public long dailyPve;
		
		public long dailyPvpReward;
		public long dailyPveReward;

		/// <summary>
		/// These three start at long.MaxValue until a real time is stored.
		/// </summary>
		public long lastPvE = long.MaxValue;
		public long lastPvP = long.MaxValue;
		public long lastFullSquadHire = long.MaxValue;

		
		/// <summary>
		/// Seeded for ids 1, 4 and 7 with long.MaxValue. Other ids have no entry, so an indexer
		/// read for them throws KeyNotFoundException.
		/// </summary>
		public Dictionary<int, long> unitsLastTimeInBattle = new Dictionary<int, long>() {
			{1, long.MaxValue},
			{4, long.MaxValue},
			{7, long.MaxValue},
		};

		/// <summary>
		/// Same scheme, for ids 1 to 4.
		/// </summary>
		public Dictionary<int, long> spellsLastCast = new Dictionary<int, long>() {
			{1, long.MaxValue},
			{2, long.MaxValue},
			{3, long.MaxValue},
			{4, long.MaxValue},
		};

		public bool tester;

		public int rating;
		public long defenseLogCheckTime;
		public long defenseDate;

		public bool newLevel;
		public bool newSpell;

		public bool questSpellTower;

		public long seasonEndTime;
		
		public int version;

		public long? fbUserId;
		public string fbAccessToken;
		public string googleUserId;
		private long? _twUserId = null;
		private string _twToken = null;
		private string _twTokenSecret = null;

		public static UserModel Instance {
			get {
				return instance;
			}
		}
		
		public static void Reset() {
			instance = new UserModel();
		}

		/// <summary>
		/// Leaves every collection and sub-model non-null; dailyPvp gets five entries.
		/// </summary>
		public UserModel() {
			spells = new List<SpellSlotModel>();
			_progress = new ProgressModel();
			wallet = new WalletModel();
			buildings = new List<BuildingSlot>();
			metrics = new MetricsModel();
			units = new List<UnitSlot>();
			unitTrainQueue = new List<EntityProduction>();
			spellProductionQueue = new List<EntityProduction>();
			missionInfo = new List<MissionInfo>();

			defense2 = new DefenseModel();
			
			name = string.Empty;
			dailyPvp = new long[5];
		}
		
		public ProgressModel progress {
			get {
				return _progress;
			}
			set {
				// Compares against the old level before _progress is replaced below. A change from
				// 3 to 4 sets newLevel, while 2 to 3 or 5 to 5 clears it, since every set
				// overwrites the flag.
				newLevel = _progress.level < value.level && value.level > 3;
				if (newLevel) {
					InsightCenter.Funzay.SetPlayerLevel(value.level);
					// For testers, the DevToDev report with the wallet snapshot and the Facebook
					// app event are skipped, but SetPlayerLevel still runs.
					if (!tester) {
						var ev = new Dictionary<string, int>();
						ev.Add("gold", wallet.gold);
						ev.Add("food", wallet.food);
						ev.Add("wood", wallet.wood);
						ev.Add("stone",wallet.stone);  
						ev.Add("crystals",wallet.crystal);
						DevToDevSDK.Level(value.level,ev);

						#region FB_EVENT_LEVEL_ACHIEVED
						FB.AppEvents.LogEvent(FB.AppEventName.AchievedLevel, null, new Dictionary<string, object> {
							{ FB.AppEventParameterName.Level, value.level }
						});
						#endregion
					}
				}
				_progress = value;
			}
		}

		public long? twUserId {
			get { return _twUserId; }
			set {
				// A null value only clears the field; stored PlayerPrefs entries, including
				// isLogedIn, are left as they were.
				if (value != null) {
					PlayerPrefs.SetInt("isLogedIn", 1);
					PlayerPrefs.SetString("twitter_userid", value.ToString());
				}

				_twUserId = value;
			}
		}

		public string twToken {
			get { return _twToken; }
			set {
				if (value != null) {
					PlayerPrefs.SetInt("isLogedIn", 1);
					PlayerPrefs.SetString("oauth_token", value);
				}

				_twToken = value;
			}
		}

		public string twTokenSecret {
			get { return _twTokenSecret; }
			set {
				if (value != null) {
					PlayerPrefs.SetInt("isLogedIn", 1);
					PlayerPrefs.SetString("oauth_token_secret", value);
				}

				_twTokenSecret = value;
			}
		}
		
		public bool IsPlayerHandFull {
			get {
				models.content.building.BuildingModel handModel = models.content.building.BuildingModel.GetById(1);
				BuildingSlot handSlot = GetBuildingWithId(1);
				// Grades are 1-based here, so the slot's grade picks index grade - 1.
				models.content.building.Grade gradeModel = handModel.grades[handSlot.grade - 1];
				int? totalUnitsQueue = gradeModel.unitQueueTotalUnits;
				// A null cap means the hand is never full. Otherwise the total of all hired unit
				// counts is compared with the cap: 12 hired against a cap of 12 counts as full.
				return totalUnitsQueue != null && GetHiredUnitsCount() >= totalUnitsQueue;
			}
		}
		
		public int League {
			get {
				return models.content.town.TownModel.Instance.GetLeagueByRating(this.rating);
			}
		}

		public SpellSlotModel GetSpellById(int id) {
			foreach (SpellSlotModel spell in spells) {
				if (spell.id == id) {
					return spell;
				}
			}
			
			// A missing id gets a new slot appended, so the caller always receives a live list
			// element. GetUnitById, GetBuildingWithId and GetMissionInfo follow the same rule.
			SpellSlotModel newSpellSlot = new SpellSlotModel(id);
			spells.Add(newSpellSlot);
			return newSpellSlot;
		}
		
		public UnitSlot GetUnitById(int id) {
			foreach (UnitSlot unit in units) {
				if (unit.id == id) {
					return unit;
				}
			}
			
			UnitSlot newUnitSlot = new UnitSlot(id);
			units.Add(newUnitSlot);
			return newUnitSlot;
		}

		public BuildingSlot GetBuildingWithId(int id) {
			foreach (BuildingSlot slot in buildings) {
				if (slot.id == id) {
					return slot;
				}
			}
			
			BuildingSlot newBuildingSlot = new BuildingSlot(id);
			buildings.Add(newBuildingSlot);
			return newBuildingSlot;
		}

		public MissionInfo GetMissionInfo(int id) {
			foreach (MissionInfo info in missionInfo) {
				if (info.id == id) {
					return info;
				}
			}
			MissionInfo newMissionInfo = new MissionInfo(id);
			missionInfo.Add(newMissionInfo);
			return newMissionInfo;
		}

		public List<UnitSlot> GetPlayerUnits() {
			List<UnitSlot> result = new List<UnitSlot>();
			Dictionary<int, UnitSlot> temp = new Dictionary<int, UnitSlot>();
			HashSet<int> unlockedUnitIds = GetUnlockedUnits();
			foreach (int unitId in unlockedUnitIds) {
				// Reads through the shared Instance, not this, and may append empty slots for
				// unlocked ids that had none.
				UnitSlot playerUnit = UserModel.Instance.GetUnitById(unitId);
				if (playerUnit.count > 0) {
					temp[playerUnit.id] = playerUnit;
				}
			}
			foreach (int id in ProjectSettingsDbUnits.sortedByTier) {
				// Stops once three units are collected. They are taken in sortedByTier order from
				// the unlocked units with a count above zero.
				if (result.Count > 2) {
					break;
				}
				if (temp.ContainsKey(id)) {
					result.Add(temp[id]);
				}
			}
			return result;
		}

		public int[] GetTopUnits() {
			int[] result = new int[3];
			// Takes the last id from each of buildings 7, 8 and 9. A building with no unlocked
			// units leaves 0 in its position.
			int[] meleeUnits = GetBuildingWithId(7).GetUnlockedUnits();
			int[] distanceUnits = GetBuildingWithId(8).GetUnlockedUnits();
			int[] magicalUnits = GetBuildingWithId(9).GetUnlockedUnits();
			if (meleeUnits.Length > 0) {
				result[0] = meleeUnits[meleeUnits.Length - 1];
			}
			if (distanceUnits.Length > 0) {
				result[1] = distanceUnits[distanceUnits.Length - 1];
			}
			if (magicalUnits.Length > 0) {
				result[2] = magicalUnits[magicalUnits.Length - 1];
			}
			return result;
		}

		public int[] GetTopTowers() {
			int[] result = new int[3];
			int[] tower = GetBuildingWithId(10).GetUnlockedUnits();
			if (tower.Length > 0) {
				// Fills from the end: unlocks 11, 12, 13, 14 give 12, 13, 14, and a single unlock
				// 11 gives 0, 0, 11.
				result[2] = tower[tower.Length - 1];
				if (tower.Length > 1) result[1] = tower[tower.Length - 2];
				if (tower.Length > 2) result[0] = tower[tower.Length - 3];
			}
			return result;
		}
		
		public HashSet<int> GetUnlockedUnits() {
			HashSet<int> units = new HashSet<int>();
			foreach (BuildingSlot building in buildings) {
				// The union drops ids unlocked by several buildings, so each id appears once.
				units.UnionWith(building.GetUnlockedUnits());
			}
			return units;
		}
		
		public HashSet<int> GetHiredUnits() {
			HashSet<int> units = new HashSet<int>();

			HashSet<int> unlockedUnitIds = GetUnlockedUnits();
			foreach (int unitId in unlockedUnitIds) {
				UnitSlot playerUnit = UserModel.Instance.GetUnitById(unitId);
				if (playerUnit.count > 0) {
					units.Add(unitId);
				}
			}
			return units;
		}

		public int GetHiredUnitsCount() {
			int result = 0;
			HashSet<int> unlockedUnitIds = GetUnlockedUnits();
			foreach (int unitId in unlockedUnitIds) {
				UnitSlot playerUnit = UserModel.Instance.GetUnitById(unitId);
				// Adds counts, not ids: two units with 3 and 5 hired give 8.
				result += playerUnit.count;
			}
			return result;
		}

		public HashSet<int> GetUnlockedSpells() {
			HashSet<int> spells = new HashSet<int>();
			foreach (BuildingSlot building in buildings) {
				spells.UnionWith(building.GetUnlockedSpells());
			}
			return spells;
		}
		
		public static EntityProduction GetFirstTrainedUnit(List<EntityProduction> queue) {
			if (queue.Count < 1) {
				return null;
			}
			EntityProduction result = queue[0];
			foreach (EntityProduction unitProduction in queue) {
				// The strict comparison keeps the earlier list entry on ties. An empty queue
				// yields null.
				if (result.productionEndTime > unitProduction.productionEndTime) {
					result = unitProduction;
				}
			}
			return result;
		}

		public static int GetTrainCount(List<EntityProduction> queue, int unit_id) {
			int result = 0;
			foreach (EntityProduction unitProduction in queue) {
				if (unitProduction.id == unit_id) {
					++result;
				}
			}
			return result;
		}
		
		public static long GetLastTrainEndTimeForUnitId(List<EntityProduction> queue, int unit_id) {
			// An empty queue answers with the current server time, as do the two helpers below.
			if (queue.Count == 0) {
				return Server.Now;
			}
			long lastProductionEndTime = -1;
			foreach (EntityProduction unitProduction in queue) {
				if (unitProduction.id == unit_id) {
					if (lastProductionEndTime < unitProduction.productionEndTime) {
						lastProductionEndTime = unitProduction.productionEndTime;
					}
				}
			}
			// With no entry for this unit, falls back to the latest end time over the whole queue.
			if (lastProductionEndTime < 0) {
				foreach (EntityProduction unitProduction in queue) {
					if (lastProductionEndTime < unitProduction.productionEndTime) {
						lastProductionEndTime = unitProduction.productionEndTime;
					}
				}
			}
			return lastProductionEndTime;
		}
		
		public static long GetFirstTrainEndTime(List<EntityProduction> queue) {
			if (queue.Count == 0) {
				return Server.Now;
			}
			long lastProductionEndTime = long.MaxValue;
			foreach (EntityProduction unitProduction in queue) {
				if (lastProductionEndTime > unitProduction.productionEndTime) {
					lastProductionEndTime = unitProduction.productionEndTime;
				}
			}
			return lastProductionEndTime;
		}
		
		public static long GetLastTrainEndTime(List<EntityProduction> queue) {
			if (queue.Count == 0) {
				return Server.Now;
			}
			long lastProductionEndTime = -1;
			foreach (EntityProduction unitProduction in queue) {
				if (lastProductionEndTime < unitProduction.productionEndTime) {
					lastProductionEndTime = unitProduction.productionEndTime;
				}
			}
			return lastProductionEndTime;
		}

		/// <summary>
		/// Orders the distinct ids by their earliest end time and returns the id at position index,
		/// or -1 past the end. Each id counts once, however many entries it has. For example, A
		/// ending 10, B ending 5 and A ending 3 give A at 0 (its earliest is 3), B at 1, and -1 at
		/// 2.
		/// </summary>
		public static int GetQueueIdByIndex(List<EntityProduction> queue, int index) {
			HashSet<int> visited = new HashSet<int>();
			int counter = 0;
			while (true) {
				EntityProduction element = null;
				//find first not visited
				foreach (EntityProduction unitProduction in queue) {
					if (!visited.Contains(unitProduction.id)) {
						element = unitProduction;
						break;
					}
				}
				//no available found
				if (element == null) {
					break;
				}
				//find earliest unvisited
				foreach (EntityProduction unitProduction in queue) {
					if (visited.Contains(unitProduction.id)) {
						continue;
					}
					if (element.productionEndTime > unitProduction.productionEndTime) {
						element = unitProduction;
					}
				}
				if (counter == index) {
					return element.id;
				} else {
					visited.Add(element.id);
				}
				++counter;
			}
			return -1;
		}

	}

	/// <summary>
	/// Each resource amount has a paired time field; crystal and freeCrystal have none.
	/// </summary>
	public class WalletModel {
		public int gold;
		public long goldTime;
		public int food;
		public long foodTime;
		public int wood;
		public long woodTime;
		public int stone;
		public long stoneTime;
		public int freeCrystal;
		public int crystal;
	}
}
