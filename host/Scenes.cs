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
			FillAll();
			Name(town.buildingInfo, "Building info window");
			Name(town.townSquareWindow, "Town Square Window");
			Name(town.spellTowerWindow, "Spell tower window");
			Name(town.unitsBuilding, "Building units window");
			Name(town.achievementsWindow, "Achievements window");
			Name(town.garrisonTowers, "Garrison towers window");
			Name(town.garrisonUnits, "Garrison units window");
			Name(town.pvpEnemyWindow, "PVP Enemy window");
			Child<UITownAttackButton>(hud, "Attack button");
			Child<DefenseContructor.DefenseLoadEditorFromTown>(hud, "Defense button");
			Child<UITownTopPlayersButton>(hud, "Top players button");
			Child<ShowCrystalShopWindow>(hud, "Shop button");
			Child<ToggleMusicOnTap>(hud, "Music button");
			Child<ToggleSoundOnTap>(hud, "Sound button");
			CommonWiring();
			Tooltips(Find<TooltipSystem>());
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
			UIBattlePlayer player = Root<UIBattlePlayer>("Battle UI");
			player.spells = new GameObject[5];
			player.hudPanel = Child<Transform>(player, "HUD panel").gameObject;
			player.pauseButton = Child<UIButton>(Child<Transform>(player.hudPanel.transform, "Pause"), "Pause button");
			BattlePauseButton pause = With<BattlePauseButton>(player.pauseButton);
			Root<PVPEnemy>("PvP enemy").battlePauseButton = pause;
			UIBattlePauseWindow pauseWindow = With<UIBattlePauseWindow>(pause.pauseWindow);
			With<UIBattleLoadSceneOnTap>(pauseWindow.retreatButton);
			WindowsPanel panel = Find<WindowsPanel>();
			EventDelegate.Add(pauseWindow.continueButton.onClick, () => panel.Close());
			Root<UIBattleStartTimer>("Start timer");
			Root<UIBattleTimer>("Battle timer");
			TooltipSystem tooltips = Root<TooltipSystem>("Tooltips");
			if (under == null)
				Root<CuteTowers>("Cute towers");
			FillAll();
			CommonWiring();
			player.battlePanel.name = "Battle panel";
			With<ScaleIfPhone>(player.battlePanel);
			for (int i = 0; i < player.battleUnits.Length; i++)
			{
				player.battleUnits[i].name = "Unit slot " + (i + 1);
				player.battleUnits[i].transform.SetParent(player.battlePanel.transform, false);
			}
			foreach (GameObject spell in player.spells)
			{
				spell.transform.SetParent(player.battlePanel.transform, false);
				With<UIBattleSpell>(spell);
			}
			player.freeSpell.transform.SetParent(player.battlePanel.transform, false);
			With<UIBattleFreeSpell>(player.freeSpell);
			player.timeScaleButton.transform.SetParent(player.hudPanel.transform, false);
			With<UIBattleTimeScaleSwitch>(player.timeScaleButton);
			With<AudioSource>(player.uiBattleStarsProgress.starAnimation.starPrefab);
			With<CloseBattleResultWindow>(player.resultWindow.townButton);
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
				Asset("Defense editor/Battle", () => battle = BattleParts()),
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
			Camera camera = Root<Camera>("Defense camera");
			camera.tag = "MainCamera";
			Add<DefenseContructor.DefenseCamera>(camera);
			DefenseContructor.DefenseGrid grid = Root<DefenseContructor.DefenseGrid>("Grid");
			Add<DefenseContructor.DefenseEditor>(grid);
			Add<DefenseContructor.DefenseGridBlocker>(grid);
			Root<DefenseContructor.DefenseCommands>("Commands");
			Root<DefenseContructor.DefenseWaves>("Waves");
			DefenseConstructorHUD hud = Root<DefenseConstructorHUD>("HUD");
			TooltipSystem tooltips = Root<TooltipSystem>("Tooltips");
			FillAll();
			With<DefenseContructor.DefenseTry>(hud.buttonTryDefense);
			With<DefenseBack2Town>(hud.buttonTown);
			Tooltips(tooltips);
			return tooltips;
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

		// The tutorial's tooltip: panels, and the mentors' sprites in an atlas (blank art of their size).
		static void Tooltips(TooltipSystem system)
		{
			Tooltip tooltip = system.tooltip;
			With<UIPanel>(tooltip);
			UIAtlas atlas = Prefab<UIAtlas>("Mentors");
			foreach (string name in new[] { "mentor_telaydah", "mentor_adriana" })
				atlas.spriteList.Add(new UISpriteData { name = name, width = 512, height = 512 });
			tooltip.mentorSprite.atlas = atlas;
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
