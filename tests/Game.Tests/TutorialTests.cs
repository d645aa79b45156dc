// The tutorial jobs: a new player is led from the loader through the tutorial's battles and town
// steps by the tooltips (TutorialEvents and TutorialActions start the steps, Tooltip, TargetProxy
// and TooltipFinisher take the taps, OfflineTutorial answers the commands on the device), and the
// town's show-me-how hints open and close; then the stored tooltip masks and the dialogue order.
using System;
using System.Linq;
using Rendering;
using UnityEngine;
using Xunit;
using static Tutorial;

namespace Game.Tests
{
	public class TutorialTests
	{
		const string Block = "tooltip/block", Proxy = "click proxy";

		static Tooltip Tip { get { return TooltipSystem.thisStatic.tooltip; } }

		static bool Shows(TooltipType type)
		{
			return TooltipSystem.thisStatic != null && Tip.gameObject.activeInHierarchy && Tip.tooltipType == type;
		}

		// Waits for each step, lets its real-time guard (0.4 s) pass, and taps what it asks for.
		static void Steps(Harness h, params (TooltipType type, string tap)[] steps)
		{
			foreach (var step in steps)
			{
				Assert.True(h.RunUntil(() => Shows(step.type)), "no step " + step.type);
				h.Frames(5);
				Assert.True(h.Tap(step.tap), step.type + ": no " + step.tap);
			}
		}

		// Taps the town square's units in turn until the tutorial asks to finish their training.
		static void Hire(Harness h, params int[] ids)
		{
			Transform grid = PlayerTownStructure.thisStatic.townSquareWindow.unitGrid.transform;
			for (int i = 0; !Shows(TooltipType.town_wait_click_finish_hire); i++)
			{
				Assert.True(i < 40, "hiring never ends");
				h.Tap(grid.Cast<Transform>().First(t => t.name.EndsWith(", id = " + ids[i % ids.Length])).name);
				h.Frames(2);
			}
		}

		// Spawns from the unit slots until the result window offers the way back to town, and takes it.
		static void Fight(Harness h)
		{
			for (int i = 0; !h.RunUntil(() => GameObject.Find("townButton") != null, 20); i++)
			{
				Assert.True(i < 150, "the battle never ends");
				h.Tap("Unit slot " + (i % 3 + 1));
			}
			Assert.True(h.Tap("townButton"));
			Assert.True(h.RunUntil(() => h.Scene == "Town"));
		}

		[Fact]
		public void NewPlayerIsLedThroughTheTutorialsBattlesAndTown()
		{
			using (var h = new Harness())
			{
				// Battle 1: the mentor's talk finishes on a tap anywhere, the spawn steps on the unit slot.
				Steps(h, (TooltipType.battle_1_hello_mentor_battle, Block), (TooltipType.battle_1_show_our_camp, Proxy),
					(TooltipType.battle_1_show_morale_elapsed, Block), (TooltipType.battle_1_wait_click_spawn_warrior_3, Proxy));
				Fight(h);
				Assert.Equal(2, OfflineTutorial.user.progress.nextCampaignId);

				// Town 1: a tap too soon is ignored, a tap beside the target is the miss-click hint.
				Steps(h, (TooltipType.town_0_bye_mentor_battle, Block), (TooltipType.town_0_hello_mentor_town, Block));
				Assert.True(h.RunUntil(() => Shows(TooltipType.town_0_wait_click_farm)));
				Assert.True(h.Tap(Proxy));
				h.Frames(4);
				Assert.False(Tip.overlayTexture.gameObject.activeSelf);
				Assert.True(h.Tap(Block));
				Assert.True(Shows(TooltipType.town_0_wait_click_farm));
				Assert.True(Tip.overlayTexture.gameObject.activeSelf);
				Assert.True(h.Tap(Proxy));
				Steps(h, (TooltipType.town_0_wait_click_farm_menu_build, Proxy), (TooltipType.town_0_wait_click_farm_build, Proxy),
					(TooltipType.town_0_wait_click_farm_finish, Proxy), (TooltipType.town_0_wait_click_archers, Proxy),
					(TooltipType.town_0_wait_click_archers_menu_build, Proxy), (TooltipType.town_0_wait_click_archers_build, Proxy),
					(TooltipType.town_0_wait_click_archers_finish, Proxy), (TooltipType.town_0_wait_click_square, Proxy));
				Hire(h, 1, 4);
				Steps(h, (TooltipType.town_wait_click_finish_hire, Proxy), (TooltipType.town_0_wait_click_campaign, Proxy),
					(TooltipType.town_0_wait_click_map_battle_1, Proxy), (TooltipType.town_0_wait_click_map_battle_1_go, Proxy));
				Assert.Equal(new[] { 1, 1 }, new[] { 3, 8 }.Select(id => OfflineTutorial.user.GetBuildingWithId(id).grade));
				Assert.Equal(10, models.user.UserModel.Instance.GetHiredUnitsCount());

				// Battle 2: the spell step ends as a drag starts on the free spell, which makes the 3D arrow
				// over the marked cell; the host's drag leaves the finger over it, where the free spell casts.
				Steps(h, (TooltipType.battle_2_say_warriors_are_coming, Block), (TooltipType.battle_wait_click_spawn_warrior, Proxy),
					(TooltipType.battle_wait_click_spawn_warrior, Proxy), (TooltipType.battle_2_say_about_spell_cannon, Block));
				Assert.True(h.RunUntil(() => Shows(TooltipType.battle_2_wait_drag_spell_cannon)));
				h.Frames(5);
				var dragged = new System.IO.StringWriter();
				Host.Program.Execute("drag Free Spell > _ dynamic instance: Cast spell arrow", dragged);
				Assert.StartsWith("dragged", dragged.ToString());
				Steps(h, (TooltipType.battle_2_say_mages_are_coming, Block), (TooltipType.battle_wait_click_spawn_archer, Proxy),
					(TooltipType.battle_wait_click_spawn_archer, Proxy));
				Fight(h);

				// Town 2: collect the four resources, build the mages, hire, go to battle 3.
				Steps(h, (TooltipType.town_1_say_collect, Block));
				Assert.True(h.RunUntil(() => Host.Program.FindPath("2GoldMine/Resource Icon") != null));
				h.Frames(5);
				int gold = models.user.UserModel.Instance.wallet.gold;
				foreach (string building in new[] { "3Farm", "4Sawmill", "5Quarry", "2GoldMine" })
					Assert.True(h.Tap(building + "/Resource Icon"));
				Assert.True(models.user.UserModel.Instance.wallet.gold > gold);
				Steps(h, (TooltipType.town_1_wait_click_mages, Proxy), (TooltipType.town_1_wait_click_mages_menu_build, Proxy),
					(TooltipType.town_1_wait_click_mages_build, Proxy), (TooltipType.town_1_wait_click_mages_finish, Proxy),
					(TooltipType.town_1_wait_click_square, Proxy));
				Hire(h, 7, 4, 1);
				Steps(h, (TooltipType.town_wait_click_finish_hire, Proxy), (TooltipType.town_1_wait_click_campaign, Proxy),
					(TooltipType.town_1_wait_click_map_battle_2, Proxy), (TooltipType.town_1_wait_click_map_battle_2_go, Proxy));

				// Battle 3, town 3 (hire, siege), the tutorial's PvP battle.
				Steps(h, (TooltipType.battle_3_say_warriors_are_coming, Block), (TooltipType.battle_wait_click_spawn_mage, Proxy),
					(TooltipType.battle_wait_click_spawn_mage, Proxy), (TooltipType.battle_3_say_archers_are_coming, Block),
					(TooltipType.battle_wait_click_spawn_warrior, Proxy), (TooltipType.battle_wait_click_spawn_warrior, Proxy),
					(TooltipType.battle_3_say_mages_are_coming, Block), (TooltipType.battle_wait_click_spawn_archer, Proxy),
					(TooltipType.battle_wait_click_spawn_archer, Proxy));
				Fight(h);
				Steps(h, (TooltipType.town_2_wait_click_square, Proxy));
				Hire(h, 7, 4, 1);
				Steps(h, (TooltipType.town_wait_click_finish_hire, Proxy), (TooltipType.town_2_wait_click_seige, Proxy),
					(TooltipType.town_2_wait_click_seige_go, Proxy), (TooltipType.battle_4_mathew_pvp_say_send_warrior, Block),
					(TooltipType.battle_wait_click_spawn_warrior, Proxy), (TooltipType.battle_4_mathew_pvp_say_about_thrasher, Block),
					(TooltipType.battle_wait_click_spawn_archer, "Unit slot 3"), (TooltipType.battle_wait_click_spawn_archer, "Unit slot 2"));
				Assert.Equal("PvP", h.Scene);
				Fight(h);
				Assert.Equal(1, ProjectSettingsDbAchievements.GetMetric(4));

				// Town 4: workshop and garrison built, hired, then to the defence constructor.
				Steps(h, (TooltipType.town_3_pvp_intro, Block), (TooltipType.town_3_pvp_wait_click_workshop, Proxy),
					(TooltipType.town_3_pvp_wait_click_workshop_menu_build, Proxy), (TooltipType.town_3_pvp_wait_click_workshop_build, Proxy),
					(TooltipType.town_3_pvp_wait_click_workshop_finish, Proxy), (TooltipType.town_3_pvp_wait_click_garrison_1, Proxy),
					(TooltipType.town_3_pvp_wait_click_garrison_menu_build, Proxy), (TooltipType.town_3_pvp_wait_click_garrison_build, Proxy),
					(TooltipType.town_3_pvp_wait_click_garrison_finish, Proxy), (TooltipType.town_3_pvp_wait_click_square, Proxy));
				Hire(h, 7, 4, 1);
				Steps(h, (TooltipType.town_wait_click_finish_hire, Proxy), (TooltipType.town_3_pvp_wait_click_garrison_towers, Proxy));
				Assert.Equal(new[] { 1, 1 }, new[] { 10, 11 }.Select(id => OfflineTutorial.user.GetBuildingWithId(id).grade));

				// The defence constructor: the marked cell and wave are touched, the pointed buttons tapped,
				// two more towers placed freely, the defence tried in battle and left, then back to town.
				Steps(h, (TooltipType.constructor_start, Block));
				Assert.True(h.RunUntil(() => TutorialActions.cellToSelect == new Vector2(21, 2)));
				Assert.True(Host.Program.Touch(Host.Program.FindPath("Node Z02 X21")));
				Steps(h, (TooltipType.constructor_lets_build_tower_press_build_button3, "1 Tower 1 button"),
					(TooltipType.constructor_lets_build_two_more_towers, Block));
				foreach (var (cell, tower) in new[] { ("Node Z01 X25", "1 Tower 1 button"), ("Node Z03 X30", "2 Tower 2 button") })
				{
					h.Frames(5);
					Assert.True(Host.Program.Touch(Host.Program.FindPath(cell)));
					h.Frames(3);
					Assert.True(h.Tap(tower));
				}
				Steps(h, (TooltipType.constructor_lets_set_units_text, Block));
				DefenseContructor.DefenseWaves waves = Harness.Find<DefenseContructor.DefenseWaves>();
				for (int i = 0; i < 3; i++)
				{
					Assert.True(h.RunUntil(() => TutorialActions.waveToSelect == i));
					h.Frames(5);
					Assert.True(Host.Program.Touch(waves.nodes[i].gameObject));
					h.Frames(10);
					Assert.True(h.Tap((i + 1) + " Unit " + (i + 1) + " button"));
				}
				Steps(h, (TooltipType.constructor_lets_test_this_defense, Proxy));
				Assert.True(h.RunUntil(() => GameObject.Find("bottomRightDefenseConstructorSprite") != null));
				h.Frames(10);
				Assert.True(h.Tap("bottomRightDefenseConstructorSprite"));
				Steps(h, (TooltipType.constructor_finish, Proxy));
				Assert.True(h.RunUntil(() => h.Scene == "Town"));
				Assert.True(TutorialActions.IsDefenseSet());

				// Town 5: the spell tower is started from its quest, the player names himself (the name
				// goes to the server with what the device kept), and the tutorial finishes.
				Steps(h, (TooltipType.spelltowerquest_start, Proxy), (TooltipType.spelltowerquest_click_show_button, Proxy),
					(TooltipType.spelltowerquest_click_spelltower, Proxy), (TooltipType.spelltowerquest_click_buildingmenu_build, Proxy),
					(TooltipType.spelltowerquest_click_buildinginfo_build, Proxy), (TooltipType.town_4_wait_click_garrison_units_done, Block));
				Assert.Equal(1, h.server.State.progress.nextCampaignId);
				Assert.True(h.RunUntil(() => GameObject.Find("nameChooseWindow") != null));
				// Typed on the keyboard as the host's line types: a backspace takes the "a" off, return
				// turns the keyboard off.
				Assert.True(h.Tap("inputLabel"));
				Host.Program.Execute("type Pla", System.IO.TextWriter.Null);
				Host.Program.Execute("type \\bayer1\\n", System.IO.TextWriter.Null);
				Assert.False(PlayerTownStructure.thisStatic.nameChooseWindow.keyboard.gameObject.activeSelf);
				h.Frames(2);
				var requests = new System.IO.StringWriter();
				h.server.log = requests;
				Assert.True(h.Tap("okButton"));
				Assert.True(h.RunUntil(() => requests.ToString().Contains("GET /tutorial/finish -> 200") && !OfflineTutorial.enabled));
				Assert.Equal("Player1", h.server.State.name);
				Assert.Equal(4, h.server.State.progress.nextCampaignId);
				Assert.Equal(3, h.server.State.defense.waves.Count);
				Assert.All(h.server.State.defense.waves, w => Assert.Equal(1, w.moraleGrade));
				Assert.False(PlayerTownStructure.IsTutorial);
			}
		}

		// A player past the tutorial, in the town.
		static Harness InTown(int wood, int stone, int crystal)
		{
			var h = new Harness();
			Host.Program.PastTutorial(h.server);
			h.server.State.wallet.wood = wood;
			h.server.State.wallet.stone = stone;
			h.server.State.wallet.crystal = crystal;
			return h;
		}

		// Taps the object (once more if the first tap only ends the camera's focus on another building).
		static void Open(Harness h, string path, Func<bool> opened)
		{
			Assert.True(h.Tap(path));
			h.Frames(5);
			if (!opened()) Assert.True(h.Tap(path));
			Assert.True(h.RunUntil(opened, 20), path);
		}

		[Fact]
		public void ShowMeHowHintsOpenAndCloseInTheTown()
		{
			using (var h = InTown(20, 20, 45))
			{
				PlayerPrefs.SetString("Facebook like time", "1");
				Assert.True(h.RunUntil(() => h.Scene == "Town"));
				ShowMeHow how = PlayerTownStructure.thisStatic.showMeHow;
				UITownBuildingMenu menu = PlayerTownStructure.thisStatic.buildingMenu;
				Func<string, bool> shows = part => how.gameObject.activeInHierarchy && how.transform.Find(part).gameObject.activeSelf;

				// A like made before: the waiter claims it from the server, the reward shows, ok closes it.
				Assert.True(h.RunUntil(() => shows("socialReward")));
				Assert.Equal(50, h.server.State.wallet.crystal);
				Assert.True(h.Tap("socialReward/okButton"));
				Assert.True(h.RunUntil(() => !how.gameObject.activeSelf, 10));

				// The shield's button offers a day's shield; buying it raises the defence date.
				Assert.True(h.Tap("Shield/button"));
				Assert.True(shows("buyShield"));
				Assert.True(h.Tap("buyShield/buyButton"));
				Assert.True(h.RunUntil(() => h.server.State.defenseDate > GameServer.Server.Now && !how.gameObject.activeSelf, 20));
				Assert.Equal(26, h.server.State.wallet.crystal);

				// The castle needs a higher player level: the info window's show button tells it, a tap
				// beside the text closes it.
				Open(h, "1Castle", () => menu.gameObject.activeSelf);
				Assert.True(h.Tap("Entry 1/Upgrade button"));
				Assert.True(h.Tap("showButton"));
				Assert.True(h.RunUntil(() => how.gameObject.activeSelf && how.text.text.Contains("SMH_PLAYER_LEVEL_REQUIRED_CASTLE"), 10));
				Assert.True(h.Tap("showMeHow/block"));
				Assert.True(h.RunUntil(() => !how.gameObject.activeSelf, 10));

				// Too little wood and stone: the hint prices them in crystals, buying starts the upgrade;
				// finishing it then lacks crystals, and that hint's button opens the crystal shop.
				Open(h, "7Warriors", () => menu.gameObject.activeSelf && UITownBuildingMenu.selectedBuilding.buildingId == 7);
				Assert.True(h.Tap("Entry 1/Upgrade button"));
				Assert.True(h.Tap("Info area/Upgrade/Upgrade button"));
				Assert.True(shows("buyResources"));
				Assert.True(h.Tap("buyResources/buyButton"));
				Assert.True(h.RunUntil(() => h.server.State.Building(7).upgradeEndTime != null && !how.gameObject.activeSelf, 20));
				Assert.Equal(0, h.server.State.wallet.crystal);
				Open(h, "7Warriors", () => menu.gameObject.activeSelf && UITownBuildingMenu.selectedBuilding.buildingId == 7);
				Assert.True(h.Tap("Finish upgrade button"));
				Assert.True(shows("buyCrystals"));
				Assert.True(h.Tap("buyCrystals/buyButton"));
				Assert.True(h.RunUntil(() => PlayerTownStructure.thisStatic.shopWindow.gameObject.activeSelf && !how.gameObject.activeSelf, 10));
				Assert.True(h.Tap("Close button"));

				// A warrior's stat while the warriors' building upgrades is restricted; an archer's is
				// confirmed in the hint and goes to the server.
				UITownSquareWindow square = PlayerTownStructure.thisStatic.townSquareWindow;
				Open(h, "Town Square", () => square.gameObject.activeSelf);
				Assert.True(h.Tap("Entry 00, id = 1/infoButton"));
				Assert.True(h.Tap("healthProgressBar/upgradeButton"));
				Assert.True(shows("upgradeRestricted"));
				Assert.True(h.Tap("upgradeRestricted/okButton"));
				Assert.True(h.RunUntil(() => !how.gameObject.activeSelf, 10));
				Open(h, "Town Square", () => square.gameObject.activeSelf);
				Assert.True(h.Tap("Entry 01, id = 4/infoButton"));
				Assert.True(h.Tap("healthProgressBar/upgradeButton"));
				Assert.True(shows("confirmUpgrade"));
				Assert.Null(h.server.State.Unit(4).stats[0].upgradeEndTime);
				Assert.True(h.Tap("confirmUpgrade/confirmButton"));
				Assert.True(h.RunUntil(() => h.server.State.Unit(4).stats[0].upgradeEndTime != null && !how.gameObject.activeSelf, 20));
			}
		}

		// The shown steps are stored one bit each, 64 to a pack, as decimal text under "tooltips <pack>",
		// so the order of the step names is the save format; an end-of-battle dialogue plays its
		// parts in order, once.
		[Fact]
		public void TooltipMasksAndDialogueOrder()
		{
			using (var h = InTown(500, 500, 100))
			{
				Assert.True(h.RunUntil(() => h.Scene == "Town" && PlayerTownStructure.thisStatic.Started));
				h.Frames(10);
				var parts = new[] { TooltipType.end_battle_dialogue_7_1, TooltipType.end_battle_dialogue_7_2,
					TooltipType.end_battle_dialogue_7_3, TooltipType.end_battle_dialogue_7_4, TooltipType.end_battle_dialogue_7_5 };
				Assert.False(TutorialEvents.BattleEnded(7, 1));
				Assert.True(TutorialEvents.BattleEnded(7, 0));
				Steps(h, parts.Select(part => (part, Block)).ToArray());
				Assert.True(h.RunUntil(() => !Tip.gameObject.activeSelf, 10));
				Assert.False(TutorialEvents.BattleEnded(7, 0));

				Func<TooltipType, (ulong, ulong)> bit = type => (tooltipDict[type].pack_index, tooltipDict[type].flag);
				Assert.Equal((0ul, 1ul << 63), bit(TooltipType.town_3_pvp_wait_click_workshop_menu_build));
				Assert.Equal((1ul, 1ul), bit(TooltipType.town_3_pvp_wait_click_workshop_build));
				Assert.Equal((2ul, 1ul << 17), bit(TooltipType.TOOLTIPS_LAST_ELEMENT));
				TooltipSystem.ResetTooltips();
				Assert.True(OfflineTutorial.enabled);
				Assert.False(TooltipSystem.WasTooltipShown(TooltipType.end_battle_dialogue_7_5));
				TooltipSystem.SaveTooltip(TooltipType.town_3_pvp_wait_click_workshop_menu_build);
				Assert.Equal("9223372036854775808", PlayerPrefs.GetString("tooltips 0"));
				Assert.False(TooltipSystem.WasTooltipShown(TooltipType.town_3_pvp_wait_click_workshop_build));
				TooltipSystem.MarkTutorialTooltipsAsShown();
				Assert.True(TooltipSystem.WasTooltipShown(TooltipType.town_4_wait_click_garrison_units_done));
				Assert.False(TooltipSystem.WasTooltipShown(TooltipType.end_battle_dialogue_7_1));
				Assert.False(OfflineTutorial.enabled);
				TooltipSystem.RemoveTooltip(TooltipType.battle_wait_click_spawn_warrior);
				Assert.Equal(ulong.MaxValue - 1, TooltipSystem.GetTooltipsPack(0));
			}
		}
	}
}
