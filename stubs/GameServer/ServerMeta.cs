// Stand-in for the game's server: the rules of the other paths (logs, leaderboard, league, season, profile, achievements, gifts, daily quests, name, tutorial end, links, likes, donate).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using models.content;
using models.content.building;
using models.user;
using models.user.building;
using models.user.defense;

namespace GameServer
{
	public partial class Server
	{
		/// <summary>
		/// The buildings the tutorial builds on the device (farm, archers, mages, workshop,
		/// garrison); its end gives them at least grade 1 here too.
		/// </summary>
		static readonly int[] tutorialBuildings = { 3, 8, 9, 10, 11 };

		void AddMetaRoutes()
		{
			On("GET", "/defense/log", DefenseLog);
			On("GET", "/attack/log", (m, b) => new AttackLogResult { attackLog = State.attackLog });
			On("GET", "/leaderboard", Leaderboard);
			On("GET", "/league", (m, b) => new LeagueResult { topPlayers = Top(), bottomPlayers = new List<TopPlayersModel>() });
			On("GET", "/tournament", (m, b) => new TournamentResult { players = Top(), league = League(State.rating) });
			On("GET", "/season", Season);
			On("GET", "/profile/(.+)", Profile);
			On("GET", @"/achievement/(\d+)/claim", AchievementClaim);
			On("GET", "/gifts", (m, b) => new CheckInboxResult { gifts = State.gifts });
			On("GET", "/gifts/claim/(.+)", GiftClaim);
			On("GET", "/daily/pve", (m, b) => Daily(false));
			On("GET", "/daily/pvp", (m, b) => Daily(true));
			On("GET", "/quest/spelltower", QuestSpellTower);
			On("POST", "/name/(.*)", Name);
			On("GET", @"/level/(\d+)", (m, b) => new LevelResult { progress = State.progress });
			On("GET", "/tutorial/finish", TutorialFinish);
			On("GET", "/game/finish", (m, b) => { EndTutorial(); return new GameFinishResult { progress = State.progress, wallet = State.wallet, buildings = State.buildings }; });
			// No sign-in service stands behind these: every token is refused.
			On("POST", "/link/facebook/([01])", (m, b) => { throw new Refusal(152); });
			On("POST", "/link/twitter/([01])", (m, b) => { throw new Refusal(170); });
			On("POST", "/link/google/", (m, b) => { throw new Refusal(174); });
			On("GET", "/facebooklike", FacebookLike);
			// Billing is unpaid: no purchase verifies.
			On("POST", "/donate", (m, b) => { throw new Refusal(114); });
		}

		object DefenseLog(Match m, string body)
		{
			State.defenseLogCheckTime = Now;
			return new DefenseLogResult { defenseLogCheckTime = State.defenseLogCheckTime, defenseLog = State.defenseLog, wallet = State.wallet, rating = State.rating };
		}

		/// <summary>
		/// The player among the made-up opponents, by rating.
		/// </summary>
		List<TopPlayersModel> Top()
		{
			var players = new List<TopPlayersModel>();
			for (int i = 0; i < bots.Length; i++)
				players.Add(new TopPlayersModel { name = bots[i], rating = botRatings[i], pvpWon = i * 3, defWin = i });
			players.Add(new TopPlayersModel { name = State.name, rating = State.rating, pvpWon = State.metrics[MetricType.pvp_won].value, defWin = State.metrics[MetricType.pvp_def].value });
			players = players.OrderByDescending(x => x.rating).ToList();
			for (int i = 0; i < players.Count; i++)
				players[i].rank = i + 1;
			return players;
		}

		/// <summary>
		/// The first three by rating; below them, the player with the one just above.
		/// </summary>
		object Leaderboard(Match m, string body)
		{
			List<TopPlayersModel> players = Top();
			int me = players.FindIndex(x => x.name == State.name);
			return new LeaderboardResult { topPlayers = players.Take(3).ToList(), players = me < 3 ? new List<TopPlayersModel>() : players.GetRange(me - 1, 2) };
		}

		/// <summary>
		/// Once the season's end time has passed: the league's reward for the player's place (the
		/// first three places, then the third's), half the rating kept, a new week-long season.
		/// Before that it only tells the place (counted from 0, as the season window reads it).
		/// </summary>
		object Season(Match m, string body)
		{
			int league = League(State.rating);
			int position = Top().First(x => x.name == State.name && x.rating == State.rating).rank;
			int crystal = 0;
			int? prevLeague = null;
			if (Now >= State.seasonEndTime)
			{
				int[] rewards = State.seasonRewards[Math.Clamp(league - 1, 0, State.seasonRewards.Length - 1)];
				crystal = rewards[Math.Min(position, rewards.Length) - 1];
				State.wallet.crystal += crystal;
				prevLeague = league;
				State.rating /= 2;
				while (State.seasonEndTime <= Now)
					State.seasonEndTime += 7L * 86400000;
				league = League(State.rating);
			}
			return new SeasonEndResult
			{
				position = position - 1, crystal = crystal, league = league, prevLeague = prevLeague, crystalTotal = State.wallet.crystal,
				seasonEndTime = State.seasonEndTime, rating = State.rating, seasonRewards = State.seasonRewards,
			};
		}

		/// <summary>
		/// The player's own profile or a made-up opponent's (142 for another name).
		/// </summary>
		object Profile(Match m, string body)
		{
			string name = m.Groups[1].Value;
			if (name == State.name)
			{
				return new ProfileResult
				{
					name = State.name, level = State.progress.level, rating = State.rating,
					missionsAccomplished = State.progress.nextCampaignId - 1,
					attacksWon = State.metrics[MetricType.pvp_won].value,
					attacksLost = State.attackLog.Count(x => x.winnerTeam != 0),
					defensesWon = State.metrics[MetricType.pvp_def].value,
					defensesLost = State.metrics[MetricType.pvp_deflose].value,
					units = State.units, spells = State.spells,
					tournamentHistory = new List<TournamentHistoryEntryModel>(),
					achievements = State.progress.claimedAchievements.ToArray(),
				};
			}
			int bot = Array.IndexOf(bots, name);
			if (bot < 0)
				throw new Refusal(142);
			var battle = BotBattle(bot);
			return new ProfileResult
			{
				name = name, level = battle.enemyLevel ?? 1, rating = botRatings[bot], missionsAccomplished = bot, attacksWon = bot * 3, defensesWon = bot,
				units = battle.enemyUnits, spells = new List<models.user.spell.SpellSlotModel>(),
				tournamentHistory = new List<TournamentHistoryEntryModel>(), achievements = new int[0],
			};
		}

		/// <summary>
		/// An achievement whose metric has reached its value pays its crystals, once.
		/// </summary>
		object AchievementClaim(Match m, string body)
		{
			int id = Int(m, 1);
			AchievementModel model = content.achievements.Find(x => x.achievementId == id);
			if (model == null)
				throw new Refusal(800);
			int metric;
			if (model.metricIndex != null)
				metric = State.metrics[model.metricType, model.metricIndex.Value].value;
			else if (MetricType.IsArray(model.metricType))
				metric = State.metrics.arrayMetrics.Where(x => x.id == model.metricType).SelectMany(x => x.values).Sum(x => x.value);
			else
				metric = State.metrics[model.metricType].value;
			if (metric < model.metricValue || State.progress.claimedAchievements.Contains(id))
				throw new Refusal(801);
			State.progress.claimedAchievements.Add(id);
			State.wallet.crystal += model.crystalReward;
			State.metrics[MetricType.crystal_res].value += model.crystalReward;
			return new AchievementClaimResult
			{
				claimedAchievements = State.progress.claimedAchievements,
				crystal = State.wallet.crystal,
			};
		}

		/// <summary>
		/// A gift of the inbox adds its amount to its resource (1 stone, 2 wood, 3 food, 4 gold,
		/// 5 crystal); the reply gives the new total.
		/// </summary>
		object GiftClaim(Match m, string body)
		{
			InboxModel gift = State.gifts.Find(x => x.id == m.Groups[1].Value);
			if (gift == null || gift.type < 1 || gift.type > 5)
				throw new Refusal(177);
			State.gifts.Remove(gift);
			WalletModel w = State.wallet;
			int total;
			switch (gift.type)
			{
				case 1: total = w.stone += gift.amount; break;
				case 2: total = w.wood += gift.amount; break;
				case 3: total = w.food += gift.amount; break;
				case 4: total = w.gold += gift.amount; break;
				default: total = w.crystal += gift.amount; break;
			}
			return new ClaimGiftResult { type = gift.type, amount = total };
		}

		/// <summary>
		/// The daily quests, once a day: PvE after a campaign win today, PvP after five PvP wins
		/// today; the crystals by castle grade as the client's ProjectSettingsDbCastle shows them.
		/// </summary>
		object Daily(bool pvp)
		{
			long today = Today;
			if (pvp ? State.dailyPvpReward >= today || State.dailyPvp.Any(x => x < today) : State.dailyPveReward >= today || State.dailyPve < today)
				throw new Refusal(177);
			int[] table = pvp ? ProjectSettingsDbCastle.dailyPVPReward : ProjectSettingsDbCastle.dailyPVEReward;
			int crystal = table[Math.Min(State.Building(1).grade, table.Length - 1)];
			State.wallet.crystal += crystal;
			if (pvp)
				State.dailyPvpReward = Now;
			else
				State.dailyPveReward = Now;
			return new DailyResult { crystal = State.wallet.crystal, dailyPveReward = State.dailyPveReward, dailyPvpReward = State.dailyPvpReward };
		}

		/// <summary>
		/// The spell tower quest pays 1 crystal, once, when the spell tower is built.
		/// </summary>
		object QuestSpellTower(Match m, string body)
		{
			if (State.questSpellTower || State.Building(6).grade < 1)
				throw new Refusal(177);
			State.questSpellTower = true;
			State.wallet.crystal += 1;
			return new QuestSpellTowerResult { crystal = State.wallet.crystal, dailyPvpReward = State.dailyPvpReward };
		}

		class NameData
		{
			public WalletModel wallet;
			public DefenseNodeModel[] objects;
			public List<Wave> waves;
			public MetricsModel metrics;
			public int[] stars;
		}

		/// <summary>
		/// The player's name, once (102), unused (101), 3 to 20 letters, digits, spaces or
		/// underscores (175). It ends the offline tutorial: the body hands over what it changed
		/// on the device (wallet, defence, metrics, the stars of missions 2 and 3; a mission won
		/// there has paid its loot and opens the next one).
		/// </summary>
		object Name(Match m, string body)
		{
			string name = m.Groups[1].Value.Trim();
			if (!Regex.IsMatch(name, @"^[\p{L}\p{Nd}_ ]{3,20}$"))
				throw new Refusal(175);
			if (State.name.Length > 0)
				throw new Refusal(102);
			if (bots.Any(x => string.Equals(x, name, StringComparison.OrdinalIgnoreCase)))
				throw new Refusal(101);
			var data = Body<NameData>(body);
			if (data != null)
			{
				if (data.wallet != null)
				{
					WalletModel w = State.wallet;
					w.gold = data.wallet.gold;
					w.food = data.wallet.food;
					w.wood = data.wallet.wood;
					w.stone = data.wallet.stone;
					w.crystal = data.wallet.crystal;
				}
				if (data.objects != null)
					State.defense.objects = data.objects;
				if (data.waves != null)
					State.defense.waves = data.waves;
				if (data.metrics != null)
				{
					foreach (SimpleMetric metric in data.metrics.simpleMetrics)
						State.metrics[metric.id].value = metric.value;
					foreach (ArrayMetric metric in data.metrics.arrayMetrics)
						foreach (ArrayMetricValue value in metric.values ?? new List<ArrayMetricValue>())
							State.metrics[metric.id, value.index].value = value.value;
				}
				for (int i = 0; data.stars != null && i < data.stars.Length && i < 2; i++)
				{
					MissionInfo mission = State.Mission(i + 2);
					mission.starsCount = Math.Max(mission.starsCount, data.stars[i]);
					if (data.stars[i] > 0)
					{
						mission.gold = mission.food = mission.wood = mission.stone = mission.crystal = mission.exp = 0;
						State.progress.nextCampaignId = Math.Max(State.progress.nextCampaignId, i + 3);
					}
				}
			}
			EndTutorial();
			State.name = name;
			return new NameResult { name = name, seasonEndTime = State.seasonEndTime };
		}

		/// <summary>
		/// The played tutorial's end. Its last step started the spell tower on the device, which
		/// paid for it (the wallet came with the name): the upgrade runs on here as the device
		/// started it, ending after its grade's upgradeTime minutes.
		/// </summary>
		object TutorialFinish(Match m, string body)
		{
			BuildingSlot spellTower = State.Building(6);
			if (spellTower.grade == 0 && spellTower.upgradeEndTime == null)
				spellTower.upgradeEndTime = Now + (BuildingModelOf(6).grades[spellTower.grade].upgradeTime ?? 0) * 60000L;
			EndTutorial();
			return new TutorialFinishResult();
		}

		public void EndTutorial()
		{
			State.tutorialFinished = true;
			foreach (int id in tutorialBuildings)
			{
				BuildingSlot slot = State.Building(id);
				slot.grade = Math.Max(1, slot.grade);
			}
		}

		/// <summary>
		/// The like can't be checked here; it pays 5 crystals once.
		/// </summary>
		object FacebookLike(Match m, string body)
		{
			if (State.facebookLiked)
				throw new Refusal(177);
			State.facebookLiked = true;
			State.wallet.crystal += 5;
			State.metrics[MetricType.fb_like].value = 1;
			return new FacebookLikeResult { crystal = State.wallet.crystal };
		}
	}
}
