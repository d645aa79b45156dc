// Stand-in for the game's server: the rules of the battle paths (PvE, PvP, verify, actions, watch, revenge, tutorial battles).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using battle.Utilities;
using models.content;
using models.content.building;
using models.content.level;
using models.user;
using models.user.battle;
using models.user.building;
using models.user.defense;
using models.user.queue;
using models.user.spell;

namespace GameServer
{
	public partial class Server
	{
		/// <summary>
		/// The made-up opponents of PvP; each defends with its index + 1 towers.
		/// </summary>
		public static readonly string[] bots = { "Arlen", "Brisa", "Corvin" };
		static readonly int[] botRatings = { 40, 120, 350 };

		void AddBattleRoutes()
		{
			On("POST", @"/battle/pve/(\d+)/start", PveStart);
			On("POST", @"/battle/environment/(\d+)", PveStart);
			On("GET", "/pvp/first", (m, b) => { Pay(GradeOf(1).pvpChangePrice ?? 0, 0, 0, 0); return new FirstEnemyResult { battle = ChooseEnemy(0) }; });
			On("GET", "/pvp/next", PvpNext);
			On("GET", @"/pvp/preview/([^/]+)/([01])", PvpPreview);
			On("POST", "/pvp/start", (m, b) => PvpStart(Body<PvpStartCommand.Data>(b).playerUnits));
			On("POST", "/battle/player/start", (m, b) => PvpStart(Body<PvpStartCommand.Data>(b).playerUnits));
			On("GET", "/battle/revenge/([^/]+)", Revenge);
			On("GET", "/battle/tutorial/pvp", (m, b) => new TutorialBattleResult { progress = State.progress, wallet = State.wallet, rating = State.rating });
			On("POST", "/battle/tutorial/pvp", TutorialPvpEnd);
			On("GET", @"/battle/tutorial/(\d+)", TutorialPveEnd);
			On("POST", "/battle/([^/]+)/actions", BattleActions);
			On("POST", "/battle/([^/]+)/verify", BattleVerify);
			On("GET", "/battle/([^/]+)/watch", BattleWatch);
		}

		#region starting battles
		int EconomicsLevel(int level)
		{
			return Math.Clamp(level, 1, content.economics.startPerGrade.Count);
		}

		int PlayerNexusHealth(int orElse)
		{
			Grade garrison = GradeOf(11);
			return garrison != null && garrison.nexusHealth != null ? garrison.nexusHealth.Value : orElse;
		}

		/// <summary>
		/// The player's units of the request that are hired, as they are now (count and grades);
		/// none of them hired: 200.
		/// </summary>
		List<UnitSlot> PlayerUnits(List<int> ids)
		{
			var units = new List<UnitSlot>();
			foreach (int id in (ids ?? new List<int>()).Distinct())
			{
				UnitSlot unit = State.units.Find(x => x.id == id);
				if (unit != null && unit.count > 0)
				{
					UnitSlot copy = unit.Clone();
					copy.grade = unit.grade;
					units.Add(copy);
				}
			}
			if (units.Count == 0)
				throw new Refusal(200);
			return units;
		}

		BattleModel Keep(BattleModel battle)
		{
			battle._id = "b" + (++State.battleCount);
			State.battles[battle._id] = battle;
			return battle;
		}

		/// <summary>
		/// A campaign level up to the next one the player may play: the enemy's loot is what the
		/// mission still holds, the player's units those of the request that are hired.
		/// </summary>
		object PveStart(Match m, string body)
		{
			int levelId = Int(m, 1);
			LevelModel level = LevelModelOf(levelId);
			if (levelId > State.progress.nextCampaignId)
				throw new Refusal(214);
			var data = Body<PveStartCommand.PveBattle>(body);
			List<EntityCount> counts = Produce(false);
			MissionInfo mission = State.Mission(levelId);
			BattleModel battle = Keep(new BattleModel
			{
				levelId = levelId,
				economicsLevel = EconomicsLevel(State.progress.level),
				enemyEconomicsLevel = 1,
				playerNexusHealth = PlayerNexusHealth(level.playerNexus.health),
				enemyNexusHealth = level.enemyNexus.health,
				playerUnits = PlayerUnits(data.playerUnits),
				playerSpells = State.spells,
				enemyWalletGold = mission.gold,
				enemyWalletWood = mission.wood,
				enemyWalletStone = mission.stone,
				rewardExp = mission.exp,
				enemyDefense = new DefenseModel { towers = new[] { new UnitSlot(), new UnitSlot(), new UnitSlot() } },
			});
			return new PveStartResult { wallet = State.wallet, battle = battle, unitQueue = State.unitTrainQueue, unitCounts = counts };
		}

		/// <summary>
		/// A made-up opponent's town: towers on its defence, barriers before them, its waves;
		/// stronger and richer with its index. Its loot and rating follow the player's level.
		/// </summary>
		BattleModel BotBattle(int bot)
		{
			var objects = new List<DefenseNodeModel>();
			for (int i = 0; i <= bot; i++)
				objects.Add(new DefenseNodeModel { x = 66 + 4 * i, y = 2 + 2 * i, object_id = 10 + i, object_type = (int)DefenseModel.NodeType.tower });
			for (int y = 0; y <= 6; y += 2)
				objects.Add(new DefenseNodeModel { x = 50 + y / 2 % 2, y = y, object_id = 1, object_type = (int)DefenseModel.NodeType.barrier });
			var waves = new List<Wave> { new Wave { units = new[] { 23, 23, 25 }, moraleGrade = 1 } };
			if (bot > 0)
				waves.Add(new Wave { units = new[] { 29, 31, 33 }, moraleGrade = 1 });

			var enemyUnits = new List<UnitSlot>();
			foreach (int id in objects.Where(x => x.object_type == (int)DefenseModel.NodeType.tower).Select(x => x.object_id).Concat(waves.SelectMany(x => x.units)).Distinct())
				enemyUnits.Add(new UnitSlot(id) { healthGrade = bot, attackGrade = bot });

			int level = Math.Max(1, State.progress.level + bot - 1);
			int enemyEconomics = content.economics.levelForGrade.Count(x => level >= x);
			return new BattleModel
			{
				enemyName = bots[bot],
				enemyLevel = level,
				enemyRating = botRatings[bot],
				enemyDefense = new DefenseModel { objects = objects.ToArray(), waves = waves, towers = new[] { new UnitSlot(), new UnitSlot(), new UnitSlot() } },
				enemyUnits = enemyUnits,
				enemyNexusHealth = 200 + 100 * bot,
				enemyEconomicsLevel = Math.Max(1, enemyEconomics),
				enemyWavesDelay = 30,
				enemyCollectGold = 100 * level * (bot + 1),
				enemyCollectWood = 50 * level * (bot + 1),
				enemyCollectStone = 50 * level * (bot + 1),
				rewardExp = 20 * level,
				rewardRating = 10 + 2 * bot,
				loseRating = -10,
				playerRating = State.rating,
				economicsLevel = EconomicsLevel(State.progress.level),
				playerNexusHealth = PlayerNexusHealth(200),
				playerUnits = State.units.Where(x => x.count > 0).Select(x => x.Clone()).ToList(),
				playerSpells = State.spells,
			};
		}

		BattleModel ChooseEnemy(int bot)
		{
			State.enemy = bot;
			return BotBattle(bot);
		}

		/// <summary>
		/// The next opponent, for the castle grade's pvpChangePrice in gold; 140 before a first search.
		/// </summary>
		object PvpNext(Match m, string body)
		{
			if (State.enemy < 0)
				throw new Refusal(140);
			Pay(GradeOf(1).pvpChangePrice ?? 0, 0, 0, 0);
			return new NextEnemyResult { wallet = State.wallet, battle = ChooseEnemy((State.enemy + 1) % bots.Length) };
		}

		/// <summary>
		/// Looks at a made-up opponent by name (142 for a name nobody has); it becomes the one to attack.
		/// </summary>
		object PvpPreview(Match m, string body)
		{
			int bot = Array.IndexOf(bots, m.Groups[1].Value);
			if (bot < 0)
				throw new Refusal(142);
			return new PreviewResult { battle = ChooseEnemy(bot), isActive = false, defenseDate = 0 };
		}

		/// <summary>
		/// Attacks the opponent last searched or looked at (140 without one). Attacking ends the
		/// player's own shield.
		/// </summary>
		object PvpStart(List<int> playerUnits)
		{
			if (State.enemy < 0)
				throw new Refusal(140);
			BattleModel battle = BotBattle(State.enemy);
			battle.playerUnits = PlayerUnits(playerUnits);
			Keep(battle);
			State.defenseDate = Now;
			return new PvpStartResult { wallet = State.wallet, battle = battle, defenseDate = State.defenseDate };
		}

		/// <summary>
		/// Revenge on the attacker of a defence in the log that allows it, once (215 else).
		/// </summary>
		object Revenge(Match m, string body)
		{
			DefenseLogModel log = State.defenseLog.Find(x => x._id == m.Groups[1].Value);
			if (log == null || !log.canRevenge)
				throw new Refusal(215);
			log.canRevenge = false;
			BattleModel battle = ChooseEnemy(Math.Max(0, Array.IndexOf(bots, log.enemyName)));
			if (log.enemyName != null)
				battle.enemyName = log.enemyName;
			return new BattleRevengeResult { battle = Keep(battle), isActive = false, defenseDate = null };
		}
		#endregion

		#region ending battles
		/// <summary>
		/// Adds battle loot and experience; every level reached pays its rewards. Each resource stays
		/// within the castle's storage, as the client's counters (ResourceStructure) keep it.
		/// </summary>
		void Reward(int gold, int wood, int stone, int exp)
		{
			WalletModel w = State.wallet;
			w.gold += gold;
			w.wood += wood;
			w.stone += stone;
			ProgressModel p = State.progress;
			p.exp += exp;
			for (var next = content.experience.Find(x => x.level == p.level + 1); next != null && p.exp >= next.exp; next = content.experience.Find(x => x.level == p.level + 1))
			{
				p.exp -= next.exp;
				p.level = next.level;
				w.gold += next.goldReward;
				w.food += next.foodReward;
				w.wood += next.woodReward;
				w.stone += next.stoneReward;
				w.crystal += next.crystalReward;
				State.metrics[MetricType.crystal_res].value += next.crystalReward;
			}
			w.gold = Math.Min(w.gold, StorageLimit);
			w.food = Math.Min(w.food, StorageLimit);
			w.wood = Math.Min(w.wood, StorageLimit);
			w.stone = Math.Min(w.stone, StorageLimit);
		}

		/// <summary>
		/// The units and spells the reported frames spent (the free spell costs nothing), the
		/// spells bought in battle paid in crystals; the frames are kept with the battle.
		/// </summary>
		void Spend(BattleModel battle, PlayerActions actions)
		{
			if (actions == null)
				return;
			if (battle.playerActions == null)
				battle.playerActions = new BattleModel.PlayerActions { frames = new Dictionary<string, PlayerActionsFrame>(), boughtSpells = new Dictionary<string, int>() };
			if (actions.boughtSpells != null)
			{
				foreach (var bought in actions.boughtSpells)
				{
					Pay(0, 0, 0, 0, SpellModelOf(bought.Key).crystalBattlePrice * bought.Value);
					battle.playerActions.boughtSpells[bought.Key.ToString()] = bought.Value;
				}
			}
			if (actions.frames == null)
				return;
			foreach (var frame in actions.frames)
			{
				battle.playerActions.frames[frame.Key.ToString()] = frame.Value;
				if (frame.Value.unit != null)
				{
					UnitSlot unit = State.Unit(frame.Value.unit.Value);
					unit.count = Math.Max(0, unit.count - 1);
					int type = (int)UnitModel.idToType[unit.id];
					State.metrics[MetricType.spawn_units, type].value++;
				}
				if (frame.Value.spell != null && frame.Value.spell != (int)SpellModel.TypeId.FireSpell)
				{
					SpellSlotModel spell = State.Spell(frame.Value.spell.Value);
					spell.count = Math.Max(0, spell.count - 1);
				}
			}
		}

		List<EntityCount> UnitCounts()
		{
			return State.units.Select(x => new EntityCount { id = x.id, count = x.count }).ToList();
		}

		BattleModel RunningBattle(string id)
		{
			BattleModel battle;
			if (!State.battles.TryGetValue(id, out battle))
				throw new Refusal(203);
			return battle;
		}

		object BattleActions(Match m, string body)
		{
			BattleModel battle = RunningBattle(m.Groups[1].Value);
			Spend(battle, Body<PlayerActions>(body));
			return new BattleActionsResult { status = true, unitCounts = UnitCounts() };
		}

		/// <summary>
		/// Ends a battle with what the client counted (stars, loot, experience), the loot and
		/// experience no more than the battle held. A campaign win takes the loot from the
		/// mission and opens the next level; a PvP battle moves the rating by rewardRating or
		/// loseRating and goes to the attack log. Either way the battle can then be watched.
		/// </summary>
		object BattleVerify(Match m, string body)
		{
			BattleModel battle = RunningBattle(m.Groups[1].Value);
			var actions = Body<PlayerActions>(body) ?? new PlayerActions();
			Spend(battle, actions);
			int stars = Math.Clamp(actions.starsCount ?? 0, 0, 3);
			bool win = stars > 0;
			var got = actions.resources ?? new battle.Systems.SystemModificatorHealth2Target.Resources();
			int gold = Math.Clamp(got.gold, 0, battle.enemyGold);
			int wood = Math.Clamp(got.wood, 0, battle.enemyWood);
			int stone = Math.Clamp(got.stone, 0, battle.enemyStone);
			int exp = Math.Clamp(got.experience, 0, battle.rewardExp ?? 0);
			Reward(gold, wood, stone, exp);

			MissionInfo mission = null;
			int gotRating = 0;
			if (battle.levelId != null)
			{
				int levelId = battle.levelId.Value;
				mission = State.Mission(levelId);
				mission.gold = Math.Max(0, mission.gold - gold);
				mission.wood = Math.Max(0, mission.wood - wood);
				mission.stone = Math.Max(0, mission.stone - stone);
				mission.exp = Math.Max(0, mission.exp - exp);
				mission.starsCount = Math.Max(mission.starsCount, stars);
				if (win)
				{
					State.wallet.crystal += mission.crystal;
					State.metrics[MetricType.crystal_res].value += mission.crystal;
					mission.crystal = 0;
					State.metrics[MetricType.pve_won].value++;
					State.dailyPve = Now;
					if (State.progress.nextCampaignId <= levelId)
						State.progress.nextCampaignId = levelId + 1;
				}
				State.metrics[MetricType.pve_res].value += gold;
				State.metrics[MetricType.pve_stars, levelId].value = mission.starsCount;
			}
			else
			{
				gotRating = win ? battle.rewardRating ?? 0 : Math.Max(-State.rating, battle.loseRating ?? 0);
				State.rating += gotRating;
				if (win)
				{
					State.metrics[MetricType.pvp_won].value++;
					int oldest = Array.IndexOf(State.dailyPvp, State.dailyPvp.Min());
					State.dailyPvp[oldest] = Now;
				}
				State.metrics[MetricType.pvp_kills].value += got.killed;
				State.metrics[MetricType.pvp_res, 0].value += gold;
				State.metrics[MetricType.pvp_res, 2].value += wood;
				State.metrics[MetricType.pvp_res, 3].value += stone;
				State.attackLog.Insert(0, new DefenseLogModel
				{
					_id = battle._id, battleId = battle._id, date = Now, enemyName = battle.enemyName,
					enemyLevel = battle.enemyLevel ?? 1, enemyRating = battle.enemyRating ?? 0, enemyUnits = battle.enemyUnits, enemySpells = new List<SpellSlotModel>(),
					starsCount = stars, winnerTeam = win ? 0 : 1, damagePercent = actions.damagePercent ?? 0,
					gold = gold, wood = wood, stone = stone, rating = gotRating, contentVersion = ContentVersion,
				});
			}

			battle.damagePercent = actions.damagePercent;
			battle.playerActions.starsCount = stars;
			battle.playerActions.ticks = actions.ticks ?? 0;
			State.battles.Remove(battle._id);
			State.finishedBattles[battle._id] = battle;
			return new BattleVerifyResult
			{
				rating = State.rating,
				gotRating = gotRating,
				starsCount = stars,
				damagePercent = actions.damagePercent ?? 0,
				tookTime = actions.ticks ?? 0,
				spells = State.spells,
				progress = State.progress,
				wallet = State.wallet,
				unitCounts = UnitCounts(),
				missionInfo = mission,
				dailyPve = State.dailyPve,
				dailyPvp = State.dailyPvp,
			};
		}

		object BattleWatch(Match m, string body)
		{
			BattleModel battle;
			if (!State.finishedBattles.TryGetValue(m.Groups[1].Value, out battle))
				throw new Refusal(203);
			return new BattleWatchResult { battleModel = battle };
		}

		/// <summary>
		/// A tutorial level (210 else) ends won, once (211 after): its loot and experience, three
		/// stars, the next level open.
		/// </summary>
		object TutorialPveEnd(Match m, string body)
		{
			int levelId = Int(m, 1);
			LevelModel level = LevelModelOf(levelId);
			if (!level.tutorial)
				throw new Refusal(210);
			if (State.progress.nextCampaignId > levelId)
				throw new Refusal(211);
			MissionInfo mission = State.Mission(levelId);
			Reward(mission.gold, mission.wood, mission.stone, mission.exp);
			mission.gold = mission.wood = mission.stone = mission.exp = 0;
			mission.starsCount = 3;
			State.progress.nextCampaignId = levelId + 1;
			return new TutorialBattleEndResult { progress = State.progress, wallet = State.wallet, rating = State.rating, unitCounts = UnitCounts() };
		}

		/// <summary>
		/// The tutorial's PvP battle (content level 50) ends won, once (211 after): the lost
		/// units go, its loot and experience come, the rating and PvP wins rise.
		/// </summary>
		object TutorialPvpEnd(Match m, string body)
		{
			var lost = Body<Dictionary<int, int>>(body) ?? new Dictionary<int, int>();
			if (State.metrics[MetricType.pvp_won].value > 0)
				throw new Refusal(211);
			foreach (var pair in lost)
			{
				UnitSlot unit = State.Unit(pair.Key);
				unit.count = Math.Max(0, unit.count - pair.Value);
			}
			LevelModel level = LevelModelOf(50);
			Reward(level.goldReward, level.woodReward, level.stoneReward, level.expReward);
			State.rating += 10;
			State.metrics[MetricType.pvp_won].value++;
			return new TutorialBattleEndResult { progress = State.progress, wallet = State.wallet, rating = State.rating, unitCounts = UnitCounts() };
		}
		#endregion
	}
}
