// The town jobs from the host's town scene against the game server stand-in: collecting resources,
// upgrading a building, training units, upgrading units, spells and the garrison; then the rules
// they rest on (amounts and prices from the content, timers ending, preconditions, refusals).
using System;
using models.user;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
	/// <summary>
	/// Each test drives the town through taps, the way a player would, and then checks both sides:
	/// S(h) is the server's state and UserModel.Instance is the client's copy. The wallet figures
	/// in these tests show a starting wallet of 500 gold, 500 wood, 300 food and 100 crystals.
	/// </summary>
	public class TownTests
	{
		// A player past the tutorial (Host.Program.PastTutorial, as the host's --town), the server's
		// state changed by setup before the start signs in; returns once the town has loaded.
		static Harness Town(Action<GameServer.State> setup = null)
		{
			var h = new Harness();
			// PastTutorial runs before setup, so setup can override anything it sets. Both run
			// before RunUntil, so the sign-in sees the changed state.
			Host.Program.PastTutorial(h.server);
			if (setup != null)
				setup(h.server.State);
			// Waiting for Loaded as well as the scene name makes sure the town's buildings exist
			// before the first tap; the five extra frames let the UI settle.
			Assert.True(h.RunUntil(() => h.Scene == "Town" && PlayerTownStructure.thisStatic != null && PlayerTownStructure.thisStatic.Loaded));
			h.Frames(5);
			return h;
		}

		static PlayerTownStructure T
		{
			get { return PlayerTownStructure.thisStatic; }
		}

		static GameServer.State S(Harness h)
		{
			return h.server.State;
		}

		// Taps the object of a component of the scene by its path, as the host's tap line does.
		static void Tap(Harness h, Component c)
		{
			// The path is passed as the assert message, so a failed tap names the object it could
			// not reach.
			Assert.True(h.Tap(Host.Program.Path(c.transform)), Host.Program.Path(c.transform));
		}

		static void Open(Harness h, int buildingId)
		{
			// A tap on the map while the camera is close on a building only takes it back out.
			UITownMapBuildingStructure building = UITownMapBuildingStructure.buildings[buildingId];
			Tap(h, building);
			// If the first tap only moved the camera, the second tap waits until the camera stops,
			// because a tap while it is still moving would not select the building.
			if (UITownBuildingMenu.selectedBuilding != building)
			{
				Assert.True(h.RunUntil(() => !UITownCamera.thisStatic.inMotion));
				Tap(h, building);
			}
			// The upgrade button of the building menu opens the info window that the tests read
			// prices and states from.
			Tap(h, T.buildingMenu.upgradeButton);
			h.Frames(5);
		}

		[Fact]
		public void TappingTheGoldMinesBadgeCollectsWhatItGathered()
		{
			using (var h = Town())
			{
				UITownMapBuildingStructureResource mine = T.goldToCollect;
				int gathered = mine.CurrentValue;
				Assert.True(mine.collectBadge.Enabled);
				Tap(h, mine.iconCollector);
				Assert.True(h.RunUntil(() => S(h).wallet.gold > 500 && UserModel.Instance.wallet.gold == S(h).wallet.gold));
				// The wallet started at 500 gold, so the rise is what the mine held. One more unit
				// is allowed because the mine can gather another unit between the read and the
				// tap.
				Assert.InRange(S(h).wallet.gold - 500, gathered, gathered + 1);
				h.Frames(20);
				Assert.Equal(S(h).wallet.gold.ToString(), T.gold.currentValueLabel.text);
				Assert.Equal(0, mine.CurrentValue);
				Assert.False(mine.collectBadge.Enabled);
				NoExceptions();
			}
		}

		[Fact]
		public void UpgradingTheGoldMineRunsItsTimerAndFinishingItPaysCrystals()
		{
			using (var h = Town())
			{
				Open(h, 2);
				UITownBuildingInfoWindow info = T.buildingInfo;
				Assert.True(info.gameObject.activeInHierarchy);
				Assert.Equal("100", info.upgradeButton.woodLabel.text);
				Assert.Equal("5MINUTES_SHORT", info.upgradeTimeLabel.text);
				Tap(h, info.upgradeButton);
				Assert.True(h.RunUntil(() => UserModel.Instance.GetBuildingWithId(2).IsBuildingUpgrading));
				Assert.Equal(400, S(h).wallet.wood);
				// Five minutes is 300000 ms; the lower bound allows up to 5 s between the server
				// setting the end time and this check.
				Assert.InRange(S(h).Building(2).upgradeEndTime.Value - GameServer.Server.Now, 295000, 300000);
				Assert.True(UITownMapBuildingStructure.buildings[2].progressBar.gameObject.activeSelf);
				Tap(h, T.buildingMenu.finishUpgradeButton);
				Assert.True(h.RunUntil(() => T.buildingMenu.captionLabel.text == "BUILDING_CAPTION_GOLDMINE (2)"));
				Assert.Equal(2, S(h).Building(2).grade);
				Assert.Null(S(h).Building(2).upgradeEndTime);
				// Finishing the upgrade early costs 1 crystal: 100 - 1 = 99.
				Assert.Equal(99, S(h).wallet.crystal);
				NoExceptions();
			}
		}

		[Fact]
		public void HiringInTheTownSquareQueuesUnitsAndFinishingPutsThemInTheSquad()
		{
			using (var h = Town())
			{
				Tap(h, T.townSquare);
				UITownSquareWindow square = T.townSquareWindow;
				Assert.True(square.gameObject.activeInHierarchy);
				Assert.True(h.Tap("Entry 00, id = 1"));
				Assert.True(h.Tap("Entry 00, id = 1"));
				Tap(h, FindObjectOf<WindowsSharedGroup>().closeButton);
				// The two hires reach the server only after the window closes. Food drops by 10
				// per unit: 300 - 2 × 10 = 280.
				Assert.True(h.RunUntil(() => S(h).unitTrainQueue.Count == 2 && UserModel.Instance.unitTrainQueue.Count == 2));
				Assert.Equal(280, S(h).wallet.food);
				Assert.True(T.IsUnitSelectedForBattle(1));
				Tap(h, T.townSquare);
				Tap(h, square.speedUpButton);
				Assert.True(h.RunUntil(() => UserModel.Instance.GetUnitById(1).count == 2));
				Assert.Empty(S(h).unitTrainQueue);
				Assert.Contains(1, UserModel.Instance.GetHiredUnits());
				// The speed-up finishes both queued units for 1 crystal.
				Assert.Equal(99, S(h).wallet.crystal);
				// A unit taken off the queue while its hiring is still on the way is taken off on the server too.
				Assert.True(UICamera.Tap(Host.Program.FindPath("Entry 00, id = 1")));
				Assert.True(T.RemoveBattleUnit(1));
				Assert.True(h.RunUntil(() => UserModel.Instance.unitTrainQueue.Count == 1));
				// The first wait sees the local hire added, and the second sees it removed again.
				Assert.True(h.RunUntil(() => UserModel.Instance.unitTrainQueue.Count == 0));
				Assert.Empty(S(h).unitTrainQueue);
				NoExceptions();
			}
		}

		[Fact]
		public void UpgradingAWarriorsStatsPaysGoldAndItsPointsCanBeSpentAnew()
		{
			using (var h = Town())
			{
				Tap(h, T.townSquare);
				Assert.True(h.Tap("Entry 00, id = 1/infoButton"));
				UITownUnitInfoWindow info = T.unitInfo;
				UITownProgressBar[] bars = { info.healthProgressBar, info.damageProgressBar };
				for (int stat = 0; stat < 2; stat++)
				{
					// Health training costs 100 gold and damage costs 200, with waits of 60 s and
					// 120 s. The lower bound allows 5 s of delay.
					Assert.Equal((100 * (stat + 1)).ToString(), info.trainGoldLabel.text);
					Tap(h, bars[stat].upgradeButton);
					Tap(h, T.showMeHow.confirmUpgrade.confirmButton);
					Assert.True(h.RunUntil(() => S(h).Unit(1).stats[stat].upgradeEndTime != null && info.finishUpgradeButton.gameObject.activeSelf));
					Assert.InRange(S(h).Unit(1).stats[stat].upgradeEndTime.Value - GameServer.Server.Now, (stat + 1) * 60000 - 5000, (stat + 1) * 60000);
					Tap(h, info.finishUpgradeButton);
					Assert.True(h.RunUntil(() => UserModel.Instance.GetUnitById(1).stats[stat].grade == 1 && info.reallocateButton.gameObject.activeSelf));
				}
				// Gold goes 500 - 100 - 200 = 200, and each early finish costs 1 crystal (100 →
				// 98). The two grades make the unit level 3.
				Assert.Equal(200, S(h).wallet.gold);
				Assert.Equal(98, S(h).wallet.crystal);
				Assert.Equal("3", info.unitLevelLabel.text);
				Tap(h, info.reallocateButton);
				Tap(h, info.speedProgressBar.upgradeButton);
				Tap(h, info.speedProgressBar.upgradeButton);
				Tap(h, info.reallocateOKButton);
				// Reallocating moves both points to speed (stat 2) and leaves health and damage at
				// grade 0. It costs 100 gold: 200 → 100.
				Assert.True(h.RunUntil(() => S(h).Unit(1).stats[2].grade == 2));
				Assert.Equal(0, S(h).Unit(1).stats[0].grade + S(h).Unit(1).stats[1].grade);
				Assert.Equal(100, S(h).wallet.gold);
				NoExceptions();
			}
		}

		[Fact]
		public void TheSpellTowerSellsSpellsWhenItClosesAndUpgradesThem()
		{
			// The setup gives the spell tower grade 1 and the player 5 heal spells before the town
			// loads.
			using (var h = Town(s => { s.Building(6).grade = 1; s.Spell(1).count = 5; }))
			{
				Tap(h, UITownMapBuildingStructure.buildings[6]);
				Tap(h, T.buildingMenu.spellsButton);
				UITownSpellTowerWindowShopEntry heal = T.spellTowerWindow.shopEntries[0];
				Tap(h, heal.buyButton);
				Tap(h, heal.buyButton);
				// Crystals are still 100 after both buys, so the purchases are sent only when the
				// window closes.
				Assert.Equal(100, S(h).wallet.crystal);
				Tap(h, FindObjectOf<WindowsSharedGroup>().closeButton);
				Assert.True(h.RunUntil(() => S(h).Spell(1).count == 7 && UserModel.Instance.GetSpellById(1).count == 7));
				// Two heals cost 10 crystals (100 → 90), and the upgrade that follows costs
				// another 10 (90 → 80).
				Assert.Equal(90, S(h).wallet.crystal);
				Tap(h, T.buildingMenu.spellsButton);
				Tap(h, heal.upgradeButton);
				Tap(h, T.spellInfo.upgradeSpellButton);
				Assert.True(h.RunUntil(() => S(h).Spell(1).grade == 1 && UserModel.Instance.GetSpellById(1).grade == 1));
				Assert.Equal(80, S(h).wallet.crystal);
				NoExceptions();
			}
		}

		[Fact]
		public void TheGarrisonBuildsATowerAndSetsAndUpgradesASquad()
		{
			using (var h = Town())
			{
				Tap(h, UITownMapBuildingStructure.buildings[11]);
				Tap(h, T.buildingMenu.garrisonTowersButton);
				UITownGarrisonTowersWindow towers = T.garrisonTowers;
				Tap(h, towers.towerArrayPlayer[0]);
				Tap(h, towers.towerArrayShop[1]);
				Tap(h, towers.towerArrayPlayer[0].buttonBuild);
				// Building tower 13 in the first slot costs 100 wood: 500 → 400.
				Assert.True(h.RunUntil(() => S(h).defense.towers[0].id == 13 && UserModel.Instance.defense.towers[0].id == 13));
				Assert.Equal(400, S(h).wallet.wood);
				Tap(h, FindObjectOf<WindowsSharedGroup>().closeButton);
				h.Frames(10);

				Tap(h, T.buildingMenu.garrisonUnitsButton);
				GarrisonSquad squad = T.garrisonUnits.squadList[0];
				Tap(h, squad.unitList[0].buttonDismiss);
				Tap(h, squad.unitList[0]);
				Assert.True(h.Tap("Squad 1/unitShop/unitGrid/Entry 01, id = 4"));
				Tap(h, FindObjectOf<WindowsSharedGroup>().closeButton);
				Assert.True(h.RunUntil(() => UserModel.Instance.defense.waves[0].units[0] == 4));
				// Only the first unit of wave 0 was replaced, with unit 4; the other two slots
				// keep unit 1.
				Assert.Equal(new[] { 4, 1, 1 }, S(h).defense.waves[0].units);
				h.Frames(10);
				Tap(h, T.buildingMenu.garrisonUnitsButton);
				Assert.Equal("6/10", squad.moraleLabel.text);
				Tap(h, squad.upgradeWaveButton);
				Tap(h, T.squadUpgrade.upgradeButton);
				Assert.True(h.RunUntil(() => UserModel.Instance.defense.waves[0].moraleGrade == 2));
				Assert.Equal(2, S(h).defense.waves[0].moraleGrade);
				// Raising the wave's morale grade to 2 costs 100 gold: 500 → 400.
				Assert.Equal(400, S(h).wallet.gold);
				NoExceptions();
			}
		}

		[Fact]
		public void CollectingTakesTheGatheredAmountUpToTheMineAndRefusesFullStorageOrNothing()
		{
			long hourAgo = GameServer.Server.Now - 3600000;
			// Wood and gold last collected an hour ago, food just now. Gold already sits at 1000,
			// which the test expects to count as full storage.
			using (var h = Town(s => { s.wallet.gold = 1000; s.wallet.goldTime = s.wallet.woodTime = hourAgo; s.wallet.foodTime = GameServer.Server.Now; }))
			{
				// One unit per resourceTick * 10 ms (360 here): an hour makes 1000, the mine holds 500.
				Assert.Equal(500, T.woodToCollect.CurrentValue);
				Tap(h, T.woodToCollect.iconCollector);
				Assert.True(h.RunUntil(() => UserModel.Instance.wallet.wood == 1000));
				Assert.Equal(1000, S(h).wallet.wood);

				Tap(h, T.goldToCollect.iconCollector);
				h.Frames(10);
				Assert.True(T.showMeHow.gameObject.activeSelf);
				// The refusal leaves goldTime untouched, so nothing counted as collected on the
				// server.
				Assert.EndsWith("SMH_STORAGE_IS_FULL", T.showMeHow.text.text);
				Assert.Equal(hourAgo, S(h).wallet.goldTime);

				Tap(h, UITownMapBuildingStructure.buildings[3]);
				Assert.Equal("0", T.buildingMenu.collectButton.label.text);
				// With nothing gathered the collect button shows "0" and the tap is not taken, so
				// food stays at 300.
				Assert.False(h.Tap(Host.Program.Path(T.buildingMenu.collectButton.transform)));
				Assert.Equal(300, S(h).wallet.food);
				NoExceptions();
			}
		}

		[Fact]
		public void FillingAStorageForCrystalsPaysTheCastlesRate()
		{
			using (var h = Town())
			{
				// No window of the client sends a fill (the shop has only its crystal page): the
				// command runs as the code has it.
				bool done = false;
				new Command.user.WoodFillCommand(100).Run(null, result => done = true);
				Assert.True(h.RunUntil(() => done));
				// The fill brings wood to 1000 and takes 50 crystals (100 → 50), on the client and
				// on the server alike.
				Assert.Equal(1000, UserModel.Instance.wallet.wood);
				Assert.Equal(50, UserModel.Instance.wallet.crystal);
				Assert.Equal(50, S(h).wallet.crystal);
			}
		}

		[Fact]
		public void AnUpgradeWaitsForTheLevelAndForTheUpgradeRunning()
		{
			using (var h = Town())
			{
				UITownBuildingInfoWindow info = T.buildingInfo;
				Open(h, 2);
				Tap(h, info.upgradeButton);
				Assert.True(h.RunUntil(() => S(h).Building(2).upgradeEndTime != null));
				Open(h, 4);
				// While building 2 is upgrading, building 4 shows "upgrade in progress" instead of
				// an upgrade button, and the server gets no upgrade for it.
				Assert.Equal("BUILDING_UPGRADE_IN_PROGRESS", info.castleUpgradeLabel.text);
				Assert.True(info.showButton.gameObject.activeSelf);
				Assert.False(info.upgradeButton.gameObject.activeSelf);
				Assert.Null(S(h).Building(4).upgradeEndTime);
				// The end time is moved into the past on both the server and the client, so the
				// client's timer ends the upgrade without a speed-up.
				S(h).Building(2).upgradeEndTime = UserModel.Instance.GetBuildingWithId(2).upgradeEndTime = GameServer.Server.Now - 1000;
				Assert.True(h.RunUntil(() => UserModel.Instance.GetBuildingWithId(2).grade == 2));

				Open(h, 1);
				// The castle (building 1) needs a higher player level, so its info window shows
				// the required level instead of the upgrade button.
				Assert.Equal(UITownBuildingInfoWindow.State.UpgradeNotAvailable, info.thisState);
				Assert.Equal("REQUIRES_NTH_LEVEL", info.castleUpgradeLabel.text);
				Assert.False(info.upgradeButton.gameObject.activeSelf);
				Tap(h, info.showButton);
				h.Frames(10);
				Assert.EndsWith("SMH_PLAYER_LEVEL_REQUIRED_CASTLE", T.showMeHow.text.text);
				Assert.Null(S(h).Building(1).upgradeEndTime);
				NoExceptions();
			}
		}

		[Fact]
		public void ACastleUpgradeEndsWhenItsTimeHasComeAndShowsWhatItUnlocks()
		{
			// Level 2 meets the castle's requirement, so the upgrade can start.
			using (var h = Town(s => s.progress.level = 2))
			{
				Open(h, 1);
				Tap(h, T.buildingInfo.upgradeButton);
				Assert.True(h.RunUntil(() => UserModel.Instance.GetBuildingWithId(1).IsBuildingUpgrading));
				Assert.Equal(300, S(h).wallet.stone);
				// The castle upgrade takes ten minutes, 600000 ms, with 5 s allowed for delay.
				Assert.InRange(S(h).Building(1).upgradeEndTime.Value - GameServer.Server.Now, 595000, 600000);
				long past = GameServer.Server.Now - 1000;
				S(h).Building(1).upgradeEndTime = UserModel.Instance.GetBuildingWithId(1).upgradeEndTime = past;
				Assert.True(h.RunUntil(() => T.castleUpgradeFinishWindow.gameObject.activeInHierarchy));
				// The finish window lists the buildings that castle grade 2 unlocks, one grid
				// child for each.
				int unlocked = ProjectSettingsDbCastle.unlocks[2].buildingIDs.Length;
				Assert.True(h.RunUntil(() => T.castleUpgradeFinishWindow.buildingGrid.transform.childCount == unlocked, 100));
				Assert.Equal(2, UserModel.Instance.GetBuildingWithId(1).grade);
				Assert.Equal(2, S(h).Building(1).grade);
				// Crystals stay at 100 because the timer ran out on its own and no speed-up was
				// bought.
				Assert.Equal(100, S(h).wallet.crystal);

				// The crystals that finish a wait: linear between the content's (minutes, price) points.
				Assert.Equal(1, UITownBuildingInfoWindow.GetRequiredCrystal(1));
				Assert.Equal(5, UITownBuildingInfoWindow.GetRequiredCrystal(30));
				Assert.Equal(20, UITownBuildingInfoWindow.GetRequiredCrystal(150));
				// The price points run 1 minute → 1 crystal, 30 → 5, 150 → 20 and 2000 → 132.
				Assert.Equal(132, UITownBuildingInfoWindow.GetRequiredCrystal(2000));
				NoExceptions();
			}
		}

		[Fact]
		public void MissingWoodIsBoughtWithCrystalsAndTooFewCrystalsAreRefused()
		{
			// Each crystal amount gets its own harness: the 100 wood upgrade is 40 wood short of
			// the 60 held, and the test expects that shortfall to cost 4 crystals.
			foreach (int crystals in new[] { 100, 3 })
				using (var h = Town(s => { s.wallet.wood = 60; s.wallet.crystal = crystals; }))
				{
					Open(h, 2);
					Tap(h, T.buildingInfo.upgradeButton);
					ShowMeHow_BuyResources offer = T.showMeHow.buyResources;
					Assert.True(offer.gameObject.activeInHierarchy);
					Assert.Equal("4", offer.crystalsValue.text);
					Tap(h, offer.buyButton);
					h.Frames(20);
					if (crystals == 3)
					{
						Assert.True(T.showMeHow.buyCrystals.gameObject.activeInHierarchy);
						// With 3 crystals the player lacks 1 of the 4, so the crystal shop opens.
						// Nothing is spent and the upgrade does not start.
						Assert.Equal("1", T.showMeHow.buyCrystals.lackValue.text);
						Assert.Null(S(h).Building(2).upgradeEndTime);
						Assert.Equal(60, S(h).wallet.wood);
						continue;
					}
					Assert.True(h.RunUntil(() => UserModel.Instance.GetBuildingWithId(2).IsBuildingUpgrading));
					// The 60 wood plus the 40 bought cover the 100 price exactly, leaving 0 wood
					// and 100 - 4 = 96 crystals.
					Assert.Equal(0, S(h).wallet.wood);
					Assert.Equal(96, S(h).wallet.crystal);
					Assert.Equal(96, UserModel.Instance.wallet.crystal);
					NoExceptions();
				}
		}

		[Fact]
		public void QueuedUnitsAreReadyOneAfterAnotherAndTheCheckCountsThoseDone()
		{
			using (var h = Town())
			{
				Tap(h, T.townSquare);
				Assert.True(h.Tap("Entry 00, id = 1"));
				Assert.True(h.Tap("Entry 00, id = 1"));
				Tap(h, FindObjectOf<WindowsSharedGroup>().closeButton);
				Assert.True(h.RunUntil(() => UserModel.Instance.unitTrainQueue.Count == 2));
				// A first-level unit costs its battle food price (no hire price before its first rank).
				Assert.Equal(10, PlayerTownStructure.GetUnitCostFood(1));
				Assert.Equal(280, S(h).wallet.food);
				var queue = S(h).unitTrainQueue;
				// Units train one after another, 10 s each, so the second unit ends 10000 ms after
				// the first.
				Assert.Equal(10000, queue[1].productionEndTime - queue[0].productionEndTime);
				Assert.True(T.townSquare.unitProgressBar.gameObject.activeSelf);

				long past = GameServer.Server.Now - 1000;
				// The end times move into the past in both queues, so the client's check and the
				// server agree that both units are done.
				foreach (var entry in queue)
					entry.productionEndTime = past;
				foreach (var entry in UserModel.Instance.unitTrainQueue)
					entry.productionEndTime = past;
				Assert.True(h.RunUntil(() => UserModel.Instance.GetUnitById(1).count == 2));
				Assert.Empty(UserModel.Instance.unitTrainQueue);
				h.Frames(2);
				Assert.False(T.townSquare.unitProgressBar.gameObject.activeSelf);
				// No crystals were spent, because both units finished on their own timers.
				Assert.Equal(100, S(h).wallet.crystal);
				NoExceptions();
			}
		}

		static void NoExceptions()
		{
			Assert.True(EngineLoop.exceptions.Count == 0, string.Join("\n", EngineLoop.exceptions));
		}

		/// <summary>
		/// Named T1 so it does not clash with the T property.
		/// </summary>
		static T1 FindObjectOf<T1>() where T1 : Component
		{
			return Harness.Find<T1>();
		}
	}
}
