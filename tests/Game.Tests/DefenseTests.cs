// The defence constructor: from the town's Defense button the player builds a defence on the grid with
// taps and touches (towers bought on the server, barriers placed on the device, the cramped barrier
// refused, repair, sell, a wave's squad), which the editor saves through the defence commands, buys a
// shield in the town, and tries the defence in a battle against the layout; then the rules they rest on.
using System;
using System.Linq;
using DefenseContructor;
using models.user;
using models.user.defense;
using Rendering;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
	public class DefenseTests
	{
		// A player past the tutorial (his server state set up first), from the town into the constructor.
		static Harness Editor(Action<GameServer.State> setup = null)
		{
			var h = new Harness();
			Host.Program.PastTutorial(h.server);
			if (setup != null) setup(h.server.State);
			Assert.True(h.RunUntil(() => h.Scene == "Town" && PlayerTownStructure.thisStatic != null, 500));
			Assert.True(h.Tap("Defense button"));
			Assert.True(h.RunUntil(() => Harness.Find<DefenseEditor>() != null, 100));
			h.Frames(2);
			return h;
		}

		// A finger on the piece of the scene (a grid node, a wave, the destroy button), as the host's touch.
		static void Touch(Harness h, string path)
		{
			Assert.True(Host.Program.Touch(Host.Program.FindPath(path)));
			h.Frames(1);
		}

		// The pieces of a type (1 tower, 2 barrier) in the layout the server keeps.
		static int Kept(Harness h, int type)
		{
			return (h.server.State.defense.objects ?? new DefenseNodeModel[0]).Count(n => n.object_type == type);
		}

		// Build a defence: touch a node, tap a palette button; the shield in the town.
		[Fact]
		public void BuildingADefenceSavesItThroughTheDefenceCommands()
		{
			using (var h = Editor())
			{
				DefenseEditor editor = Harness.Find<DefenseEditor>();
				DefenseConstructorHUD hud = DefenseConstructorHUD.instance;
				int wood = h.server.State.wallet.wood;
				Touch(h, "Node Z02 X20");
				Assert.True(h.Tap("1 Tower 1 button"));
				Assert.True(h.RunUntil(() => Kept(h, 1) == 1, 100));
				int price = PlayerTownStructure.GetTowerCostWood(editor.selected_node.object_id);
				Assert.Equal(wood - price, h.server.State.wallet.wood);

				// A second tower beside it is refused (the garrison's towersBlockX).
				Touch(h, "Node Z02 X21");
				Assert.True(h.Tap("2 Tower 2 button"));
				Assert.Equal("[373737]SMH_DEFENSE_TOWER_NODE_BLOCKED", hud.showMeHow.text.text);
				Assert.True(h.Tap("showMeHow/block"));

				// Three barriers in a column join; a fourth beside them would block the way: refused.
				foreach (string node in new[] { "Node Z01 X22", "Node Z02 X22", "Node Z03 X22", "Node Z04 X22" })
				{
					Touch(h, node);
					Assert.True(h.Tap("4 Barrier button"));
				}
				Assert.Equal(3, editor.barriers_count);
				Assert.Null(Host.Program.FindPath("Node Z04 X22").GetComponent<DefenseNode>().content);
				Assert.Equal("[373737]SMH_DEFENSE_BARRIER_3_IN_A_ROW", hud.showMeHow.text.text);
				Assert.True(h.Tap("showMeHow/block"));
				Assert.Equal(1, Kept(h, 2) + Kept(h, 1));

				// Repair sends the barriers placed meanwhile; the destroy button sells the tower for half.
				Touch(h, "Node Z02 X20");
				Assert.True(h.Tap("Repair button"));
				Assert.True(h.RunUntil(() => Kept(h, 2) == 3, 100));
				Touch(h, "Destroy tower button(Clone)");
				Assert.True(h.Tap("confirmTowerSell/confirmButton"));
				Assert.True(h.RunUntil(() => Kept(h, 1) == 0, 100));
				Assert.Equal(wood - price + price / 2, h.server.State.wallet.wood);

				// A squad for the first wave, beyond the grid's right end.
				Host.Program.Drag(new Vector2(-3000, 0));
				Assert.True(h.RunUntil(() => hud.wavesMenu.activeSelf, 50));
				Touch(h, "node_prefab(Clone)");
				Assert.True(h.Tap("2 Unit 2 button"));
				Assert.True(h.RunUntil(() => h.server.State.defense.waves[0].units[0] == 4, 100));
				Assert.Equal(new[] { 4, 4, 4 }, h.server.State.defense.waves[0].units);

				// A barrier sold and another placed, saved by the sync as the editor closes on the way
				// back to town.
				Host.Program.Drag(new Vector2(3000, 0));
				h.Frames(20);
				Touch(h, "Node Z01 X22");
				Assert.True(h.Tap("Sell button"));
				Touch(h, "Node Z02 X30");
				Assert.True(h.Tap("4 Barrier button"));
				Assert.Equal(3, Kept(h, 2));
				Assert.True(h.Tap("Back to town button"));
				Assert.True(h.Tap("yesNoWindow/yesButton"));
				Assert.True(h.RunUntil(() => h.Scene == "Town", 200));
				Assert.Equal(new[] { "44:4", "45:6", "60:4" }, h.server.State.defense.objects.Select(n => n.x + ":" + n.y).OrderBy(n => n));

				// A day's shield for 24 crystals.
				int crystals = h.server.State.wallet.crystal;
				h.Frames(5);
				Assert.True(h.Tap("Shield/button"));
				Assert.True(h.Tap("buyShield/buyButton"));
				Assert.True(h.RunUntil(() => h.server.State.wallet.crystal == crystals - 24, 100));
				h.Frames(5);
				Assert.Equal(h.server.State.defenseDate, UserModel.Instance.defenseDate);
				Assert.Equal(crystals - 24, UserModel.Instance.wallet.crystal);
				Assert.Empty(EngineLoop.exceptions);
			}
		}

		// Try the defence: the Siege button (DefenseTry) plays the layout and the waves the tutorial left in
		// the battle engine (DefenseBattleLauncher); the battle's corner button goes back to the editor,
		// whose grid was taken down when the editor went off and is built again once.
		[Fact]
		public void TryingTheDefenceFightsTheLayoutThenGoesBackToTheEditor()
		{
			int tower = GameServer.Server.content.buildings.Find(b => b.buildingId == 10).grades[0].unlockUnit.Value;
			using (var h = Editor(s =>
			{
				s.defense.objects = new[] { new DefenseNodeModel { x = 40, y = 4, object_id = tower, object_type = 1 } };
			}))
			{
				Assert.True(h.Tap("Siege button"));
				Assert.True(DefenseSceneReferences.is_test_battle);
				Assert.Equal(tower, CuteTowers.battle.enemyDefense.objects.Single().object_id);
				// The player sends nobody: the defence's wave takes his nexus.
				Assert.True(h.RunUntil(() => CuteTowers.thisStatic.stopped, 3000));
				Assert.StartsWith("0/", UIBattlePlayer.thisStatic.playerNexusHpLabel.text);
				Assert.True(h.Tap("bottomRightDefenseConstructorSprite"));
				DefenseEditor editor = Harness.Find<DefenseEditor>();
				Assert.Equal(1, editor.towers_count);
				Assert.Equal(230, UnityEngine.Object.FindObjectsOfType<DefenseNode>().Length);
				Assert.Empty(EngineLoop.exceptions);
			}
		}

		// The cost check: wood and stone the wallet lacks are bought with crystals before the tower is;
		// past the garrison's tower count the palette refuses.
		[Fact]
		public void ATowerBeyondTheWalletCostsCrystalsAndOnePastTheLimitIsRefused()
		{
			int limit = GameServer.Server.content.buildings.Find(b => b.buildingId == 11).grades[0].towersCount.Value;
			int tower = GameServer.Server.content.buildings.Find(b => b.buildingId == 10).grades[0].unlockUnit.Value;
			using (var h = Editor(s =>
			{
				s.defense.objects = Enumerable.Range(0, limit - 1).Select(i => new DefenseNodeModel { x = 30 + 4 * i, y = 0, object_id = tower, object_type = 1 }).ToArray();
				s.wallet.wood = s.wallet.stone = 10;
			}))
			{
				DefenseConstructorHUD hud = DefenseConstructorHUD.instance;
				int crystals = h.server.State.wallet.crystal;
				// The HUD's shop button opens the editor's own crystal shop.
				Assert.True(h.Tap("crystalShopButton"));
				h.Frames(2);
				Assert.True(hud.crystalShopWindow.gameObject.activeInHierarchy);
				Assert.True(h.Tap("Close button"));
				h.Frames(10);
				Touch(h, "Node Z02 X20");
				Assert.True(h.Tap("1 Tower 1 button"));
				int price = int.Parse(hud.showMeHow.buyResources.crystalsValue.text);
				Assert.True(price > 0);
				Assert.True(h.Tap("buyResources/buyButton"));
				Assert.True(h.RunUntil(() => Kept(h, 1) == limit, 100));
				Assert.Equal(crystals - price, h.server.State.wallet.crystal);
				Assert.Equal(0, h.server.State.wallet.wood);
				Touch(h, "Node Z04 X24");
				Assert.True(h.Tap("2 Tower 2 button"));
				Assert.Equal("[373737]SMH_DEFENSE_TOWER_LIMIT_REACHED", hud.showMeHow.text.text);
				Assert.Equal(limit, Harness.Find<DefenseEditor>().towers_count);
			}
		}

		// The blocks DefenseGridBlocker shows, from DefenseVerifier: a tower closes its cell and, within
		// the garrison's block radius, its neighbours (which the row's parity decides) to other towers;
		// the side strips are closed; a free cell is closed to a barrier where it would join three.
		[Fact]
		public void TheVerifierClosesCellsAroundTowersAndBarrierGroups()
		{
			Func<int, int, int, DefenseNodeModel> node = (x, y, type) => new DefenseNodeModel { x = x * 2 + y % 2, y = y * 2, object_id = 1, object_type = type };
			var layout = new[] { node(20, 1, 1), node(30, 1, 2), node(30, 2, 2) };
			int[] towers = DefenseVerifier.GetTowersBlocks(layout, DefenseVerifier.GetFullGrid(layout), 1);
			Func<int, int, int> at = (x, y) => y * 46 + x;
			Assert.Equal(new[] { 0, 1, 1, 0 }, new[] { towers[at(19, 0)], towers[at(20, 0)], towers[at(21, 0)], towers[at(22, 0)] });
			Assert.Equal(new[] { 0, 1, 3, 1, 0 }, new[] { towers[at(18, 1)], towers[at(19, 1)], towers[at(20, 1)], towers[at(21, 1)], towers[at(22, 1)] });
			Assert.Equal(new[] { 100, 0, 0, 100 }, new[] { towers[at(12, 3)], towers[at(13, 3)], towers[at(39, 3)], towers[at(40, 3)] });
			int[] barriers = DefenseVerifier.GetBarriersBlocks(layout, DefenseVerifier.GetFullGrid(layout));
			Assert.Equal(new[] { 2, 2, 6, 0 }, new[] { barriers[at(30, 0)], barriers[at(29, 2)], barriers[at(30, 2)], barriers[at(33, 2)] });
			layout = layout.Concat(new[] { node(32, 2, 2) }).ToArray();
			barriers = DefenseVerifier.GetBarriersBlocks(layout, DefenseVerifier.GetFullGrid(layout));
			Assert.Equal(3, barriers[at(31, 2)]);
		}
	}
}
