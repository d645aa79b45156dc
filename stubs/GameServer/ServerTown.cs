// Stand-in for the game's server: the rules of the town's paths (collect, fill, upgrades, queues, towers, waves, defence).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Command.user;
using models.content;
using models.content.building;
using models.user;
using models.user.building;
using models.user.defense;
using models.user.queue;
using models.user.spell;

namespace GameServer
{
	public partial class Server
	{
		void AddTownRoutes()
		{
			On("GET", @"/collect/(\d+)", Collect);
			On("GET", @"/fill/(\d+)/(\d+)", Fill);
			On("GET", @"/building/(\d+)/upgrade/(\d+)", BuildingUpgrade);
			On("GET", @"/building/(\d+)/finish", (m, b) => BuildingFinish(Int(m, 1), true));
			On("GET", @"/building/(\d+)/check", (m, b) => BuildingFinish(Int(m, 1), false));
			On("GET", @"/unit/(\d+)/stat/(\d+)/upgrade/(\d+)", UnitStatUpgrade);
			On("GET", @"/unit/(\d+)/stat/(\d+)/finish", (m, b) => UnitStatFinish(Int(m, 1), Int(m, 2), true));
			On("GET", @"/unit/(\d+)/stat/(\d+)/check", (m, b) => UnitStatFinish(Int(m, 1), Int(m, 2), false));
			On("GET", @"/unit/(\d+)/reset/([\d/]*)", UnitReset);
			On("GET", @"/unit/(\d+)/upgrade/(\d+)", UnitTrain);
			On("GET", @"/tower/(\d+)/upgrade/(\d+)", UnitTrain);
			On("GET", @"/spell/(\d+)/upgrade/(\d+)", SpellUpgrade);
			On("GET", @"/spell/(\d+)/finish", (m, b) => SpellState(Int(m, 1)));
			On("GET", @"/spell/(\d+)/check", (m, b) => SpellState(Int(m, 1)));
			On("GET", @"/spell/(\d+)/buy/(\d+)", SpellBuy);
			On("GET", "/unitqueue/check", (m, b) => QueueCheck(false));
			On("POST", "/unitqueue/edit", (m, b) => QueueEdit(false, b));
			On("GET", "/unitqueue/finish", (m, b) => QueueFinish(false));
			On("GET", "/spellqueue/check", (m, b) => QueueCheck(true));
			On("POST", "/spellqueue/edit", (m, b) => QueueEdit(true, b));
			On("GET", "/spellqueue/finish", (m, b) => QueueFinish(true));
			On("GET", @"/tower/(\d+)/set/(\d+)", TowerSet);
			On("GET", @"/tower/(\d+)/destroy", TowerDestroy);
			On("GET", @"/wave/(\d+)/unit/(\d+)", (m, b) => WaveSet(Int(m, 1), null, Int(m, 2)));
			On("POST", @"/wave/(\d+)/unit/(\d+)", (m, b) => WaveSet(Int(m, 1), Body<List<int>>(b), Int(m, 2)));
			On("GET", @"/wave/(\d+)/upgrade/(\d+)", WaveUpgrade);
			On("GET", @"/wave/(\d+)/finish", (m, b) => new FinishWaveUpgradeResult { wallet = State.wallet, waveId = Int(m, 1), wave = WaveOf(Int(m, 1)) });
			On("POST", "/defense/buy", DefenseBuy);
			On("POST", "/defense/sell", DefenseSell);
			On("POST", "/defense/repair", DefenseRepair);
			On("POST", "/defense/sync", DefenseSync);
			On("GET", @"/shield/(\d+)", Shield);
		}

		#region prices
		/// <summary>
		/// Grade n of a building is grades[n - 1]; grade 0 (not built) has none.
		/// </summary>
		Grade GradeOf(int buildingId)
		{
			int grade = State.Building(buildingId).grade;
			return grade < 1 ? null : BuildingModelOf(buildingId).grades[grade - 1];
		}

		/// <summary>
		/// The castle's storage: the cap of each of the four resources.
		/// </summary>
		int StorageLimit
		{
			get { return GradeOf(1).resourceLimit ?? int.MaxValue; }
		}

		/// <summary>
		/// Crystals that buy an amount at the castle grade's rate, rounded up, as the client's
		/// ProjectSettingsDbResources prices it.
		/// </summary>
		int CrystalsFor(int amount, int[] perCrystal)
		{
			if (amount <= 0)
				return 0;
			int rate = perCrystal[Math.Clamp(State.Building(1).grade - 1, 0, perCrystal.Length - 1)];
			return (amount + rate - 1) / rate;
		}

		/// <summary>
		/// Takes a price from the wallet. A missing resource is bought with crystals first, as the
		/// client offers it before it sends the command; without crystals enough, 111.
		/// </summary>
		void Pay(int gold, int food, int wood, int stone, int crystal = 0)
		{
			WalletModel w = State.wallet;
			var town = content.town;
			int price = crystal + CrystalsFor(gold - w.gold, town.goldPerCrystal) + CrystalsFor(food - w.food, town.foodPerCrystal)
				+ CrystalsFor(wood - w.wood, town.woodPerCrystal) + CrystalsFor(stone - w.stone, town.stonePerCrystal);
			if (w.crystal < price)
				throw new Refusal(111);
			w.crystal -= price;
			w.gold = Math.Max(0, w.gold - gold);
			w.food = Math.Max(0, w.food - food);
			w.wood = Math.Max(0, w.wood - wood);
			w.stone = Math.Max(0, w.stone - stone);
		}

		/// <summary>
		/// The crystals that finish a wait ending at endTime now: the client's price by the whole
		/// minutes left (UITownBuildingInfoWindow.GetRequiredCrystal), never below 1.
		/// </summary>
		static int CrystalsToFinish(long endTime)
		{
			int minutes = (int)(endTime - Now) / 1000 / 60;
			int[] time = content.town.upgradeTime, price = content.town.upgradePrice;
			int crystals = 1;
			if (minutes >= time[0])
			{
				for (int i = 0; i < 3; i++)
				{
					if (minutes > time[i] && (i == 2 || minutes <= time[i + 1]))
					{
						crystals = (int)Math.Floor(1.0f * (price[i + 1] - price[i]) / (time[i + 1] - time[i]) * (minutes - time[i]) + price[i]);
						break;
					}
				}
			}
			return Math.Max(1, crystals);
		}

		static bool IsTower(int unitId)
		{
			return UnitModel.idToType[unitId] == UnitType.Tower;
		}

		/// <summary>
		/// As UnitSlot.CurrentLevel: 1 plus the stat grades, a tower's speed left out.
		/// </summary>
		static int LevelOf(UnitSlot unit)
		{
			return 1 + unit.stats[0].grade + unit.stats[1].grade + (IsTower(unit.id) ? 0 : unit.stats[2].grade);
		}

		/// <summary>
		/// A unit is unlocked by the built grades of the building that trains it.
		/// </summary>
		bool IsUnlocked(int unitId)
		{
			foreach (BuildingSlot slot in State.buildings)
			{
				BuildingModel model = content.buildings.Find(x => x.buildingId == slot.id);
				if (model != null && model.GetUnlockedUnitsUpToGrade(slot.grade).Contains(unitId))
					return true;
			}
			return false;
		}

		static BuildingModel BuildingOfUnit(int unitId)
		{
			return content.buildings.Find(x => x.GetAllUnits().Contains(unitId));
		}

		/// <summary>
		/// As SpellSlotModel.IsUnlocked: the spell tower has the first grade that unlocks the
		/// spell; a spell no grade unlocks (the free spell) is always unlocked.
		/// </summary>
		bool IsSpellUnlocked(int spellId)
		{
			int required = BuildingModelOf(6).grades.FindIndex(x => x.unlockSpell == spellId) + 1;
			return State.Building(6).grade >= required;
		}

		/// <summary>
		/// As the client's PlayerTownStructure.GetUnitCostFood and GetTowerCostWood/Stone: the
		/// battle price plus the hire price of the unit's level.
		/// </summary>
		int HirePrice(int unitId, int? battlePrice)
		{
			return (battlePrice ?? 0) + UnitModelOf(unitId).HirePrices[LevelOf(State.Unit(unitId)) - 1];
		}
		#endregion

		#region resources
		/// <summary>
		/// A built resource building makes one unit per resourceTick * 10 ms since the resource's
		/// time, up to its limit (as the client counts it); collecting adds that up to the castle's
		/// storage and restarts the time.
		/// </summary>
		object Collect(Match m, string body)
		{
			int type = Int(m, 1);
			if (type > 3)
				throw new Refusal(132);
			int buildingId = BuildingModel.collectBuildingsIds[type];
			BuildingSlot slot = State.Building(buildingId);
			if (slot.grade < 1)
				throw new Refusal(132);
			if (slot.upgradeEndTime != null)
				throw new Refusal(135);
			Grade grade = GradeOf(buildingId);
			WalletModel w = State.wallet;
			long[] times = { w.goldTime, w.foodTime, w.woodTime, w.stoneTime };
			int[] amounts = { w.gold, w.food, w.wood, w.stone };
			long now = Now;
			int made = (int)Math.Min(grade.resourceLimit ?? 0, (now - times[type]) / Math.Max(1, (grade.resourceTick ?? 0) * 10));
			if (made < 1)
				throw new Refusal(133);
			if (amounts[type] >= StorageLimit)
				throw new Refusal(134);
			int gained = Math.Min(made, StorageLimit - amounts[type]);
			State.metrics[MetricType.city_res, type].value += gained;

			var result = new CollectResult();
			switch (type)
			{
				case 0: result.gold = w.gold += gained; result.goldTime = w.goldTime = now; break;
				case 1: result.food = w.food += gained; result.foodTime = w.foodTime = now; break;
				case 2: result.wood = w.wood += gained; result.woodTime = w.woodTime = now; break;
				default: result.stone = w.stone += gained; result.stoneTime = w.stoneTime = now; break;
			}
			return result;
		}

		/// <summary>
		/// Fills a resource to percent of the castle's storage, paid in crystals.
		/// </summary>
		object Fill(Match m, string body)
		{
			int type = Int(m, 1), percent = Int(m, 2);
			if (type > 3 || percent < 1 || percent > 100)
				throw new Refusal(131);
			int target = (int)((long)StorageLimit * percent / 100);
			WalletModel w = State.wallet;
			int[] amounts = { w.gold, w.food, w.wood, w.stone };
			if (target <= amounts[type])
				throw new Refusal(130);
			var town = content.town;
			int[][] rates = { town.goldPerCrystal, town.foodPerCrystal, town.woodPerCrystal, town.stonePerCrystal };
			Pay(0, 0, 0, 0, CrystalsFor(target - amounts[type], rates[type]));
			var result = new FillResult();
			switch (type)
			{
				case 0: result.gold = w.gold = target; break;
				case 1: result.food = w.food = target; break;
				case 2: result.wood = w.wood = target; break;
				default: result.stone = w.stone = target; break;
			}
			result.crystal = w.crystal;
			return result;
		}
		#endregion

		#region buildings
		/// <summary>
		/// Starts the upgrade to the next grade (grade 1 builds it): one building upgrade at a
		/// time in the town, the grade's level, castle and campaign requirements met, its wood and
		/// stone paid; it ends after its upgradeTime minutes.
		/// </summary>
		object BuildingUpgrade(Match m, string body)
		{
			int id = Int(m, 1), grade = Int(m, 2);
			BuildingModel model = BuildingModelOf(id);
			BuildingSlot slot = State.Building(id);
			if (slot.grade >= model.grades.Count)
				throw new Refusal(303);
			if (grade != slot.grade + 1)
				throw new Refusal(308);
			if (State.buildings.Any(x => x.upgradeEndTime != null))
				throw new Refusal(309);
			if (IsUnitBuildingBusy(id))
				throw new Refusal(176);
			Grade next = model.grades[slot.grade];
			if (next.requiredLevel != null && State.progress.level < next.requiredLevel)
				throw new Refusal(312);
			if (next.requiredCastleLevel != null && State.Building(1).grade < next.requiredCastleLevel)
				throw new Refusal(313);
			if (next.requiredCampaignId != null && next.requiredCampaignId >= State.progress.nextCampaignId)
				throw new Refusal(314);
			Pay(0, 0, next.upgradeWoodPrice ?? 0, next.upgradeStonePrice ?? 0);
			slot.upgradeEndTime = Now + (next.upgradeTime ?? 0) * 60000L;
			return new BuildingUpgradeResult { wallet = State.wallet, building = slot };
		}

		/// <summary>
		/// finish ends the running upgrade now for crystals (311 when none runs); check ends it
		/// only when its time has come and else answers the building as it is. The new grade of
		/// the spell tower unlocks its spell with 5 casts.
		/// </summary>
		object BuildingFinish(int id, bool pay)
		{
			BuildingModelOf(id);
			BuildingSlot slot = State.Building(id);
			if (slot.upgradeEndTime == null)
			{
				if (pay)
					throw new Refusal(311);
				return new CheckBuildingUpgradeResult { wallet = State.wallet, progress = State.progress, building = slot };
			}
			if (!pay && slot.upgradeEndTime > Now)
				return new CheckBuildingUpgradeResult { wallet = State.wallet, progress = State.progress, building = slot };
			if (pay)
				Pay(0, 0, 0, 0, CrystalsToFinish(slot.upgradeEndTime.Value));

			slot.grade++;
			slot.upgradeEndTime = null;
			SpellSlotModel spell = null;
			int? unlockSpell = GradeOf(id).unlockSpell;
			if (id == 6 && unlockSpell != null)
			{
				spell = State.Spell(unlockSpell.Value);
				spell.count = 5;
			}
			State.metrics[MetricType.building_level, id].value = slot.grade;
			return new FinishBuildingUpgradeResult
			{
				wallet = State.wallet,
				progress = State.progress,
				building = slot,
				spell = spell,
			};
		}

		#endregion

		#region units and spells
		/// <summary>
		/// True while the building that trains unitId upgrades, or one of its units' stats does.
		/// </summary>
		bool IsUnitBuildingBusy(int buildingId)
		{
			BuildingModel model = BuildingModelOf(buildingId);
			if (!BuildingModel.unitBuildings.Contains(buildingId))
				return false;
			return model.GetAllUnits().Any(u => State.units.Any(x => x.id == u && x.stats.Any(s => s.upgradeEndTime != null)));
		}

		/// <summary>
		/// Raises one stat (1 health, 2 attack, 3 speed; towers have no speed) to the next grade:
		/// the unit unlocked, below its top level (10, towers 7), its building idle; a unit pays
		/// gold, a tower stone and wood, at the unit's level; the stat is done after the level's
		/// rank time in minutes.
		/// </summary>
		object UnitStatUpgrade(Match m, string body)
		{
			int id = Int(m, 1), stat = Int(m, 2), grade = Int(m, 3);
			UnitModel model = UnitModelOf(id);
			if (stat < 1 || stat > (IsTower(id) ? 2 : 3))
				throw new Refusal(404);
			if (!IsUnlocked(id))
				throw new Refusal(401);
			UnitSlot unit = State.Unit(id);
			if (grade != unit.stats[stat - 1].grade + 1)
				throw new Refusal(402);
			int level = LevelOf(unit);
			if (level >= (IsTower(id) ? 7 : 10))
				throw new Refusal(130);
			int buildingId = BuildingOfUnit(id).buildingId;
			if (State.Building(buildingId).upgradeEndTime != null || IsUnitBuildingBusy(buildingId))
				throw new Refusal(176);
			if (IsTower(id))
				Pay(0, 0, model.RankTowerPricesWood[Math.Min(6, level)], model.RankTowerPricesStone[Math.Min(6, level)]);
			else
				Pay(model.RankPricesGold[Math.Min(9, level)], 0, 0, 0);
			unit.stats[stat - 1].upgradeEndTime = Now + model.RanksTimes[level] * 60000L;
			return new UnitUpgradeResult { wallet = State.wallet, unit = unit };
		}

		/// <summary>
		/// As a building's finish and check, for one stat of a unit.
		/// </summary>
		object UnitStatFinish(int id, int stat, bool pay)
		{
			UnitModelOf(id);
			if (stat < 1 || stat > 3)
				throw new Refusal(404);
			UnitSlot unit = State.Unit(id);
			UnitSlotStat s = unit.stats[stat - 1];
			if (s.upgradeEndTime == null && pay)
				throw new Refusal(311);
			if (s.upgradeEndTime != null && (pay || s.upgradeEndTime <= Now))
			{
				if (pay)
					Pay(0, 0, 0, 0, CrystalsToFinish(s.upgradeEndTime.Value));
				s.grade++;
				s.upgradeEndTime = null;
			}
			return new CheckUnitUpgradeResult { wallet = State.wallet, progress = State.progress, unit = unit };
		}

		/// <summary>
		/// Spreads the unit's stat points anew (health, attack and, but for towers, speed); the
		/// points add up as before; the price is UnitSlot's ResetStatsCost: a third of the rank
		/// prices paid, gold for a unit, stone and wood for a tower.
		/// </summary>
		object UnitReset(Match m, string body)
		{
			int id = Int(m, 1);
			UnitModel model = UnitModelOf(id);
			int[] grades = m.Groups[2].Value.Split('/', StringSplitOptions.RemoveEmptyEntries).Select(int.Parse).ToArray();
			UnitSlot unit = State.Unit(id);
			int statCount = IsTower(id) ? 2 : 3;
			if (grades.Length != statCount || grades.Sum() != LevelOf(unit) - 1)
				throw new Refusal(404);
			if (unit.stats.Any(s => s.upgradeEndTime != null))
				throw new Refusal(176);
			int gold = 0, wood = 0, stone = 0;
			for (int i = 1; i < LevelOf(unit); i++)
			{
				if (IsTower(id))
				{
					wood += model.RankTowerPricesWood[i];
					stone += model.RankTowerPricesStone[i];
				}
				else
					gold += model.RankPricesGold[i];
			}
			Pay(gold / 3, 0, wood / 3, stone / 3);
			for (int i = 0; i < statCount; i++)
				unit.stats[i].grade = grades[i];
			return new UnitReallocateStatsResult { wallet = State.wallet, unit = unit };
		}

		/// <summary>
		/// Raises a unit's or tower's star grade by one (up to UnitModel.LAST_GRADE), priced as a
		/// stat of that grade.
		/// </summary>
		object UnitTrain(Match m, string body)
		{
			int id = Int(m, 1), grade = Int(m, 2);
			UnitModel model = UnitModelOf(id);
			if (!IsUnlocked(id))
				throw new Refusal(401);
			UnitSlot unit = State.Unit(id);
			if (grade != unit.grade + 1)
				throw new Refusal(402);
			if (grade > UnitModel.LAST_GRADE)
				throw new Refusal(130);
			if (IsTower(id))
				Pay(0, 0, model.RankTowerPricesWood[grade], model.RankTowerPricesStone[grade]);
			else
				Pay(model.RankPricesGold[grade], 0, 0, 0);
			unit.grade = grade;
			return new UnitTrainResult { wallet = State.wallet, unitId = id, grade = grade };
		}

		/// <summary>
		/// A spell of the built spell tower rises a grade (up to 3) at once, for the rank's
		/// crystals, when the player's level allows the rank.
		/// </summary>
		object SpellUpgrade(Match m, string body)
		{
			int id = Int(m, 1), grade = Int(m, 2);
			SpellModel model = SpellModelOf(id);
			if (!IsSpellUnlocked(id))
				throw new Refusal(601);
			SpellSlotModel spell = State.Spell(id);
			if (grade != spell.grade + 1 || grade > SpellSlotModel.LAST_GRADE)
				throw new Refusal(602);
			int[] levels = { 0, model.levelForRank1, model.levelForRank2, model.levelForRank3 };
			int[] prices = { 0, model.rank1price, model.rank2price, model.rank3price };
			if (State.progress.level < levels[grade])
				throw new Refusal(603);
			Pay(0, 0, 0, 0, prices[grade]);
			spell.grade = grade;
			spell.upgradeEndTime = null;
			return new SpellUpgradeResult { crystal = State.wallet.crystal, spellId = id, grade = grade };
		}

		object SpellState(int id)
		{
			SpellModelOf(id);
			return new CheckSpellUpgradeResult { wallet = State.wallet, spell = State.Spell(id) };
		}

		object SpellBuy(Match m, string body)
		{
			int id = Int(m, 1), count = Int(m, 2);
			SpellModel model = SpellModelOf(id);
			if (!IsSpellUnlocked(id))
				throw new Refusal(601);
			if (count < 1)
				throw new Refusal(131);
			Pay(0, 0, 0, 0, model.crystalPrice * count);
			SpellSlotModel spell = State.Spell(id);
			spell.count += count;
			return new BuySpellResult { crystal = State.wallet.crystal, spellId = id, count = spell.count };
		}
		#endregion

		#region queues
		/// <summary>
		/// Moves what is done by now out of the queue into the counts, and gives every count.
		/// </summary>
		List<EntityCount> Produce(bool spells)
		{
			List<EntityProduction> queue = spells ? State.spellProductionQueue : State.unitTrainQueue;
			long now = Now;
			foreach (EntityProduction done in queue.Where(x => x.productionEndTime <= now).ToList())
			{
				queue.Remove(done);
				if (spells)
					State.Spell(done.id).count++;
				else
					State.Unit(done.id).count++;
			}
			return spells
				? State.spells.Select(x => new EntityCount { id = x.id, count = x.count }).ToList()
				: State.units.Select(x => new EntityCount { id = x.id, count = x.count }).ToList();
		}

		object QueueCheck(bool spells)
		{
			List<EntityCount> counts = Produce(spells);
			return new EntityProductionCheckResult { queue = spells ? State.spellProductionQueue : State.unitTrainQueue, counts = counts };
		}

		/// <summary>
		/// action &gt; 0 queues one, else takes back the last queued one of that id and refunds it.
		/// A unit: unlocked, at most three unit types hired or queued, within the castle's
		/// unitQueueTotalUnits, its food paid; it is trained productionTime seconds after the one
		/// before it. A spell: unlocked, its crystals paid, made at once.
		/// </summary>
		object QueueEdit(bool spells, string body)
		{
			var data = Body<EntityProductionEditData>(body);
			if (data == null || data.actions == null || data.actions.Length == 0)
				throw new Refusal(1001);
			List<EntityCount> counts = Produce(spells);
			List<EntityProduction> queue = spells ? State.spellProductionQueue : State.unitTrainQueue;
			foreach (QueueAction action in data.actions)
			{
				if (action.action > 0)
				{
					long start = queue.Count == 0 ? Now : queue.Max(x => x.productionEndTime);
					if (spells)
					{
						SpellModel model = SpellModelOf(action.id);
						if (!IsSpellUnlocked(action.id))
							throw new Refusal(601);
						Pay(0, 0, 0, 0, model.crystalPrice);
						queue.Add(new EntityProduction { id = action.id, productionEndTime = Now });
						continue;
					}
					UnitModel unit = UnitModelOf(action.id);
					if (!IsUnlocked(action.id))
						throw new Refusal(401);
					var types = new HashSet<int>(State.units.Where(x => x.count > 0).Select(x => x.id).Concat(queue.Select(x => x.id)));
					if (!types.Contains(action.id) && types.Count >= 3)
						throw new Refusal(1002);
					int? total = GradeOf(1).unitQueueTotalUnits;
					if (total != null && State.units.Sum(x => x.count) + queue.Count >= total)
						throw new Refusal(1002);
					Pay(0, HirePrice(action.id, unit.battleFoodPrice), 0, 0);
					queue.Add(new EntityProduction { id = action.id, productionEndTime = start + (unit.productionTime ?? 0) * 1000L });
				}
				else
				{
					EntityProduction last = queue.Where(x => x.id == action.id).OrderBy(x => x.productionEndTime).LastOrDefault();
					if (last == null)
						continue;
					queue.Remove(last);
					if (spells)
						State.wallet.crystal += SpellModelOf(action.id).crystalPrice;
					else
						State.wallet.food += HirePrice(action.id, UnitModelOf(action.id).battleFoodPrice);
				}
			}
			return new EntityProductionEditResult { wallet = State.wallet, queue = queue, counts = counts };
		}

		/// <summary>
		/// Ends the whole queue now for the crystals of the time left on its last entry.
		/// </summary>
		object QueueFinish(bool spells)
		{
			List<EntityProduction> queue = spells ? State.spellProductionQueue : State.unitTrainQueue;
			if (queue.Count > 0)
			{
				Pay(0, 0, 0, 0, CrystalsToFinish(queue.Max(x => x.productionEndTime)));
				foreach (EntityProduction entry in queue)
					entry.productionEndTime = Now;
			}
			List<EntityCount> counts = Produce(spells);
			return new EntityProductionFinishResult { wallet = State.wallet, queue = queue, counts = counts, version = State.version };
		}
		#endregion

		#region defence
		/// <summary>
		/// Puts a workshop tower into one of the three tower slots (1-3) of the defence, for the
		/// tower's wood and stone; a slot holds one tower until it is destroyed.
		/// </summary>
		object TowerSet(Match m, string body)
		{
			int slot = Int(m, 1), id = Int(m, 2);
			if (slot < 1 || slot > State.defense.towers.Length)
				throw new Refusal(700);
			UnitModel model = UnitModelOf(id);
			if (!IsTower(id) || !IsUnlocked(id))
				throw new Refusal(702);
			UnitSlot current = State.defense.towers[slot - 1];
			if (current != null && current.id != 0)
				throw new Refusal(701);
			Pay(0, 0, HirePrice(id, model.battleWoodPrice), HirePrice(id, model.battleStonePrice));
			State.defense.towers[slot - 1] = State.Unit(id).Clone();
			return new TowerSetResult { wallet = State.wallet, towers = State.defense.towers };
		}

		object TowerDestroy(Match m, string body)
		{
			int slot = Int(m, 1);
			if (slot < 1 || slot > State.defense.towers.Length)
				throw new Refusal(700);
			State.defense.towers[slot - 1] = new UnitSlot();
			return new TowerDestroyResult { towers = State.defense.towers };
		}

		Wave WaveOf(int waveId)
		{
			if (waveId < 1 || waveId > State.defense.waves.Count)
				throw new Refusal(500);
			return State.defense.waves[waveId - 1];
		}

		/// <summary>
		/// Sets a wave's units (one unit on all places, or the posted list slot by slot, the places
		/// after it empty): a wave the garrison's grade allows, unlocked units. New waves start at morale
		/// grade 1.
		/// </summary>
		object WaveSet(int waveId, List<int> ids, int unitId)
		{
			Grade garrison = GradeOf(11);
			if (waveId < 1 || garrison == null || waveId > (garrison.wavesCount ?? 0))
				throw new Refusal(500);
			int[] units = new int[Math.Max(3, ids == null ? 0 : ids.Count)];
			for (int i = 0; i < units.Length; i++)
				units[i] = ids == null ? unitId : i < ids.Count ? ids[i] : 0;
			foreach (int id in units)
				if (id != 0 && (UnitModelOf(id) == null || !IsUnlocked(id)))
					throw new Refusal(401);
			while (State.defense.waves.Count < waveId)
				State.defense.waves.Add(new Wave { moraleGrade = 1 });
			State.defense.waves[waveId - 1].units = units;
			return new UnitsSetResult { waveId = waveId, units = units, wallet = State.wallet, seasonEndTime = State.seasonEndTime, version = State.version };
		}

		/// <summary>
		/// A wave's morale rises a grade at once (up to the content's grades), for the gold
		/// WavesModel.moraleGoldPerGrade gives at its grade.
		/// </summary>
		object WaveUpgrade(Match m, string body)
		{
			int waveId = Int(m, 1), grade = Int(m, 2);
			Wave wave = WaveOf(waveId);
			if (wave.moraleGrade >= content.waves.moralePerGrade.Count)
				throw new Refusal(503);
			if (grade != wave.moraleGrade + 1)
				throw new Refusal(502);
			Pay(content.waves.moraleGoldPerGrade[wave.moraleGrade], 0, 0, 0);
			wave.moraleGrade = grade;
			return new WaveUpgradeResult { wallet = State.wallet, waveId = waveId, wave = wave };
		}

		DefenseNodeModel NodeAt(int x, int y)
		{
			return State.defense.objects == null ? null : State.defense.objects.FirstOrDefault(n => n != null && n.x == x && n.y == y);
		}

		/// <summary>
		/// Every defence command may carry the layout the client changed meanwhile; it replaces
		/// the kept one first, within the garrison's tower and barrier counts.
		/// </summary>
		void TakeNodes(DefenseNodeModel[] nodes)
		{
			if (nodes == null)
				return;
			Grade garrison = GradeOf(11);
			if (garrison == null)
				throw new Refusal(900);
			if (nodes.Count(n => n != null && n.object_type == (int)DefenseModel.NodeType.tower) > (garrison.towersCount ?? 0)
				|| nodes.Count(n => n != null && n.object_type == (int)DefenseModel.NodeType.barrier) > (garrison.barriersCount ?? 0))
				throw new Refusal(901);
			State.defense.objects = nodes;
		}

		/// <summary>
		/// Builds a tower on a free node for its wood and stone.
		/// </summary>
		object DefenseBuy(Match m, string body)
		{
			var data = Body<DefenseBuyCommand.Data>(body);
			TakeNodes(data.nodes);
			Grade garrison = GradeOf(11);
			if (garrison == null)
				throw new Refusal(900);
			UnitModel model = UnitModelOf(data.build_id);
			if (!IsTower(data.build_id) || !IsUnlocked(data.build_id))
				throw new Refusal(702);
			DefenseNodeModel node = NodeAt(data.x, data.y);
			if (data.x < 0 || data.y < 0 || (node != null && node.object_type != 0))
				throw new Refusal(902);
			DefenseNodeModel[] objects = State.defense.objects ?? new DefenseNodeModel[0];
			if (objects.Count(n => n != null && n.object_type == (int)DefenseModel.NodeType.tower) >= (garrison.towersCount ?? 0))
				throw new Refusal(901);
			Pay(0, 0, HirePrice(data.build_id, model.battleWoodPrice), HirePrice(data.build_id, model.battleStonePrice));
			if (node == null)
				State.defense.objects = objects.Concat(new[] { node = new DefenseNodeModel { x = data.x, y = data.y } }).ToArray();
			node.object_type = (int)DefenseModel.NodeType.tower;
			node.object_id = data.build_id;
			return new DefenseSyncResult { nodes = State.defense.objects, wallet = State.wallet };
		}

		/// <summary>
		/// Takes a node away; a tower gives back half its price.
		/// </summary>
		object DefenseSell(Match m, string body)
		{
			var data = Body<DefenseSellCommand.Data>(body);
			TakeNodes(data.nodes);
			DefenseNodeModel node = NodeAt(data.sellX, data.sellY);
			if (node == null)
				throw new Refusal(900);
			State.defense.objects = State.defense.objects.Where(n => n != node).ToArray();
			if (node.object_type == (int)DefenseModel.NodeType.tower)
			{
				UnitModel model = UnitModelOf(node.object_id);
				State.wallet.wood += HirePrice(node.object_id, model.battleWoodPrice) / 2;
				State.wallet.stone += HirePrice(node.object_id, model.battleStonePrice) / 2;
			}
			return new DefenseSyncResult { nodes = State.defense.objects, wallet = State.wallet };
		}

		object DefenseRepair(Match m, string body)
		{
			var data = Body<DefenseRepairCommand.Data>(body);
			TakeNodes(data.nodes);
			if (NodeAt(data.repairX, data.repairY) == null)
				throw new Refusal(900);
			return new DefenseSyncResult { nodes = State.defense.objects, wallet = State.wallet };
		}

		object DefenseSync(Match m, string body)
		{
			var data = Body<DefenseSyncCommand.Data>(body);
			if (data.nodes == null)
				State.defense.objects = null;
			TakeNodes(data.nodes);
			return new DefenseSyncResult { nodes = State.defense.objects, wallet = State.wallet };
		}

		/// <summary>
		/// A shield of duration hours, one crystal an hour, added to the one running.
		/// </summary>
		object Shield(Match m, string body)
		{
			int hours = Int(m, 1);
			if (hours < 1)
				throw new Refusal(131);
			Pay(0, 0, 0, 0, hours);
			State.defenseDate = Math.Max(Now, State.defenseDate) + hours * 3600000L;
			return new DefenseShieldResult { defenseDate = State.defenseDate, crystal = State.wallet.crystal };
		}
		#endregion
	}
}
