// Stand-in for the game's server: the one user state it keeps (account, wallet, town, army, defence, progress, logs, battles).
using System;
using System.Collections.Generic;
using models.user;
using models.user.battle;
using models.user.building;
using models.user.defense;
using models.user.queue;
using models.user.spell;

namespace GameServer
{
	/// <summary>
	/// The player's state as the client's models hold it, so replies carry it as it is. Tests may
	/// read and change any of it between requests; a refused request leaves Server.State a copy
	/// of the state before it.
	/// </summary>
	public class State
	{
		public string token;
		public string sessionToken;
		public string name = string.Empty;
		public bool tutorialFinished;

		public WalletModel wallet;
		public List<BuildingSlot> buildings = new List<BuildingSlot>();
		public List<UnitSlot> units = new List<UnitSlot>();
		public List<SpellSlotModel> spells = new List<SpellSlotModel>();
		public ProgressModel progress = new ProgressModel();
		public MetricsModel metrics = new MetricsModel();
		public List<EntityProduction> unitTrainQueue = new List<EntityProduction>();
		public List<EntityProduction> spellProductionQueue = new List<EntityProduction>();
		public List<MissionInfo> missionInfo = new List<MissionInfo>();
		public DefenseModel defense = new DefenseModel();

		public int rating;
		/// <summary>
		/// The game version the account was made with; below 300 the client treats it as an old player.
		/// </summary>
		public int version = CurrentBundleVersion.bundleVersionCode;
		public long defenseDate;
		public long defenseLogCheckTime;
		public long seasonEndTime;
		public int[][] seasonRewards = { new[] { 50, 30, 10 }, new[] { 100, 60, 20 }, new[] { 200, 120, 40 }, new[] { 400, 240, 80 } };

		public long dailyPve;
		public long[] dailyPvp = new long[5];
		public long dailyPveReward;
		public long dailyPvpReward;
		public bool questSpellTower;
		public bool facebookLiked;

		public List<DefenseLogModel> defenseLog = new List<DefenseLogModel>();
		public List<DefenseLogModel> attackLog = new List<DefenseLogModel>();
		public List<InboxModel> gifts = new List<InboxModel>();

		/// <summary>
		/// Battles started and not yet verified, by id; finished ones stay for watching.
		/// </summary>
		public Dictionary<string, BattleModel> battles = new Dictionary<string, BattleModel>();
		public Dictionary<string, BattleModel> finishedBattles = new Dictionary<string, BattleModel>();
		public int battleCount;

		/// <summary>
		/// The made-up opponent the player looks at in PvP (Server.bots), -1 before the first search.
		/// </summary>
		public int enemy = -1;

		public State()
		{
		}

		/// <summary>
		/// A new account: castle, gold mine, sawmill, quarry and the warriors' hall built, the
		/// other buildings to be built by the tutorial.
		/// </summary>
		public State(long now)
		{
			token = NewToken();
			wallet = new WalletModel { gold = 500, food = 300, wood = 500, stone = 500, crystal = 100, goldTime = now, foodTime = now, woodTime = now, stoneTime = now };
			int[] grades = { 1, 1, 0, 1, 1, 0, 1, 0, 0, 0, 0, 0, 0, 0 };
			for (int i = 0; i < grades.Length; i++)
				buildings.Add(new BuildingSlot(i + 1) { grade = grades[i] });
			defense.towers = new[] { new UnitSlot(), new UnitSlot(), new UnitSlot() };
			seasonEndTime = now + 7L * 86400000;
		}

		public string NewToken()
		{
			return Guid.NewGuid().ToString("N");
		}

		public BuildingSlot Building(int id)
		{
			BuildingSlot slot = buildings.Find(x => x.id == id);
			if (slot == null)
				buildings.Add(slot = new BuildingSlot(id));
			return slot;
		}

		public UnitSlot Unit(int id)
		{
			UnitSlot slot = units.Find(x => x.id == id);
			if (slot == null)
				units.Add(slot = new UnitSlot(id));
			return slot;
		}

		public SpellSlotModel Spell(int id)
		{
			SpellSlotModel slot = spells.Find(x => x.id == id);
			if (slot == null)
				spells.Add(slot = new SpellSlotModel(id));
			return slot;
		}

		/// <summary>
		/// As the client's MissionInfo(id): a mission below nextCampaignId is done with three stars
		/// and nothing left to win; another holds its level's full rewards.
		/// </summary>
		public MissionInfo Mission(int id)
		{
			MissionInfo info = missionInfo.Find(x => x.id == id);
			if (info != null)
				return info;
			info = new MissionInfo { id = id };
			if (id < progress.nextCampaignId)
				info.starsCount = 3;
			else
			{
				var level = Server.content.levels.Find(x => x.levelId == id);
				if (level != null)
				{
					info.gold = level.goldReward;
					info.food = level.foodReward;
					info.wood = level.woodReward;
					info.stone = level.stoneReward;
					info.crystal = level.crystalReward;
					info.exp = level.expReward;
				}
			}
			missionInfo.Add(info);
			return info;
		}
	}
}
