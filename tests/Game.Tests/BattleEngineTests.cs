// Tests of the battle engine, driven as the battle scene (CuteTowers) drives it: construct, Initialize,
// Start, AttachPlayerNexus, then Update once a tick, with the player's requests going through SystemPlayer.
using System.Collections.Generic;
using System.Linq;
using battle;
using battle.Common;
using battle.Components;
using battle.EntityEngine;
using battle.Systems;
using battle.Utilities;
using models.content;
using models.content.level;
using models.user.battle;
using models.user.building;
using models.user.defense;
using models.user.spell;
using Pf;
using Xunit;
using Resources = battle.Systems.SystemModificatorHealth2Target.Resources;

namespace Game.Tests
{
	/// <summary>
	/// Each test drives a BattleEngine through the same helpers; the ended counter and the rewards
	/// list are fields that Start hands to every engine it builds, so a test that starts a second
	/// engine must swap ended first, while rewards keeps piling up across them.
	/// </summary>
	public class BattleEngineTests
	{
		/// <summary>
		/// Counts calls of the end delegate, so an assert of 1 proves the battle ended exactly once
		/// even when more ticks run after the end.
		/// </summary>
		class Ended : IGameEndedDelegate
		{
			public int calls;
			public void invoke() { calls++; }
		}

		Ended ended = new Ended();
		/// <summary>
		/// Collects every Resources the engine reports through rewards.Add, so tests can look for a
		/// nexus-death gold gain or sum the stars.
		/// </summary>
		List<Resources> rewards = new List<Resources>();

		/// <summary>
		/// A 92 by 9 map with the player's nexus at (8,4) holding 200 and the enemy's at (84,4)
		/// holding 300, so the fighting runs along x; a test adds its own walls, towers, waves and
		/// units to the lists.
		/// </summary>
		static LevelModel Level(int levelId = 5)
		{
			return new LevelModel {
				levelId = levelId, mapX = 92, mapY = 9,
				playerNexus = new Nexus { x = 8, y = 4, health = 200 },
				enemyNexus = new Nexus { x = 84, y = 4, health = 300 } };
		}

		/// <summary>
		/// A null level gives a null levelId, which is how the PvP test builds its battle; the
		/// player brings slots for units 1, 4 and 7 with 40 each, so any other id has no slot to
		/// spawn from.
		/// </summary>
		static BattleModel Battle(LevelModel level, int economicsLevel = 1)
		{
			return new BattleModel {
				levelId = level == null ? (int?)null : level.levelId, economicsLevel = economicsLevel, playerNexusHealth = 200,
				playerUnits = new List<UnitSlot> { new UnitSlot(1) { count = 40 }, new UnitSlot(4) { count = 40 }, new UnitSlot(7) { count = 40 } },
				enemyCollectGold = 1000, enemyCollectWood = 200, rewardExp = 100 };
		}

		/// <summary>
		/// The content as the server hands it and the loader stores it (every registered unit id, spells
		/// 1-5, economics, town), then the engine built and started as CuteTowers.InitBattle and
		/// StartBattle do, with the registry that makes units without visuals.
		/// </summary>
		BattleEngine Start(BattleModel battle, LevelModel level)
		{
			// Every id the engine registers gets the same base stats, so test outcomes follow from
			// the overrides below; id 23 alone has magical receptivity 50, which is what halves
			// the spell damage asserted later (power -60 gives -30, so 100 health becomes 70).
			var helper = new UnitTypeHelper();
			BattleEngine.FillUnitTypeHelper(helper);
			foreach (var id in helper.UnitsIds)
			{
				var unit = new UnitModel { unitId = id, spawnPrice = 2, health = 100, movementRate = 50, sensorRadiusFar = 40,
					meleeDistance = 5, meleePeriod = 200, meleeDelay = 100, meleePower = -20,
					rangeDistance = 12, rangePeriod = 250, rangeDelay = 100, launchProjectileDelay = 100, projectileFlightPeriod = 100, rangePower = -15,
					meleeReceptivity = 100, rangeReceptivity = 100, magicalReceptivity = id == 23 ? 50 : 100, targetRepetitions = 1 };
				// Towers get 300 health and a reach of 8 for sensing and both attacks.
				if (UnitModel.idToType[id] == UnitType.Tower) { unit.health = 300; unit.sensorRadiusFar = 8; unit.meleeDistance = unit.rangeDistance = 8; }
				// Area attackers also get a splash of radius 4 that hits twice.
				if (UnitModel.idToAttackType[id] == AttackType.Area) { unit.aoeRadius = 4; unit.aoeDelay = 50; unit.aoeRepetitions = 2; unit.aoeRepeatPeriod = 30; }
				unit.Save();
				// Stores the stats as read back through GetById after Save.
				helper.SetStatsForId(id, UnitModel.GetById(id));
			}
			// Spells 1 to 5 as the tests use them: 2 and 5 damage (-60, cooldown 40 for 2), 3 is
			// the one the receptivity test casts before a damage spell, and 4, with radius 3 and
			// repeat period 600, is the speed spell.
			new SpellModel { spellId = 1, cooldown = 90, delay = 10, radius = 6, magicalPower = 30, aoeRepetitions = 1, targetRepetitions = 1 }.Save();
			new SpellModel { spellId = 2, cooldown = 40, delay = 10, radius = 6, magicalPower = -60, aoeRepetitions = 1, targetRepetitions = 1 }.Save();
			new SpellModel { spellId = 3, cooldown = 90, delay = 10, radius = 6, magicalPower = 200, aoeRepetitions = 1, targetRepetitions = 1, targetRepeatPeriod = 300 }.Save();
			new SpellModel { spellId = 4, cooldown = 90, delay = 10, radius = 3, magicalPower = 50, aoeRepetitions = 1, targetRepetitions = 1, targetRepeatPeriod = 600 }.Save();
			new SpellModel { spellId = 5, cooldown = 90, delay = 10, radius = 6, magicalPower = -60, aoeRepetitions = 1, targetRepetitions = 1 }.Save();
			// Two grades of start, cap and timer values; the energy test's numbers match the
			// second entries (start 4, cap 6, timer 10).
			new EconomicsModel { startPerGrade = new List<int> { 10, 4 }, capPerGrade = new List<int> { 20, 6 },
				timerPerGrade = new List<int> { 30, 10 }, levelForGrade = new List<int> { 1, 5 } }.Save();
			new models.content.town.TownModel { unitRewardPercent = 80, towerRewardPercent = 50, unitExpPercent = 50, towerExpPercent = 50 }.Save();

			var spellModels = new[] { 1, 2, 3, 4, 5 }.Select(SpellModel.GetById).ToList();
			// No spell slots and a null argument are passed; rewards.Add is the reward sink.
			var engine = new BattleEngine(battle, level, EconomicsModel.Instance, models.content.town.TownModel.Instance, ended, helper,
				new List<SpellSlotModel>(), spellModels, null, rewards.Add);
			engine.Initialize();
			engine.Start();
			engine.AttachPlayerNexus();
			return engine;
		}

		/// <summary>
		/// Units are the entities with a path agent; team 0 is the player and team 1 the enemy, so
		/// nexuses and towers without an agent are left out.
		/// </summary>
		static List<Entity> Units(BattleEngine engine, int team)
		{
			return engine.Engine.entities.Where(e => e.GetComponent<ComponentAiPathAgent>() != null && e.GetComponent<ComponentTeam>().number == team).ToList();
		}

		/// <summary>
		/// FirstOrDefault gives null once a nexus entity is gone, which is how the tests check a
		/// destroyed nexus.
		/// </summary>
		static Entity Nexus(BattleEngine engine, int team)
		{
			return engine.Engine.entities.FirstOrDefault(e => e.GetComponent<ComponentNexusMarker>() != null && e.GetComponent<ComponentTeam>().number == team);
		}

		static int Health(Entity entity) { return entity.GetComponent<ComponentHealth>().Current; }

		static Vector2i Position(Entity entity) { return entity.GetComponent<ComponentTransform>().Position; }

		/// <summary>The battle log's lines that tell why the end delegate was called.</summary>
		static string[] EndLines(BattleEngine engine)
		{
			// Splits the log into lines and keeps those naming the end call; a single-element
			// result shows the delegate was called once and for which reason.
			return engine.battleLog.messages.ToString().Split('\n').Select(l => l.Trim()).Where(l => l.StartsWith("call gameEndedDelegate")).ToArray();
		}

		/// <summary>
		/// Runs Update until the winner check reports the end, calling eachTick before each update;
		/// the 6000-tick cap stops a battle that never ends, and the returned count is the number
		/// of updates run.
		/// </summary>
		static int RunToEnd(BattleEngine engine, System.Action<int> eachTick = null)
		{
			int tick = 0;
			for (; !engine.SystemCheckWinner.IsGameEnded && tick < 6000; tick++)
			{
				if (eachTick != null) eachTick(tick);
				engine.Update();
			}
			return tick;
		}

		[Fact]
		public void PveBattle_PlayerSendingWarriorsPastWallAndTower_DestroysEnemyNexusAndEndsOnce()
		{
			var level = Level();
			// A wall covering rect columns 46 to 47 and rows 0 to 6, which the per-tick assert
			// checks no player unit stands in; row 7 and up stay open.
			level.obstacles.Add(new Obstacle { id = 0, x = 46, y = 0, width = 2, height = 7 });
			level.towers.Add(new Unit { id = 10, x = 71, y = 6 });
			level.sequence.Add(new SequenceFrame { unit1 = 23, unit2 = 23 });
			var engine = Start(Battle(level), level);

			RunToEnd(engine, tick =>
			{
				// A spawn request every 60 ticks keeps a stream of unit 1 going.
				if (tick % 60 == 0) engine.SystemPlayer.RequestSpawnUnit(1);
				foreach (var rect in Units(engine, 0).Select(Position).Select(engine.SearchGrid.LogicToRect))
					Assert.False(rect.x >= 46 && rect.x <= 47 && rect.y <= 6, "a unit stands in the wall");
			});
			// Five updates past the end must not call the delegate again, so ended.calls stays 1.
			for (int i = 0; i < 5; i++) engine.Update();

			Assert.Null(Nexus(engine, 1));
			Assert.True(Health(engine.playerNexus) > 0);
			Assert.Equal(1, ended.calls);
			// The win must pay gold for the enemy nexus's death and some stars.
			Assert.Contains(rewards, r => r.reason == (int)SystemModificatorHealth2Target.ResourceGainReason.nexus_death && r.gold > 0);
			Assert.True(rewards.Sum(r => r.star) > 0);
			Assert.Equal(new[] { "call gameEndedDelegate, gameEnded" }, EndLines(engine));
		}

		[Fact]
		public void WinnerCheck_EnemyWaveTakesPlayerNexus_TimeLimitAndRetreatEndAlive()
		{
			var level = Level();
			// The enemy sends a pair of id 23 units; with no player spawns they reach and take the
			// player's nexus.
			level.sequence.Add(new SequenceFrame { unit1 = 23, unit2 = 23 });
			var engine = Start(Battle(level), level);
			RunToEnd(engine);
			Assert.Equal(0, Health(engine.playerNexus));
			Assert.True(Health(Nexus(engine, 1)) > 0);
			Assert.Equal(new[] { "call gameEndedDelegate, gameEnded" }, EndLines(engine));

			// A fresh counter before Start, since Start hands the current field to the new engine.
			ended = new Ended();
			engine = Start(Battle(Level()), Level());
			// With no enemy sequence and no player spawns nothing is fought, so the battle ends on
			// the time limit; the assert means the end is seen after timeLimit + 2 updates.
			Assert.Equal(engine.timeLimit + 2, RunToEnd(engine));
			Assert.Equal(new[] { "call gameEndedDelegate, (ticks > timeLimit)" }, EndLines(engine));

			ended = new Ended();
			engine = Start(Battle(Level()), Level());
			for (int i = 0; i < 10; i++) engine.Update();
			// Set after 10 ticks; the two updates after it must end the battle with both nexuses
			// alive.
			engine.playerRetreated = true;
			engine.Update();
			engine.Update();
			Assert.Equal(1, ended.calls);
			Assert.Equal(new[] { "call gameEndedDelegate, playerRetreated" }, EndLines(engine));
			Assert.True(Health(engine.playerNexus) > 0 && Health(Nexus(engine, 1)) > 0);
		}

		[Fact]
		public void PlayerEnergy_StartsCapsAndStepsByTheEconomicsGrade_LevelOneStartsAtFive()
		{
			// At economics level 2 the energy starts at 4; the asserts show 5 after the first
			// tick, then 0.1 a tick (5.0 to 5.9 over nine ticks), and a stop at the cap of 6 even
			// after 30 more ticks.
			var engine = Start(Battle(Level(), economicsLevel: 2), Level());
			var player = engine.SystemPlayer;
			Assert.Equal(4, player.energy_int);
			engine.Update();
			Assert.Equal(5, player.energy_int);
			for (int i = 0; i < 9; i++) engine.Update();
			Assert.Equal(5, player.energy_int);
			Assert.Equal(5.9f, player.energy, 3);
			engine.Update();
			Assert.Equal(6, player.energy_int);
			for (int i = 0; i < 30; i++) engine.Update();
			Assert.Equal(6, player.energy_int);
			Assert.Equal(6f, player.energy);

			// Level 1 starts the player at 5 energy instead.
			engine = Start(Battle(Level(1)), Level(1));
			Assert.Equal(5, engine.SystemPlayer.energy_int);
		}

		[Fact]
		public void PlayerSpawn_PaysEnergyAndSlot_RefusedWithoutEnergyOrForAUnitNotBrought()
		{
			var engine = Start(Battle(Level(), economicsLevel: 2), Level());
			var player = engine.SystemPlayer;
			var spawnedAt = new List<Vector2i>();
			// Only the first two requests spawn, as the asserts show: two positions, energy down
			// to 1 and one unit taken from each of slots 1 and 7; the second 1 is refused for want
			// of energy and 9 because the player brought no slot for it.
			foreach (var id in new[] { 1, 7, 1, 9 })
			{
				player.RequestSpawnUnit(id);
				engine.Update();
				// Skip drops the units already recorded, so only this tick's new spawn is added.
				spawnedAt.AddRange(Units(engine, 0).Skip(spawnedAt.Count).Select(Position));
			}
			Assert.Equal(new[] { new Vector2i(5, 6), new Vector2i(5, 2) }, spawnedAt.Select(engine.SearchGrid.LogicToRect));
			Assert.Equal(1, player.energy_int);
			Assert.Equal(39, player.unitSlots[1].count);
			Assert.Equal(39, player.unitSlots[7].count);
			// Only the two accepted spawns are recorded as player actions.
			Assert.Equal(2, player.GetAndClearPlayerActions().frames.Count);
		}

		/// <summary>
		/// A 20 by 9 neutral grid with rect column 10 blocked from row 0 up to wallHeight - 1;
		/// edges are built after the blocks are set. Height 7 leaves rows 7 and 8 open as a gap,
		/// height 9 closes the whole column.
		/// </summary>
		static HexGrid Grid(int wallHeight)
		{
			var grid = new HexGrid();
			grid.InitNodes(new Vector2i(20, 9), 0.9f);
			foreach (var node in grid.nodes) node.type = GridNodeType.Neutral;
			for (int y = 0; y < wallHeight; y++) grid.GetByRect(new Vector2i(10, y)).block = 4;
			grid.InitEdges();
			return grid;
		}

		[Fact]
		public void PathSearch_GoesRoundAWallThroughItsGap_AndStopsShortOfAClosedOne()
		{
			var grid = Grid(7);
			var start = grid.GetByRect(new Vector2i(2, 4));
			var end = grid.GetByRect(new Vector2i(18, 4));
			// The start node is marked blocked to check the search still leaves from it and does
			// not change its block.
			start.block = 1;
			var path = PathSearcher.FindWhite(grid.nodes, start, end, GridNodeTypeByTeam.types[0]);
			Assert.Same(start, path.First());
			Assert.Same(end, path.Last());
			Assert.Equal(1, start.block);
			Assert.Equal(0, end.block);
			Assert.All(path.Skip(1), n => Assert.Equal(0, n.block));
			// Each step must go to an adjacent node, and the path must cross column 10 in the gap
			// at row 7 or above.
			for (int i = 1; i < path.Length; i++) Assert.Contains(path[i], path[i - 1].adjacent);
			Assert.Contains(path, n => grid.LogicToRect(n.position).x == 10 && grid.LogicToRect(n.position).y >= 7);

			// With the wall closed the path stays left of column 10 and ends at column 8 or 9,
			// short of the goal.
			grid = Grid(9);
			path = PathSearcher.FindWhite(grid.nodes, grid.GetByRect(new Vector2i(2, 4)), grid.GetByRect(new Vector2i(18, 4)), GridNodeTypeByTeam.types[0]);
			Assert.All(path, n => Assert.True(grid.LogicToRect(n.position).x < 10));
			Assert.True(grid.LogicToRect(path.Last().position).x >= 8);
		}

		/// <summary>Casts a player spell at an entity and runs the tick it takes effect in.</summary>
		static void Cast(BattleEngine engine, int spellId, Entity at)
		{
			engine.SystemPlayer.RequestCastSpell(spellId, Position(at));
			engine.Update();
			engine.Update();
		}

		[Fact]
		public void HealthSpell_HurtsEnemiesInRadiusByTheirReceptivity_SparesNexusAndWaitsForCooldown()
		{
			var level = Level();
			level.initUnits.Add(new Unit { id = 23, x = 82, y = 4 });
			level.initUnits.Add(new Unit { id = 24, x = 60, y = 4 });
			var engine = Start(Battle(level), level);
			// Near (id 23) stands at (82,4) within radius 6 of the cast; far (id 24) at (60,4) is
			// outside it and keeps 100.
			var near = Units(engine, 1).Single(e => e.name.StartsWith("elf_warrior_T1"));
			var far = Units(engine, 1).Single(e => e.name.StartsWith("elf_warrior_T2"));

			// A first cast over empty ground at rect (40,4), away from both units.
			engine.SystemPlayer.RequestCastSpell(2, engine.SearchGrid.RectToLogic(new Vector2i(40, 4)));
			engine.Update();
			Cast(engine, 2, near);
			Assert.Equal(70, Health(near));
			Assert.Equal(100, Health(far));
			// The enemy nexus at (84,4) is in the radius but keeps its 300.
			Assert.Equal(300, Health(Nexus(engine, 1)));
			// A second cast within spell 2's cooldown of 40 leaves health at 70.
			Cast(engine, 2, near);
			Assert.Equal(70, Health(near));
		}

		[Fact]
		public void ReceptivitySpell_ScalesDamageTakenUntilItRunsOut()
		{
			var level = Level();
			level.initUnits.Add(new Unit { id = 23, x = 60, y = 4 });
			var engine = Start(Battle(level), level);
			var enemy = Units(engine, 1).Single();
			// Spell 3 first, then spell 2: 100 - 60 = 40 is the full -60, not the -30 that
			// receptivity 50 gives.
			Cast(engine, 3, enemy);
			Cast(engine, 2, enemy);
			Assert.Equal(40, Health(enemy));
			// 40 ticks cover spell 2's cooldown; the next hit is the halved -30 again, so 40
			// becomes 10.
			for (int i = 0; i < 40; i++) engine.Update();
			Cast(engine, 2, enemy);
			Assert.Equal(10, Health(enemy));
		}

		[Fact]
		public void SpeedSpell_SlowsEnemiesInRadiusForItsDuration()
		{
			var level = Level();
			// Two id 23 units four rows apart; spell 4's radius 3 cast at the first reaches only
			// it.
			level.initUnits.Add(new Unit { id = 23, x = 61, y = 2 });
			level.initUnits.Add(new Unit { id = 23, x = 61, y = 6 });
			var engine = Start(Battle(level), level);
			var slowed = Units(engine, 1)[0];
			var free = Units(engine, 1)[1];
			Cast(engine, 4, slowed);
			for (int i = 0; i < 50; i++) engine.Update();
			// Enemies walk toward the player's nexus at smaller x, so after 50 ticks the slowed
			// unit trails the free one by at least 6.
			Assert.True(Position(slowed).x - Position(free).x >= 6);
			for (int i = 0; i < 20; i++) engine.Update();
			// After 20 more ticks the slow has ended: the speed modifier is back to 100 and its
			// component is removed.
			Assert.Equal(100, slowed.GetComponent<ComponentAi>().speedMod);
			Assert.Null(slowed.GetComponent<ComponentModificatorSpeedTarget>());
		}

		[Fact]
		public void PvpBattle_AgainstADefenceLayout_BarriersBlockWavesComeAndPlayerWins()
		{
			var battle = Battle(null);
			battle.enemyNexusHealth = 300;
			battle.enemyEconomicsLevel = 1;
			battle.enemyWavesDelay = 5;
			// Enemy units of id 23 at health grade 2; the highest enemy health seen in the fight
			// is asserted to be 200, twice the base 100.
			battle.enemyUnits = new List<UnitSlot> { new UnitSlot(23) { healthGrade = 2 } };
			battle.enemyDefense = new DefenseModel();
			// Object type 1 is a tower (id 12 at (60,4)), type 2 are barriers (id 1); the rect
			// checks below show the barriers block more cells than their own four, while (51,7)
			// stays open.
			battle.enemyDefense.objects = new[] {
				new DefenseNodeModel { x = 60, y = 4, object_id = 12, object_type = 1 },
				new DefenseNodeModel { x = 50, y = 0, object_id = 1, object_type = 2 },
				new DefenseNodeModel { x = 51, y = 2, object_id = 1, object_type = 2 },
				new DefenseNodeModel { x = 50, y = 4, object_id = 1, object_type = 2 },
				new DefenseNodeModel { x = 51, y = 6, object_id = 1, object_type = 2 } };
			battle.enemyDefense.waves = new List<Wave> { new Wave { units = new[] { 23, 23, 25 } } };
			var engine = Start(battle, null);

			foreach (var rect in new[] { new Vector2i(50, 0), new Vector2i(51, 0), new Vector2i(52, 0), new Vector2i(50, 1), new Vector2i(51, 2), new Vector2i(50, 3), new Vector2i(50, 4), new Vector2i(50, 5), new Vector2i(51, 6) })
				Assert.True(engine.SearchGrid.GetByRect(rect).block > 0);
			Assert.False(engine.SearchGrid.GetByRect(new Vector2i(51, 7)).block > 0);
			var tower = engine.Engine.entities.Single(e => e.GetComponent<ComponentTowerMarker>() != null);
			Assert.Equal(engine.SearchGrid.RectToLogic(new Vector2i(60, 4)), Position(tower));

			int enemyHealth = 0;
			RunToEnd(engine, tick =>
			{
				// Cycles the spawns through units 1, 4 and 7, one every 60 ticks.
				if (tick % 60 == 0) engine.SystemPlayer.RequestSpawnUnit(new[] { 1, 4, 7 }[tick / 60 % 3]);
				// DefaultIfEmpty keeps Max from throwing on ticks with no enemy units.
				enemyHealth = System.Math.Max(enemyHealth, Units(engine, 1).Select(Health).DefaultIfEmpty(0).Max());
			});
			Assert.Equal(200, enemyHealth);
			Assert.Null(Nexus(engine, 1));
			Assert.Equal(1, ended.calls);
		}
	}
}
