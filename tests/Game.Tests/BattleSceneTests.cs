// The battle scene's jobs: a campaign battle fought from the HUD (unit taps, a spell dragged onto the
// field) ends in the result window and goes back to town; pause, speed and retreat; a PvP battle from
// the siege button played again as replays. Then the tutorial's PvP battle, which ends through its own
// command and shows the rating the server gave.
using System.Linq;
using battle.Components;
using Rendering;
using Rendering.Components;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
	public class BattleSceneTests
	{
		// A player past the tutorial (named, one PvP battle won) with campaign 3 open and his warriors,
		// signed in and in the town.
		static Harness InTown(int warriors = 20, int pvpWon = 1, int nextCampaign = 3)
		{
			var h = new Harness();
			Assert.True(h.RunUntil(() => h.Scene == "PvE_Elf_Scene"));
			Host.Program.PastTutorial(h.server);
			h.server.State.progress.nextCampaignId = nextCampaign;
			h.server.State.metrics[models.user.MetricType.pvp_won].value = pvpWon;
			h.server.State.Unit(1).count = warriors;
			h.Start();
			Assert.True(h.RunUntil(() => h.Scene == "Town"));
			h.Frames(20);
			return h;
		}

		// The town's map, the mission's info, Go, and the start timer's countdown.
		static CuteTowers ToMission(Harness h, string mission)
		{
			Assert.True(h.Tap("Attack button"));
			Assert.True(h.Tap(mission));
			Assert.True(h.Tap("Go button"));
			Assert.True(h.RunUntil(() => h.Scene == "PvE_1_Scene" && CuteTowers.thisStatic != null && CuteTowers.thisStatic.enabled, 300));
			return CuteTowers.thisStatic;
		}

		// The town's map, its PvP button, and a unit's tap, which ends choosing and starts the fight.
		static CuteTowers ToPvp(Harness h)
		{
			Assert.True(h.Tap("Attack button"));
			Assert.True(h.Tap("PVP button"));
			Assert.True(h.RunUntil(() => h.Scene == "PvP" && CuteTowers.thisStatic != null && CuteTowers.IsEnemyChooseMode));
			Assert.True(h.RunUntil(() => h.Tap("Unit slot 1") && !CuteTowers.IsEnemyChooseMode, 50));
			return CuteTowers.thisStatic;
		}

		static bool Ended(CuteTowers towers)
		{
			return towers.battleEngine.systemCheckWinner.IsGameEnded;
		}

		// Taps the first unit slot every few frames until the engine ends the battle; returns the
		// result window once it is open.
		static UIBattleResultWindow Fight(Harness h, CuteTowers towers, System.Action atTap10 = null)
		{
			for (int i = 0; i < 100 && !Ended(towers); i++)
			{
				h.Tap("Unit slot 1");
				h.Frames(3);
				if (i == 10 && atTap10 != null)
					atTap10();
			}
			UIBattleResultWindow window = towers.uiBattlePlayer.resultWindow;
			Assert.True(h.RunUntil(() => window.gameObject.activeInHierarchy));
			return window;
		}

		// Each of the player's units stands where its entity is on the grid.
		static void VisualsFollowEntities(CuteTowers towers)
		{
			int units = 0;
			foreach (var entity in towers.battleEngine.engine.entities)
			{
				var visual = entity.GetComponent<ComponentUnityGameObject>();
				var team = entity.GetComponent<ComponentTeam>();
				if (visual == null || team == null || team.number != 0 || entity.GetComponent<ComponentAi>() == null) continue;
				Vector3 at = towers.battleEngine.searchGrid.GetByLogic(entity.GetComponent<ComponentTransform>().Position).world_position.ToVector3();
				Assert.InRange(Vector3.Distance(visual.instanceTransform.position, at), 0f, 2f);
				units++;
			}
			Assert.True(units > 0);
		}

		[Fact]
		public void CampaignBattleFoughtFromTheHudShowsTheVerifiedResultAndGoesBackToTown()
		{
			using (var h = InTown())
			{
				h.server.State.wallet.gold = 990;
				CuteTowers towers = ToMission(h, "1 - 2");
				var drag = new System.IO.StringWriter();
				UIBattleResultWindow window = Fight(h, towers, () =>
				{
					Host.Program.Execute("drag Free Spell > /Tower_Electro_T1(Clone)", drag);
					VisualsFollowEntities(towers);
				});
				Assert.StartsWith("dragged", drag.ToString());

				// The server got every spawn and the spell, and counted the stars and loot the client sent
				// (the gold up to the castle's storage).
				models.user.battle.BattleModel battle = h.server.State.finishedBattles.Values.Single();
				Assert.Equal(20, battle.playerActions.frames.Values.Count(f => f.unit == 1));
				Assert.Contains(battle.playerActions.frames.Values, f => f.spell == (int)ProjectSettings.SpellType.FreeSpell);
				Assert.Equal(0, h.server.State.Unit(1).count);
				models.user.MissionInfo mission = h.server.State.Mission(3);
				Assert.Equal(3, mission.starsCount);
				Assert.Equal(300 - towers.collected.gold, mission.gold);
				Assert.Equal(1000, h.server.State.wallet.gold);

				UIBattleResultWindowVariant result = window.resultWindowVariant;
				Assert.True(result.victoryObject.activeSelf);
				Assert.Equal(3, result.stars.Count(s => s.gameObject.activeSelf));
				Assert.Equal(3, towers.uiBattlePlayer.uiBattleStarsProgress.starCount);
				Assert.True(h.RunUntil(() => result.goldLabel.text == towers.collected.gold.ToString(), 30));
				Assert.False(result.ratingLabel.gameObject.activeSelf);
				Assert.Equal("x20", result.spentUnits[0].unitCountLabel.text);

				Assert.True(h.Tap("townButton"));
				Assert.True(h.RunUntil(() => h.Scene == "Town"));
				Assert.Equal(4, models.user.UserModel.Instance.progress.nextCampaignId);
				Assert.Empty(EngineLoop.exceptions);
			}
		}

		[Fact]
		public void PauseHoldsTheBattleTheSpeedSwitchesAndRetreatGoesToTown()
		{
			using (var h = InTown())
			{
				CuteTowers towers = ToMission(h, "1 - 2");
				Assert.Equal(1.5f, Time.timeScale);
				Assert.True(h.Tap("timeScaleButton"));
				Assert.Equal("x2", towers.uiBattlePlayer.timeScaleButton.GetComponent<UIBattleTimeScaleSwitch>().label.text);
				Assert.Equal(2f, Time.timeScale);

				Assert.True(h.Tap("Pause button"));
				GameObject pause = towers.uiBattlePlayer.pauseButton.GetComponent<BattlePauseButton>().pauseWindow.gameObject;
				Assert.True(pause.activeSelf);
				int tick = towers.systemPlayer.tick;
				h.Frames(10);
				Assert.Equal(tick, towers.systemPlayer.tick);
				Assert.True(h.Tap("continueButton"));
				Assert.True(h.RunUntil(() => !pause.activeSelf, 30));
				Assert.Equal(2f, Time.timeScale);
				h.Frames(10);
				Assert.True(towers.systemPlayer.tick > tick);

				Assert.True(h.Tap("Pause button"));
				Assert.True(h.Tap("retreatButton"));
				Assert.True(h.RunUntil(() => h.Scene == "Town"));
				Assert.Equal(1f, Time.timeScale);
				Assert.Empty(h.server.State.finishedBattles);
				Assert.Empty(EngineLoop.exceptions);
			}
		}

		[Fact]
		public void PvpBattlesFromTheSiegeButtonPlayAgainAsReplays()
		{
			using (var h = InTown(40))
			{
				for (int fight = 0; fight < 2; fight++)
				{
					UIBattleResultWindow live = Fight(h, ToPvp(h));
					Assert.Equal(h.server.State.attackLog[0].rating.ToString(), live.resultWindowVariant.ratingLabel.text);
					Assert.True(h.RunUntil(() => UIBattlePlayer.thisStatic.playerRatingLabel.text == h.server.State.rating.ToString(), 60));
					Assert.True(h.Tap("townButton"));
					Assert.True(h.RunUntil(() => h.Scene == "Town"));
				}

				// The older attack from the log; the newer one is offered next.
				Assert.True(h.Tap("Defense Log button"));
				Assert.True(h.Tap("tabs 2"));
				Assert.True(h.RunUntil(() => h.Tap("Entry 001/replayButton"), 30));
				foreach (models.user.DefenseLogModel log in h.server.State.attackLog.AsEnumerable().Reverse())
				{
					Assert.True(h.RunUntil(() => h.Scene == "PvP" && CuteTowers.isReplay && CuteTowers.battle._id == log.battleId
						&& !CuteTowers.thisStatic.uiBattlePlayer.resultWindow.gameObject.activeInHierarchy));
					// The blocker takes the touches; the flight over the field is cut short at once.
					CuteTowers towers = CuteTowers.thisStatic;
					Assert.True(Harness.Find<ReplayBlocker>().boxCollider.enabled);
					Assert.Null(Harness.Find<MockFlyingCamera>());
					UIBattleResultWindow window = towers.uiBattlePlayer.resultWindow;
					Assert.True(h.RunUntil(() => window.gameObject.activeInHierarchy));
					// The recorded spawns played again through the engine, to the recorded end.
					Assert.Equal(h.server.State.finishedBattles[log.battleId].playerActions.frames.Values.Count(f => f.unit == 1), towers.lostTroops[1]);
					UIBattleResultWindowVariant result = window.resultWindowVariant;
					Assert.True(result.victoryObject.activeSelf);
					Assert.Equal(log.rating.ToString(), result.ratingLabel.text);
					Assert.False(result.expLabel.gameObject.activeSelf);
					Assert.Equal(log == h.server.State.attackLog[1], result.replayButtons[0].activeSelf);
					if (result.replayButtons[0].activeSelf)
						Assert.True(h.Tap("replayButtons 1"));
				}
				Assert.Equal(2, h.server.State.finishedBattles.Count);
				Assert.Equal(2, h.server.State.attackLog.Count);
				Assert.Empty(EngineLoop.exceptions);
			}
		}

		// Before a first PvP win the siege button starts the tutorial's PvP battle: no server start,
		// the end reported by TutorialPvpEndCommand, the rating shown as the server's gain.
		[Fact]
		public void FirstPvpBattleIsTheTutorialsAndShowsTheRatingTheServerGave()
		{
			using (var h = InTown(pvpWon: 0, nextCampaign: 5))
			{
				CuteTowers towers = ToPvp(h);
				Assert.True(CuteTowers.isTutorialPVP);
				UIBattleResultWindow window = Fight(h, towers);
				Assert.True(window.resultWindowVariant.victoryObject.activeSelf);
				Assert.Equal(10, h.server.State.rating);
				Assert.Equal("10", window.resultWindowVariant.ratingLabel.text);
				Assert.Equal(1, h.server.State.metrics[models.user.MetricType.pvp_won].value);
				Assert.Empty(h.server.State.battles);
				Assert.Empty(h.server.State.attackLog);
				Assert.Empty(EngineLoop.exceptions);
			}
		}
	}
}
