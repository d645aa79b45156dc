// The campaign, PvP, defence log, season and ranking jobs, each from the town's taps to the loaded
// battle or the filled window against the game server stand-in; then the rules under them: the
// search's price, the daily quests' day, the season's end.
using System;
using System.Linq;
using models.user;
using Rendering;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
	public class CampaignPvpTests
	{
		// A player past the tutorial (next mission 5) with five warriors, landed in the town with the
		// release notes read; state sets the server's user before the start.
		static Harness InTown(Action<GameServer.State> state = null)
		{
			var h = new Harness();
			Host.Program.PastTutorial(h.server);
			h.server.State.Unit(1).count = 5;
			PlayerPrefs.SetInt("lastGameVersion", CurrentBundleVersion.bundleVersionCode);
			if (state != null)
				state(h.server.State);
			Assert.True(h.RunUntil(() => h.Scene == "Town"));
			h.Frames(10);
			return h;
		}

		static string Label(string path)
		{
			return Host.Program.FindPath(path).GetComponent<UILabel>().text;
		}

		static bool Shown(string path)
		{
			return Host.Program.FindPath(path) != null;
		}

		[Fact]
		public void CampaignMissionFromTheMapLoadsItsBattle()
		{
			using (var h = InTown())
			{
				Assert.True(h.Tap("campaignButton"));
				Assert.Equal("map_shield", Host.Program.FindPath("1 - 3").GetComponent<UISprite>().spriteName);
				Assert.Equal("map_sword", Host.Program.FindPath("1 - 4").GetComponent<UISprite>().spriteName);
				Assert.Equal("map_lock", Host.Program.FindPath("1 - 5").GetComponent<UISprite>().spriteName);
				Assert.True(h.Tap("1 - 4"));
				Assert.Equal("QUEST_CAPTION_5", Label("Quest info window/questCaption"));
				Assert.Equal("500", Label("Quest info window/labelGold"));
				Assert.Equal(5, QuestInfo().gridEnemy.enemySlots.Count(x => x.gameObject.activeSelf));
				Assert.True(h.Tap("Go button"));
				Assert.True(h.RunUntil(() => h.Scene == "PvE_1_Scene", 300));
				Assert.Equal(5, CuteTowers.battle.levelId);
				Assert.Equal(1, h.server.State.battles.Values.Single().playerUnits.Single().id);
				Assert.Empty(EngineLoop.exceptions);
			}
		}

		static bool InPvp(Harness h)
		{
			return h.RunUntil(() => h.Scene == "PvP" && PVPEnemy.thisStatic != null && PVPEnemy.thisStatic.initiated, 300);
		}

		static QuestInfoWindow QuestInfo()
		{
			return PlayerTownStructure.thisStatic.mapChooserWindow.GetComponent<AdventureMap>().questInfoWindow;
		}

		// The spell tower quest, once the tower stands, pays its crystal and gives way to the daily
		// PvE quest, which pays after a campaign win today.
		[Fact]
		public void TownQuestsPayTheSpellTowerAndTheDailyCampaignWin()
		{
			using (var h = InTown(s => { s.Building(6).grade = 1; s.dailyPve = GameServer.Server.Now; }))
			{
				Assert.True(h.Tap("0 Spell Tower Quest"));
				Assert.True(h.Tap("0 Spell Tower Quest/Spell Tower Quest panel/2 Collect message/Collect button"));
				Assert.True(h.RunUntil(() => UserModel.Instance.questSpellTower && Shown("1 PvE Quest"), 100));
				Assert.Equal(101, h.server.State.wallet.crystal);
				Assert.True(h.Tap("1 PvE Quest"));
				Assert.True(h.Tap("1 PvE Quest/collect_message/collect_button"));
				Assert.True(h.RunUntil(() => UserModel.Instance.wallet.crystal == 106 && !Shown("1 PvE Quest"), 100));
				Assert.Equal(106, h.server.State.wallet.crystal);
				Assert.Empty(EngineLoop.exceptions);
			}
		}

		// The PvP quest counts only today's wins: four today and one yesterday show the condition,
		// not the reward. A PvE reward claimed today hides that quest.
		[Fact]
		public void DailyQuestsCountOnlyTodaysWins()
		{
			using (var h = InTown(s =>
			{
				s.questSpellTower = true;
				s.dailyPve = s.dailyPveReward = GameServer.Server.Today + 1000;
				for (int i = 0; i < 4; i++)
					s.dailyPvp[i] = GameServer.Server.Now;
				s.dailyPvp[4] = GameServer.Server.Today - 1000;
			}))
			{
				Assert.False(Shown("1 PvE Quest"));
				Assert.True(h.Tap("2 PvP Quest"));
				Assert.True(Shown("2 PvP Quest/condition_message"));
				Assert.False(Shown("2 PvP Quest/collect_message"));
			}
		}

		[Fact]
		public void PvpAttackFindsAnEnemyChangesItAndReportsTheBattle()
		{
			using (var h = InTown())
			{
				Assert.True(h.Tap("campaignButton"));
				Assert.Equal("50", Label("PVP button/labelGold"));
				Assert.True(h.Tap("PVP button"));
				Assert.True(InPvp(h));
				Assert.True(CuteTowers.IsEnemyChooseMode);
				Assert.Equal("Arlen", Label("uiBattleEnemyInfo/labelEnemyName"));
				Assert.Equal("50", Label("uiBattleNextEnemy/Price label"));
				Assert.True(h.Tap("uiBattleNextEnemy"));
				Assert.True(h.RunUntil(() => CuteTowers.battle.enemyName == "Brisa" && !PVPEnemy.thisStatic.IsNextEnemyHUDBlocked, 300));
				Assert.Equal("12", Label("uiBattleWinLossRating/winLabel"));
				Assert.Equal(CuteTowers.battle.enemyRating.ToString(), Label("uiBattleEnemyInfo/labelEnemyRating"));
				Assert.Equal(400, h.server.State.wallet.gold);
				Assert.True(h.Tap("Unit slot 1"));
				Assert.True(h.RunUntil(() => !CuteTowers.IsEnemyChooseMode, 100));
				Assert.Single(h.server.State.battles);
				Assert.True(h.RunUntil(() => h.server.State.attackLog.Count == 1, 3000));
				DefenseLogModel log = h.server.State.attackLog[0];
				Assert.Equal("Brisa", log.enemyName);
				Assert.Contains(log.battleId, h.server.State.finishedBattles.Keys);
				Assert.Empty(h.server.State.battles);
				Assert.Empty(EngineLoop.exceptions);
			}
		}

		// Short of gold, the search first offers the missing gold for crystals; it starts once bought and
		// leaves the client's wallet as the server's. The next enemy offers its price the same way.
		[Fact]
		public void PvpSearchShortOfGoldOffersItForCrystals()
		{
			using (var h = InTown(s => s.wallet.gold = 20))
			{
				Assert.True(h.Tap("campaignButton"));
				Assert.True(h.Tap("PVP button"));
				ShowMeHow_BuyResources buy = PlayerTownStructure.thisStatic.showMeHow.buyResources;
				Assert.True(buy.gameObject.activeSelf);
				Assert.Equal("3", buy.crystalsValue.text);
				Assert.Equal(-1, h.server.State.enemy);
				Assert.True(h.Tap("buyButton"));
				Assert.True(InPvp(h));
				Assert.Equal(0, h.server.State.enemy);
				Assert.Equal(97, h.server.State.wallet.crystal);
				// The client's wallet paid the search as the server did: the gold held, the rest in crystals.
				Assert.Equal(97, UserModel.Instance.wallet.crystal);
				Assert.Equal(0, UserModel.Instance.wallet.gold);
				Assert.True(h.Tap("uiBattleNextEnemy"));
				// No gold left: the whole 50 in crystals.
				Assert.Equal("5", Label("PvP enemy/showMeHow/buyResources/crystalsValue"));
				Assert.True(h.Tap("PvP enemy/showMeHow/buyResources/buyButton"));
				Assert.True(h.RunUntil(() => CuteTowers.battle.enemyName == "Brisa", 300));
				Assert.Equal(0, h.server.State.wallet.gold);
				Assert.Equal(92, h.server.State.wallet.crystal);
				Assert.Empty(EngineLoop.exceptions);
			}
		}

		// The attack of the host's --attacked start (its gifts, whose window comes first, left out).
		[Fact]
		public void DefenceLogShowsTheAttacksAndRevengeStartsTheBattle()
		{
			using (var h = InTown(s => { Host.Program.Attacked(s); s.gifts.Clear(); }))
			{
				Assert.Equal("1", Label("Defense Log button/badgeLabel"));
				Assert.True(h.RunUntil(() => Shown("youHaveBeenAttackedWindow"), 100));
				Assert.Equal("1", Label("youHaveBeenAttackedWindow/attacksLabel"));
				Assert.True(h.Tap("Defense Log button"));
				Assert.Equal("Brisa", Label("Entry 000/labelEnemyName"));
				Assert.Equal("BATTLE_LOG_LOST", Label("Entry 000/labelResult"));
				Assert.Equal("120", Label("Entry 000/labelGold"));
				Assert.Equal("x11", Label("Entry 000/enemyUnits 1/unitCount"));
				Assert.Equal("0", Label("Defense Log button/badgeLabel"));
				Assert.True(h.Tap("tabs 2"));
				Assert.True(h.RunUntil(() => Shown("defenseLogWindow/noAttacksLabel"), 100));
				Assert.Equal("YOU_DIDNT_ATTACK", Label("defenseLogWindow/noAttacksLabel"));
				Assert.True(h.Tap("tabs 1"));
				Assert.True(h.Tap("Entry 000/revengeButton"));
				Assert.True(InPvp(h));
				Assert.True(CuteTowers.isRevenge);
				Assert.Equal("Brisa", CuteTowers.battle.enemyName);
				Assert.False(Shown("uiBattleNextEnemy"));
				Assert.False(h.server.State.defenseLog[0].canRevenge);
				Assert.Empty(EngineLoop.exceptions);
			}
		}

		// An entry's replay loads the fought battle through BattleWatchCommand.
		[Fact]
		public void ReplayFromALogEntryLoadsTheWatchedBattle()
		{
			using (var h = InTown(Host.Program.Attacked))
			{
				Assert.True(h.Tap("Defense Log button"));
				Assert.True(h.Tap("Entry 000/replayButton"));
				Assert.True(h.RunUntil(() => h.Scene == "PvP", 300));
				Assert.True(CuteTowers.isReplay && CuteTowers.isReplayDefense);
				Assert.Equal("d1", CuteTowers.battle._id);
				h.Frames(20);
				Assert.Equal("Brisa", Label("Battle UI/playerNameLabel"));
				Assert.Empty(EngineLoop.exceptions);
			}
		}

		// An entry's player menu previews the attacker's town (PreviewCommand) and visits it; the
		// visit's leaderboards button lists the players there.
		[Fact]
		public void EnemyPreviewFromALogEntryAndTheVisit()
		{
			using (var h = InTown(Host.Program.Attacked))
			{
				Assert.True(h.Tap("Defense Log button"));
				Assert.True(h.Tap("Entry 000"));
				h.Frames(5);
				Assert.True(h.Tap("previewButton"));
				Assert.True(h.RunUntil(() => Shown("PVP Enemy window/labelEnemyLevel"), 100));
				Assert.Equal("Brisa", Label("PVP Enemy window/labelEnemyName"));
				Assert.Equal(7, PlayerTownStructure.thisStatic.pvpEnemyWindow.enemyUnitGrid.GetComponentsInChildren<PVPEnemyUnit>().Length);
				Assert.True(h.Tap("PVP Enemy window/visitButton"));
				Assert.True(InPvp(h));
				Assert.True(CuteTowers.IsEnemyVisitMode);
				Assert.Equal("Brisa", Label("uiBattleEnemyInfo/labelEnemyName"));
				Assert.True(h.Tap("leaderboardsButton"));
				Assert.True(h.RunUntil(() => Shown("Battle UI/topPlayers/Scroll view/Grid/Entry 001"), 100));
				Assert.Empty(EngineLoop.exceptions);
			}
		}

		// The first season the player sees opens on the new season's page, then the league rules;
		// the top players list the leaders, a spacer and the player with the one above.
		[Fact]
		public void NewSeasonWindowThenTopPlayers()
		{
			using (var h = InTown())
			{
				Assert.True(h.RunUntil(() => Shown("newPVPSeasonWindow"), 100));
				Assert.Equal("WINDOW_CAPTION_SEASON_START", Label("newPVPSeasonWindow/windowCaption"));
				Assert.Equal("90", Label("newPVPSeasonWindow/crystalLabelValue"));
				Assert.True(h.Tap("newPVPSeasonWindow/nextButton"));
				Assert.True(PlayerTownStructure.thisStatic.topPlayers.rulesPage.activeInHierarchy);
				Assert.True(h.Tap("Top players button"));
				Assert.True(h.RunUntil(() => Shown("topPlayers/Scroll view/Grid/Entry 006"), 100));
				Assert.False(PlayerTownStructure.thisStatic.topPlayers.rulesPage.activeSelf);
				Assert.Equal(new[] { "Corvin", "Brisa", "Arlen", "", "Arlen", "Player" }, Enumerable.Range(1, 6).Select(i => Label("topPlayers/Scroll view/Grid/Entry 00" + i + "/nameLabel")));
				Assert.True(Host.Program.FindPath("Entry 004").GetComponent<UITownTopPlayersWindowEntry>().IsEmpty);
				Assert.Empty(EngineLoop.exceptions);
			}
		}

		// A season whose end has passed: the server pays the place's reward in the league and halves
		// the rating; the window shows the end, then the new season.
		[Fact]
		public void SeasonEndPaysTheRewardAndStartsANewSeason()
		{
			long end = GameServer.Server.Now - 60000;
			using (var h = InTown(s =>
			{
				s.seasonEndTime = end;
				s.rating = 150;
				PlayerPrefs.SetString("lastSeasonEndTime", end.ToString());
			}))
			{
				Assert.True(h.RunUntil(() => Shown("newPVPSeasonWindow"), 100));
				Assert.Equal(160, h.server.State.wallet.crystal);
				Assert.Equal(75, h.server.State.rating);
				Assert.Equal(end + 7L * 86400000, UserModel.Instance.seasonEndTime);
				Assert.Equal("WINDOW_CAPTION_SEASON_END", Label("newPVPSeasonWindow/windowCaption"));
				Assert.Equal("place_2", PlayerTownStructure.thisStatic.newPVPSeasonWindow.placeSprite.spriteName);
				Assert.Equal("60", Label("newPVPSeasonWindow/crystalLabelValue"));
				Assert.True(h.Tap("newPVPSeasonWindow/nextButton"));
				Assert.Equal("WINDOW_CAPTION_SEASON_START", Label("newPVPSeasonWindow/windowCaption"));
				Assert.True(h.Tap("newPVPSeasonWindow/nextButton"));
				Assert.False(Shown("newPVPSeasonWindow"));
				Assert.Empty(EngineLoop.exceptions);
			}
		}
	}
}
