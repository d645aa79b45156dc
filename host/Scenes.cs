// The start (host): the game's scenes, built in code in place of the engine's scene files. Each scene
// names its root objects; Builder fills their fields; the lines after FillAll set only what the
// game's code needs by name, count or value.
using System;
using System.Collections.Generic;
using UnityEngine;
using Rendering;
using static Host.Builder;

namespace Host
{
	public static class Scenes
	{
		public const string Defense = "Defense constructor scene";

		// Scene names in build order; a campaign's "PvE_<sceneId>_Scene" joins before the defence
		// constructor when the code first loads it (the levels come with the content).
		public static void Register()
		{
			EngineLoop.sceneNames = new[] { "Startup", "Town", "PvP", "PvE_Elf_Scene", Defense };
			EngineLoop.sceneBuilder = Build;
			popups.Add("ShowMeHow");
			Clear();
			AddResources();
		}

		// The prefabs and assets the code loads by path, where a blank one would not do.
		static void AddResources()
		{
			foreach (string name in ProjectSettingsDbUnits.prefabs)
			{
				if (name == "") continue;
				EngineLoop.AddResource(name, Unit(name));
			}
			EngineLoop.AddResource("Buildings/Banner", Unit("Banner"));
			HealthSprite health = Prefab<HealthSprite>("Health");
			EngineLoop.AddResource("Sprites/Health/Health", health);
			EngineLoop.AddResource("Sprites/Minimap/Minimap", Prefab<UIBattleMinimapIcon>("Minimap"));
			UISprite resource = Prefab<UISprite>("Resource");
			Child<UISprite>(resource, "Icon");
			Child<UILabel>(resource, "Label");
			EngineLoop.AddResource("Sprites/Resource", resource);
			EngineLoop.AddResource("Sprites/Stars", Prefab<Stars>("Stars"));
		}

		static GameObject Unit(string name)
		{
			UnitSettingsEffects unit = Prefab<UnitSettingsEffects>(name);
			unit.gameObject.AddComponent<Animator>();
			unit.healthSprite = "Health";
			unit.minimapSprite = "Minimap";
			return unit.gameObject;
		}

		static void Build(string name)
		{
			if (Array.IndexOf(EngineLoop.sceneNames, name) < 0)
			{
				var names = new List<string>(EngineLoop.sceneNames);
				names.Insert(names.IndexOf(Defense), name);
				EngineLoop.sceneNames = names.ToArray();
			}
			Clear();
			if (name == "Startup") Startup();
			else if (name == "Town") Town();
			else if (name.StartsWith("PvE_")) Battle();
			else if (name == "PvP" || name == Defense) DefenseConstructor();
			else throw new ArgumentException("no scene " + name);
		}

		// What every scene has: the UI camera, the windows panel, the alert label, the server-link
		// windows, the back key's handler and window, and a loader (its loading screen shown only in
		// the first scene).
		static ProjectSettingsSceneLoader Common(bool first)
		{
			UICamera ui = Root<UICamera>("GUI camera");
			Root<WindowsPanel>("Windows panel").transform.SetParent(ui.transform, false);
			Root<PopupAlertSystem>("Popup alert system");
			Root<ConnectionChecker>("Connection checker");
			Root<GlobalShortcuts>("Global shortcuts");
			Root<ApplicationCloseWindow>("Application close window");
			var loader = Root<ProjectSettingsSceneLoader>("Loader");
			loader.firstLevel = first;
			loader.gameObjectsToEnable = new[] { new GameObject("Loading screen") };
			loader.gameObjectsToEnable[0].transform.SetParent(loader.transform, false);
			loader.progressBar = Child<UISlider>(loader.gameObjectsToEnable[0].transform, "Progress bar");
			loader.progressLabel = Child<UILabel>(loader.gameObjectsToEnable[0].transform, "Progress label");
			With<LabelDotsAnimation>(Child<UILabel>(loader.gameObjectsToEnable[0].transform, "Dots label"));
			loader.gameObjectsToEnable[0].SetActive(first);
			return loader;
		}

		// Done after FillAll: the buttons that the scene wires to the code in the editor.
		static void CommonWiring()
		{
			WindowsSharedGroup shared = Find<WindowsPanel>().sharedGroup;
			shared.gameObject.SetActive(false);
			Name(shared, "Windows shared group");
			Name(shared.closeButton, "Close button");
			Name(shared.backButton, "Back button");
			ConnectionChecker checker = Find<ConnectionChecker>();
			Button(checker.serverCommandFailedWindow.transform, "Retry", checker.Retry);
			PopupAlertSystem alert = Find<PopupAlertSystem>();
			alert.label.gameObject.SetActive(false);
		}

		static void Startup()
		{
			Common(true);
			Root<AudioSingleton>("Audio");
			Root<PingServer>("Ping");
			Root<ProjectSettingsSpellEffects>("Spell effects").prefabs = new ProjectSettingsEffectPrefabs[5];
			FillAll();
			CommonWiring();
		}

		// The town: "UI town scene/GUI/" holds the map with a building named {id}{Type} for each of
		// the content's buildings, and the GUI camera with the HUD panel and the windows panel.
		static void Town()
		{
			Common(false);
			Root<GesturesListeners>("Gestures");
			Transform gui = Child<Transform>(Root<Transform>("UI town scene"), "GUI");
			Find<UICamera>().transform.SetParent(gui, false);
			Camera camera = Root<Camera>("Town camera");
			camera.tag = "MainCamera";
			camera.transform.SetParent(gui, false);
			UITownCamera townCamera = Add<UITownCamera>(camera);
			UIPanel map = Root<UIPanel>("Town map panel");
			map.transform.SetParent(gui, false);
			townCamera.scaleRoot = map.transform;
			UITownMapBuildings buildings = Child<UITownMapBuildings>(map, "Buildings");
			GameObject caption = Prefab<UITownBuildingCaption>("Building caption").gameObject;
			var collect = new UITownMapBuildingStructureResource[4];
			foreach (int id in ProjectSettingsDbBuildings.BuildingsScrollIds)
			{
				var building = Child<UITownMapBuildingStructure>(buildings, id + ProjectSettingsDbBuildings.GetTypeString(id));
				building.buildingId = id;
				building.buildingCaptionPrefab = caption;
				Grades(building, models.content.building.BuildingModel.GetById(id).grades.Count + 1);
				With<BoxCollider>(building);
				if (id >= 2 && id <= 5)
				{
					building.type = models.content.building.BuildingType.Resource;
					collect[id - 2] = With<UITownMapBuildingStructureResource>(building);
					collect[id - 2].type = (ResourceType)(id - 2);
					With<UITownMapResourceIcon>(collect[id - 2].resourceCollectBadge).gameObject.SetActive(false);
					Child<UISprite>(collect[id - 2].resourceLabelPrefab, "Icon");
				}
			}
			PlayerTownStructure town = Root<PlayerTownStructure>("HUD panel");
			town.goldToCollect = collect[0];
			town.ironToCollect = collect[1];
			town.woodToCollect = collect[2];
			town.stoneToCollect = collect[3];
			town.transform.SetParent(Find<UICamera>().transform, false);
			UIPanel hud = Add<UIPanel>(town);
			town.townMapPanel = map;
			town.mapChooserWindow = Map();
			Root<TooltipSystem>("Tooltips");
			Root<TownQuests>("Quests").transform.SetParent(hud.transform, false);
			Root<AttackLogChecker>("Attack log checker");
			Root<AvailableUpgradesChecker>("Available upgrades checker");
			Root<InboxChecker>("Inbox checker");
			Root<NewPVPSeasonChecker>("New PvP season checker");
			Menus.Windows(town);
			FillAll();
			Name(town.buildingInfo, "Building info window");
			Name(town.townSquareWindow, "Town Square Window");
			Name(town.spellTowerWindow, "Spell tower window");
			Name(town.unitsBuilding, "Building units window");
			Name(town.achievementsWindow, "Achievements window");
			Name(town.garrisonTowers, "Garrison towers window");
			Name(town.garrisonUnits, "Garrison units window");
			Name(town.pvpEnemyWindow, "PVP Enemy window");
			TownWindows(town);
			CampaignWindows(town);
			Child<UITownAttackButton>(hud, "Attack button");
			Child<UITownDefenseButton>(hud, "Defense button");
			// The shield's button offers a day's shield, one crystal an hour (ShowMeHow_BuyShield buys it).
			Name(town.shieldStructure, "Shield");
			town.showMeHow.buyShield.duration = 24;
			EventDelegate.Add(town.shieldStructure.button.onClick, () => town.showMeHow.SetBuyShield(24));
			Child<UITownTopPlayersButton>(hud, "Top players button");
			Child<ShowCrystalShopWindow>(hud, "Shop button");
			Child<ToggleMusicOnTap>(hud, "Music button");
			Child<ToggleSoundOnTap>(hud, "Sound button");
			TutorialAnchors(town, buildings.transform);
			Menus.Settings(town);
			CommonWiring();
			Tooltips(Find<TooltipSystem>());
		}

		// The town's objects at the paths and names the tutorial's steps point at: the HUD's corners,
		// the building menu's grid entries, the town square on the map and the windows' inner parts.
		static void TutorialAnchors(PlayerTownStructure town, Transform buildings)
		{
			Transform right = Child<Transform>(town, "HUD bottom right");
			Transform left = Child<Transform>(town, "HUD bottom left");
			Move(town.transform.Find("Attack button"), right, "Attack button");
			Move(town.transform.Find("Top players button"), right, "Top players button");
			Move(town.availableUpgradesButton, right, "Available upgrades button");
			Move(town.transform.Find("Defense button"), left, "Defense button");
			Move(town.achievementButton, left, "Achievements button");
			Move(town.defenseLogButton, left, "Defense Log button");
			UITownBuildingMenu menu = town.buildingMenu;
			Name(menu, "HUD bottom central");
			Name(menu.buttonsGrid, "Grid");
			Component[] entries = { menu.upgradeButton, menu.finishUpgradeButton, menu.trainButton, menu.collectButton };
			for (int i = 0; i < entries.Length; i++)
				Move(entries[i], Child<Transform>(menu.buttonsGrid, "Entry " + (i + 1)), entries[i].name);
			Name(menu.upgradeButton, "Upgrade button");
			Name(menu.finishUpgradeButton, "Finish upgrade button");
			// Hidden until a building is selected (SelectBuilding shows both).
			menu.buttonsGrid.gameObject.SetActive(false);
			menu.gameObject.SetActive(false);
			Move(town.townSquare, buildings, "Town Square");
			With<BoxCollider>(town.townSquare);
			UITownSquareWindow square = town.townSquareWindow;
			Move(square.unitGrid, Child<Transform>(square, "Units collection"), "Grid");
			Move(square.trainingObject.transform, square.transform, "Training object");
			Move(square.speedUpButton, Child<Transform>(square.trainingObject.transform, "Finish"), "Finish button");
			Move(town.buildingInfo.upgradeButton, Child<Transform>(Child<Transform>(town.buildingInfo, "Info area"), "Upgrade"), "Upgrade button");
			Move(town.siegeButton, Child<Transform>(town.mapChooserWindow, "PVP Panel"), "PVP button");
			TownQuests quests = Find<TownQuests>();
			Move(quests, Child<Transform>(town, "HUD top left"), "Quests");
			Name(quests.pve, "1 PvE Quest");
			Name(quests.pvp, "2 PvP Quest");
			TownQuestSpellTower spellTower = quests.spelltower;
			Name(spellTower, "0 Spell Tower Quest");
			Transform questPanel = Child<Transform>(spellTower, "Spell Tower Quest panel");
			Move(spellTower.condition_message, questPanel, "1 Condition message");
			Name(spellTower.condition_message.show_button, "Show button");
			Move(spellTower.collect_message, questPanel, "2 Collect message");
			Name(spellTower.collect_message.collect_button, "Collect button");
			// The info window's unit grids, which the unit buildings' steps open: a panel, and the
			// first unit item that the grid copies for more.
			var infoEntries = new List<UITownBuildingInfoWindowEntry>(town.buildingInfo.entries) { town.buildingInfo.unitsEntry, town.buildingInfo.towersEntry, town.buildingInfo.spellsEntry };
			foreach (UITownBuildingInfoWindowEntry entry in infoEntries)
			{
				With<UIPanel>(entry.unitsGrid);
				if (entry.unitsInGrid.Length == 0)
					entry.unitsInGrid = new[] { Child<UITownBuildingInfoWindowEntry>(entry.unitsGrid, "Unit 0") };
				// Hidden until the code fills them: the spells entry's spells (RefreshSpell), the grid's
				// units (UpdateUnitsCount); a unit item's spells nothing fills.
				foreach (UISpellInfo spell in entry.spells)
					spell.gameObject.SetActive(false);
				foreach (UISpellInfo spell in entry.unitsInGrid[0].spells)
					spell.gameObject.SetActive(false);
				entry.unitsInGrid[0].gameObject.SetActive(false);
			}
		}

		static void Move(Component c, Transform parent, string name)
		{
			c.transform.SetParent(parent, false);
			c.gameObject.name = name;
		}

		// The town's windows as the code reads them: the windows panel's UIPanel, the info camera's
		// texture, an info window entry for each building id, the building menu's window buttons on
		// their windows, the prefabs the windows copy (kept hidden), the garrison's squads with their
		// slots, a tower slot's build and destroy sounds, the tower shop on its background, three backs
		// per queue slot, the resource counters' buttons and the panel raising them, the mentor's art,
		// the timers' labels, two level marks per stat bar.
		static void TownWindows(PlayerTownStructure town)
		{
			With<UIPanel>(Find<WindowsPanel>());
			town.buildingInfoCamera.targetTexture = new RenderTexture(256, 256, 24);
			for (int id = 1; id <= 14; id++)
				town.buildingInfo.entries.Add(Child<UITownBuildingInfoWindowEntry>(town.buildingInfo, "Entry " + id));
			UITownBuildingMenu menu = town.buildingMenu;
			menu.spellsButton.window = town.spellTowerWindow.GetComponent<Window>();
			menu.garrisonTowersButton.window = town.garrisonTowers.GetComponent<Window>();
			menu.garrisonUnitsButton.window = town.garrisonUnits.GetComponent<Window>();
			town.spellTowerWindow.shopEntryPrefab.gameObject.SetActive(false);
			// A spell's requirement shown with its lock only (Refresh hides the lock of an available spell).
			UITownSpellTowerWindowShopEntry spellEntry = town.spellTowerWindow.shopEntryPrefab;
			Move(spellEntry.requirementsLabel, spellEntry.spellLockedObject.transform, "requirementsLabel");
			With<CastleUpgradeFinishWindowBuilding>(town.castleUpgradeFinishWindow.buildingPrefab);
			Name(town.castleUpgradeFinishWindow, "Castle upgrade finish window");
			Name(town.spellInfo, "Spell info window");
			Name(town.squadUpgrade, "Squad upgrade window");
			for (int i = 1; i <= 3; i++)
			{
				GarrisonSquad squad = Child<GarrisonSquad>(town.garrisonUnits.squadGrid, "Squad " + i);
				for (int j = 1; j <= 4; j++)
				{
					Child<GarrisonSquadUnit>(squad.unitGrid, "Unit " + j);
					With<UISprite>(Child<GarrisonUnitsShopUnit>(squad.disabledShopUnitGrid, "Unit " + j));
				}
				With<UISprite>(squad.unitShop.unitPrefab);
				// Hidden until a slot is selected (GarrisonSquad.ShowUnitShop).
				squad.unitShop.gameObject.SetActive(false);
			}
			foreach (UITownGarrisonTowerPlayer tower in town.garrisonTowers.towerArrayPlayer)
			{
				tower.gameObject.AddComponent<UIPlaySoundDW>();
				tower.gameObject.AddComponent<UIPlaySoundDW>().trigger = UIPlaySoundDW.Trigger.Custom;
			}
			// The tower shop's entries on its background, which the code swaps for the disabled cover while
			// no slot is selected.
			foreach (UITownGarrisonTowerShop shop in town.garrisonTowers.towerArrayShop)
				shop.transform.SetParent(town.garrisonTowers.towerShopBackgroundSprite.transform, false);
			foreach (UITownSquareWindowQueueUnit slot in town.townSquareWindow.queue)
				slot.backs = new[] { slot.backs[0], Child<UISprite>(slot, "backs 2"), Child<UISprite>(slot, "backs 3") };
			foreach (Component counter in new Component[] { town.gold, town.iron, town.wood, town.stone, town.crystals })
				Child<UIButton>(counter, "Button");
			town.resourcesPanel = Child<UIPanel>(town, "Resources panel");
			ShowMeHow how = town.showMeHow;
			With<UILocalize>(how.mentorName);
			Hints(how);
			UITownUnitInfoWindow unit = town.unitInfo;
			Name(unit, "Unit info window");
			// The timers' labels inside what the code hides when a timer ends: its slider, its finish button.
			Move(unit.upgradeProgressLabel, unit.upgradeProgressSlider.transform, "upgradeProgressLabel");
			Move(unit.finishUpgradeCostLabel, unit.finishUpgradeButton.transform, "finishUpgradeCostLabel");
			UITownBuildingInfoWindow info = town.buildingInfo;
			Move(info.upgradeTimeRemainsLabel, info.progressSlider.transform, "upgradeTimeRemainsLabel");
			Move(info.finishUpgradeCrystalCostLabel, info.finishUpgradeButton.transform, "finishUpgradeCrystalCostLabel");
			// The code adds the finish animation itself; one found there means the finish is running.
			UnityEngine.Object.DestroyImmediate(unit.upgradeProgressSlider.GetComponent<LerpSliderAnimation>());
			foreach (UITownProgressBar bar in new[] { unit.healthProgressBar, unit.damageProgressBar, unit.speedProgressBar })
			{
				With<TweenColor>(bar.foregroundSprite);
				bar.levelLabels = new[] { bar.levelLabels[0], Child<UILabel>(bar, "levelLabels 2") };
			}
		}

		// The campaign, defence log, enemy preview and top players windows as the code fills them: as many
		// slots as it indexes, the parts it takes with GetComponent, the quests' messages hidden.
		static void CampaignWindows(PlayerTownStructure town)
		{
			QuestInfoEnemyGrid enemies = town.mapChooserWindow.GetComponent<AdventureMap>().questInfoWindow.gridEnemy;
			enemies.enemySlots = Slots(enemies.enemySlots, enemies, "enemySlots", 6);
			UITownDefenseLogWindowEntry entry = town.defenseLogWindow.entryDefensePrefab;
			entry.enemyUnits = Slots(entry.enemyUnits, entry, "enemyUnits", 3);
			entry.enemySpells = Slots(entry.enemySpells, entry, "enemySpells", 4);
			entry.stars = Slots(entry.stars, entry, "stars", 3);
			With<UISprite>(entry);
			With<UIPanel>(town.defenseLogWindow.entryScrollView);
			With<UIRoot>(Find<UICamera>().transform.parent);
			With<PVPEnemyUnit>(town.pvpEnemyWindow.enemyUnitPrefab);
			With<UIPanel>(town.pvpEnemyWindow.enemyUnitGrid);
			TopPlayers(town.topPlayers);
			TownQuests quests = Find<TownQuests>();
			foreach (Component message in new Component[] { quests.pve.condition_message, quests.pve.collect_message, quests.pvp.condition_message, quests.pvp.collect_message })
				message.gameObject.SetActive(false);
		}

		// The top players' window (town and battle): its entry a hidden template in a grid of a scroll view.
		static void TopPlayers(Leaderboards_Window top)
		{
			UIScrollView list = Child<UIScrollView>(top, "Scroll view");
			With<UIPanel>(list);
			top.entryPrefab = Child<UITownTopPlayersWindowEntry>(Child<UIGrid>(list, "Grid"), "Entry");
			With<UISprite>(top.entryPrefab).gameObject.SetActive(false);
			With<UIPanel>(top.Loader);
		}

		static T[] Slots<T>(T[] slots, Component parent, string name, int n) where T : Component
		{
			var all = new List<T>(slots);
			while (all.Count < n)
				all.Add(Child<T>(parent, name + " " + (all.Count + 1)));
			return all.ToArray();
		}

		// A battle: PvP, the Elf tutorial or a campaign level.
		static void Battle()
		{
			Common(false);
			Root<GesturesListeners>("Gestures");
			BattleParts();
		}

		// The battle's objects, in an order that lets the Awakes find each other (CuteTowers last, an
		// entity of its own in the defence constructor, found at its root); returns its tooltips.
		static TooltipSystem BattleParts()
		{
			Camera camera = Root<Camera>("Battle camera");
			camera.tag = "MainCamera";
			UIBattleCamera battleCamera = Add<UIBattleCamera>(camera);
			battleCamera.bottomPosition = new Vector3(15, 10, -12);
			battleCamera.topPosition = new Vector3(75, 30, -4);
			EnvironmentSettings environment = Root<EnvironmentSettings>("Environment");
			environment.enemyGates = Child<Animator>(environment, "Enemy gates").gameObject;
			Child<ProjectSettingsLibraryLightmaps>(environment, "Lightmaps");
			// The ground the spells are cast on: its top at height 0, under the whole grid.
			BoxCollider ground = Root<BoxCollider>("Ground");
			ground.center = new Vector3(83, -0.5f, 6);
			ground.size = new Vector3(200, 1, 40);
			UIBattlePlayer player = Root<UIBattlePlayer>("Battle UI");
			player.spells = new GameObject[5];
			player.hudPanel = Child<Transform>(player, "HUD panel").gameObject;
			player.pauseButton = Child<UIButton>(Child<Transform>(player.hudPanel.transform, "Pause"), "Pause button");
			BattlePauseButton pause = With<BattlePauseButton>(player.pauseButton);
			Root<PVPEnemy>("PvP enemy").battlePauseButton = pause;
			UIBattlePauseWindow pauseWindow = With<UIBattlePauseWindow>(pause.pauseWindow);
			With<UIBattleLoadSceneOnTap>(pauseWindow.retreatButton);
			// The pause windows stop the game while they are open.
			With<PauseOnEnableRestoreOnDisable>(pause.pauseWindow);
			With<PauseOnEnableRestoreOnDisable>(pause.pauseTutorialWindow);
			// Wired by name, so that PvP's copy of the battle parts keeps it.
			pauseWindow.continueButton.onClick.Add(new EventDelegate(Find<WindowsPanel>(), "Close"));
			Root<UIBattleStartTimer>("Start timer");
			Root<UIBattleTimer>("Battle timer");
			Root<ReplayBlocker>("Replay blocker");
			var economics = Root<UI.Battle.UIBattleEconomicsShower>("Economics");
			TooltipSystem tooltips = Root<TooltipSystem>("Tooltips");
			// The battle's own tooltips (in the defence scene the editor has another set).
			player.tooltipSystem = tooltips;
			if (under == null)
				Root<CuteTowers>("Cute towers");
			FillAll();
			CommonWiring();
			// The morale bar's blink the first battle's tutorial widens, and the UI's root the spell
			// hint's hand measures with.
			With<UISprite>(economics.blinkAnimationTween);
			With<UIRoot>(player);
			player.battlePanel.name = "Battle panel";
			With<ScaleIfPhone>(player.battlePanel);
			// The unit slots, with the button a replay presses (CuteTowers sends them OnPress).
			for (int i = 0; i < player.battleUnits.Length; i++)
			{
				With<UIButton>(player.battleUnits[i]);
				player.battleUnits[i].name = "Unit slot " + (i + 1);
				player.battleUnits[i].transform.SetParent(player.battlePanel.transform, false);
			}
			foreach (GameObject spell in player.spells)
			{
				spell.transform.SetParent(player.battlePanel.transform, false);
				With<UIBattleSpell>(spell);
			}
			player.freeSpell.transform.SetParent(player.battlePanel.transform, false);
			player.freeSpell.name = "Free Spell"; // as the tutorial's spell step names it
			With<UIBattleFreeSpell>(player.freeSpell);
			player.timeScaleButton.transform.SetParent(player.hudPanel.transform, false);
			With<UIBattleTimeScaleSwitch>(player.timeScaleButton);
			With<AudioSource>(player.uiBattleStarsProgress.starAnimation.starPrefab);
			With<CloseBattleResultWindow>(player.resultWindow.townButton);
			// The PvP result's rating icons (a panel with particles each) fly between the HUD's ratings.
			UIBattleHUDRatingAnimation rating = player.resultWindow.hudRatingAnimation;
			Child<ParticleSystem>(With<UIPanel>(rating.ratingPrefab), "Particles");
			rating.playerRatingLabel = player.playerRatingLabel;
			rating.enemyRatingLabel = player.enemyRatingLabel;
			// The result's three stars and a spent units entry per unit slot; a replay's result offers the
			// next one.
			UIBattleResultWindowVariant result = player.resultWindow.resultWindowVariant;
			result.stars = new[] { result.stars[0], Child<UISprite>(result, "stars 2"), Child<UISprite>(result, "stars 3") };
			result.spentUnits = Slots(result.spentUnits, result, "spentUnits", player.battleUnits.Length);
			foreach (GameObject next in result.replayButtons)
				With<NextReplayButton>(next);
			// Choose mode: the show-me-how that offers the next enemy's gold, the next enemy button's price
			// label, the minimap in a panel PVPEnemy hides.
			PVPEnemy pvp = Find<PVPEnemy>();
			Hints(pvp.showMeHow);
			Child<UILabel>(pvp.uiBattleNextEnemy, "Price label");
			pvp.uiBattleMinimap.transform.SetParent(Child<Transform>(pvp, "Minimap panel"), false);
			TopPlayers(player.topPlayers);
			// The fader pauses the game while shown: hidden until PvP's opponent changes show it.
			pvp.uiBattleFader.gameObject.SetActive(false);
			// Choose and visit mode's buttons (PVPEnemy's own handlers) and choose mode's ratings, with the
			// player's gold that choose mode fills: hidden until PVPEnemy.Init shows them.
			pvp.uiBattleNextEnemy.gameObject.SetActive(false);
			pvp.uiBattleBack2Town.gameObject.SetActive(false);
			pvp.uiBattleWinLossRating.gameObject.SetActive(false);
			pvp.Gold.transform.SetParent(pvp.uiBattleWinLossRating.transform, false);
			// Shown by the flight over the field only.
			player.skipFlyingCameraButton.gameObject.SetActive(false);
			if (under == null)
				player.resultWindow.transform.SetParent(Find<WindowsPanel>().transform, false);
			Tooltips(tooltips);
			return tooltips;
		}

		// PvP and the defence constructor, one scene (UITownDefenseButton opens the editor as "PvP",
		// DefenseLoadEditorFromTown by this name): DefenseSceneReferences instantiates its editor and
		// battle objects from prefabs at the Resources paths it names (built here), and shows one of them.
		static void DefenseConstructor()
		{
			Common(false);
			Root<GesturesListeners>("Gestures");
			TooltipSystem editor = null, battle = null;
			string[] editorEntities = { Asset("Defense editor/Editor", () => editor = EditorParts()) };
			string[] battleEntities =
			{
				Asset("Defense editor/Battle", () =>
				{
					// The defence's waves that CuteTowers lines up before PvP and test battles.
					Root<BattleWaves>("Battle waves");
					battle = BattleParts();
					// The test battle's corner button back to the editor.
					UISprite back = Find<UIBattlePlayer>().bottomRightDefenseConstructorSprite;
					With<DefenseContructor.DefenseTry>(back);
					With<BoxCollider>(back);
				}),
				Resource("Defense editor/Cute towers", Prefab<CuteTowers>("Cute towers")),
				Resource("Defense editor/Flying camera", Prefab<MockFlyingCamera>("Flying camera"))
			};
			DefenseSceneReferences references = Root<DefenseSceneReferences>("Defense scene references");
			references.editorEntities = editorEntities;
			references.battleEntities = battleEntities;
			DefenseTutorial tutorial = Add<DefenseTutorial>(references);
			tutorial.tooltipSystemEditor = editor;
			tutorial.tooltipSystemBattle = battle;
			Add<DefenseContructor.DefenseBattleLauncher>(references);
			Root<PingServer>("Ping");
			FillAll();
			CommonWiring();
		}

		// The editor's objects: DefenseEditor on the DefenseGrid, the camera, the HUD and the waves.
		static TooltipSystem EditorParts()
		{
			DefenseContructor.DefenseGrid grid = Root<DefenseContructor.DefenseGrid>("Grid");
			Add<DefenseContructor.DefenseEditor>(grid);
			Add<DefenseContructor.DefenseGridBlocker>(grid);
			// After the grid: when the tree is switched off, the editor's OnDisable still finds it.
			Camera camera = Root<Camera>("Defense camera");
			camera.tag = "MainCamera";
			Add<DefenseContructor.DefenseCamera>(camera);
			Root<DefenseContructor.DefenseCommands>("Commands");
			DefenseContructor.DefenseWaves waves = Root<DefenseContructor.DefenseWaves>("Waves");
			DefenseConstructorHUD hud = Root<DefenseConstructorHUD>("HUD");
			TooltipSystem tooltips = Root<TooltipSystem>("Tooltips");
			FillAll();
			With<DefenseContructor.DefenseTry>(hud.buttonTryDefense);
			With<DefenseBack2Town>(hud.buttonTown);
			DefenseWiring(camera, grid, waves, hud);
			DefenseTutorialAnchors(hud);
			Tooltips(tooltips);
			return tooltips;
		}

		// The editor's layout: the camera over the grid (from its left end to the waves past its right
		// end), the grid's and the waves' colliders the taps hit, the palette's towers (the player's top
		// three), barrier, sell and repair buttons, the squad slots (warriors, archers, mages) in the
		// waves menu, the shop button with the editor's crystal shop, and the destroy button that
		// DefenseNode shows over a selected piece.
		static void DefenseWiring(Camera camera, DefenseContructor.DefenseGrid grid, DefenseContructor.DefenseWaves waves, DefenseConstructorHUD hud)
		{
			DefenseContructor.DefenseCamera flying = camera.GetComponent<DefenseContructor.DefenseCamera>();
			flying.bottomPosition = new Vector3(30, 20, -14);
			flying.topPosition = new Vector3(160, 40, -12);
			camera.transform.position = new Vector3(60, 20, -14);
			BoxCollider field = grid.GetComponent<BoxCollider>();
			field.center = new Vector3(82, 0, 6);
			field.size = new Vector3(170, 0.2f, 16);
			waves.transform.position = new Vector3(160, 0, 6);
			With<BoxCollider>(waves.node_prefab).size = new Vector3(5, 0.2f, 5);
			DefenseContructor.DefenseNodeSetContent[] towers = { hud.buttonTrasher, hud.buttonElectro, hud.buttonMortar };
			for (int i = 0; i < towers.Length; i++)
			{
				towers[i].object_type = models.user.defense.DefenseModel.NodeType.tower;
				towers[i].towerIndex = i;
			}
			hud.buttonBarrier.object_type = models.user.defense.DefenseModel.NodeType.barrier;
			hud.buttonBarrier.object_id = 1;
			Child<DefenseContructor.DefenseNodeRemoveContent>(hud.constructorMenu.transform, "Sell button");
			Child<DefenseContructor.DefenseNodeRepairContent>(hud.constructorMenu.transform, "Repair button");
			int[] squads = { 1, 4, 7 };
			for (int i = 0; i < squads.Length; i++)
				Child<DefenseContructor.DefenseSquadSlotSetContent>(hud.wavesMenu.transform, "Squad button " + (i + 1)).object_id = squads[i];
			Child<UIButton>(hud.crystal, "Button");
			With<ShowCrystalShopWindow>(hud.crystalShopButton);
			Menus.CrystalEntries(hud.crystalShopWindow);
			UnityEngine.Object.DestroyImmediate(hud.crystalShopWindow.battlePlayer.gameObject);
			hud.crystalShopWindow.battlePlayer = null;
			Hints(hud.showMeHow);
			UIButton destroy = Prefab<UIButton>("Destroy tower button");
			destroy.GetComponent<BoxCollider>().size = new Vector3(2, 2, 2);
			EngineLoop.AddResource("Sprites/Destroy tower button", destroy.gameObject);
		}

		// The editor's objects at the paths the defence tutorial points at: the entity named
		// "Interface", the HUD as its "Interface camera/Head up" with the palette, the squads and the
		// corner buttons in their panels.
		static void DefenseTutorialAnchors(DefenseConstructorHUD hud)
		{
			under.name = "Interface";
			Move(hud, Child<Transform>(under, "Interface camera"), "Head up");
			Transform palette = Child<Transform>(Child<Transform>(hud, "Defense inventory menu"), "Panel");
			Move(hud.buttonTrasher, palette, "1 Tower 1 button");
			Move(hud.buttonElectro, palette, "2 Tower 2 button");
			Move(hud.buttonMortar, palette, "3 Tower 3 button");
			Move(hud.buttonBarrier, palette, "4 Barrier button");
			Transform squads = Child<Transform>(hud.wavesMenu.transform, "Panel");
			for (int i = 1; i <= 3; i++)
				Move(hud.wavesMenu.transform.Find("Squad button " + i), squads, i + " Unit " + i + " button");
			Name(hud.wavesMenu.transform, "Defense waves menu");
			Move(hud.buttonTryDefense, Child<Transform>(hud, "Bottom Right panel"), "Siege button");
			Move(hud.buttonTown, Child<Transform>(hud, "Bottom Left panel"), "Back to town button");
		}

		// An entity's prefab at a Resources path; stored inactive, as InitBattle/InitDefense activate
		// their copies only once under their (inactive) tree.
		static string Resource(string path, Component asset)
		{
			asset.gameObject.SetActive(false);
			EngineLoop.AddResource(path, asset.gameObject);
			return path;
		}

		// An entity's prefab at a Resources path holding the roots that parts makes.
		static string Asset(string path, Action parts)
		{
			GameObject asset = EngineLoop.NewPrefab(path.Substring(path.LastIndexOf('/') + 1));
			under = asset.transform;
			try { parts(); }
			finally { under = null; }
			return Resource(path, asset.transform);
		}

		// The mentors' sprites in an atlas (blank art of their size).
		static UIAtlas Mentors()
		{
			UIAtlas atlas = Prefab<UIAtlas>("Mentors");
			foreach (string name in new[] { "mentor_telaydah", "mentor_adriana" })
				atlas.spriteList.Add(new UISpriteData { name = name, width = 512, height = 512 });
			return atlas;
		}

		// A show-me-how: the mentors' atlas, and the plain text's bubble (background and text) in a child
		// of its own, which the other pop-ups hide (ShowMeHow.DisableAll).
		static void Hints(ShowMeHow how)
		{
			how.mentor.atlas = Mentors();
			Transform bubble = Child<Transform>(how, "bubble");
			Move(how.background, bubble, "background");
			Move(how.text, bubble, "text");
		}

		// The tutorial's tooltip: panels, the mentors' atlas, and the overlay's material that the
		// miss-click hint cuts its hole in.
		static void Tooltips(TooltipSystem system)
		{
			Tooltip tooltip = system.tooltip;
			With<UIPanel>(tooltip);
			tooltip.mentorSprite.atlas = Mentors();
			tooltip.overlayTexture.material = (Material)Activator.CreateInstance(typeof(Material), true);
			tooltip.overlayTexture.gameObject.SetActive(false);
			With<ScaleIfPhone>(system);
			tooltip.gameObject.SetActive(false);
		}

		// The campaign map: a marker (MockBattleOnTap) for each of the content's missions between the
		// tutorial's level 1 and the last one (the map adds those as placeholders), and the quest info window.
		static Window Map()
		{
			AdventureMap map = Root<AdventureMap>("Map");
			map.transform.SetParent(Find<WindowsPanel>().transform, false);
			map.gameObject.SetActive(false);
			map.questInfoWindow = Child<QuestInfoWindow>(map, "Quest info window");
			Name(map.questInfoWindow.startButton, "Go button");
			With<StartBattleOnTap>(map.questInfoWindow.startButton);
			map.mapScrollView = Child<UIScrollView>(map, "Map Scroll View");
			map.campaignObject = new GameObject("Campaign");
			map.campaignObject.transform.SetParent(Child<Transform>(map.mapScrollView, "Map background"), false);
			for (int level = 2; level < AdventureMap.lastCampaignID; level++)
			{
				try { models.content.level.LevelModel.GetById(level); }
				catch (KeyNotFoundException) { continue; }
				MockBattleOnTap mission = Child<MockBattleOnTap>(map.campaignObject.transform, "1 - " + (level - 1));
				mission.level = level;
				With<UISprite>(mission);
			}
			return Add<Window>(map);
		}

		// A map building's art for each grade: no texture (the art is missing), the camera where it is.
		static void Grades(UITownMapBuildingStructure building, int n)
		{
			building.gradeTextureNames = building.effects = new string[n];
			building.gradeTexturePositions = building.gradeCameraPositions = building.gradeInfoCameraPositions = new Vector2[n];
			building.gradeCameraSizes = building.gradeInfoCameraSizes = new float[n];
			for (int i = 0; i < n; i++)
			{
				building.gradeTextureNames[i] = "";
				building.gradeCameraSizes[i] = 1f;
			}
		}

		// The name the game's code looks the object up by.
		static void Name(Component c, string name)
		{
			c.gameObject.name = name;
		}

		static UIButton Button(Transform parent, string name, EventDelegate.Callback onClick)
		{
			UIButton button = Child<UIButton>(parent, name);
			EventDelegate.Add(button.onClick, onClick);
			return button;
		}
	}
}
