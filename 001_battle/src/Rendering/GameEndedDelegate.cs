using System;
using battle.Common;
using battle.Components;
using battle.EntityEngine;
using models.content.level;
using models.user.battle;
using Rendering.Components;
using Rendering.Systems;

namespace Rendering
{
	/// <summary>
	/// End of a live fight, called once by SystemCheckWinner. The scene stops and the winners
	/// cheer; the result goes to the server (TutorialPveEndCommand on a tutorial level,
	/// TutorialPvpEndCommand in the tutorial PvP, BattleVerifyCommand otherwise; a defence try
	/// reports nothing) and the result window opens once it has answered. A fight with at least one
	/// star is won.
	/// </summary>
	public sealed class GameEndedDelegate : IGameEndedDelegate
	{
		private BattleModel battle;
		private LevelModel level;

		public GameEndedDelegate(BattleModel battle, LevelModel level)
		{
			this.battle = battle;
			this.level = level;
		}

		public void invoke()
		{
			var cuteTowers = CuteTowers.thisStatic;
			var engine = cuteTowers.battleEngine;

			// The actions since the last report complete the record the server checks.
			var actions = engine.systemPlayer.GetAndClearPlayerActions();
			actions.damagePercent = engine.systemModificatorHealth2Target.damage_percent;
			actions.resources = cuteTowers.collected;
			cuteTowers.ConsumeUnits(actions);

			bool win = actions.starsCount.Value > 0;
			EndScene(win ? 0 : 1);

			if (DefenseSceneReferences.is_test_battle)
				return;

			// The offline tutorial answers from CuteTowers.collected and fills it with the reward,
			// so the window reads it only in the callbacks.
			if (CuteTowers.isTutorialPVP)
			{
				new TutorialPvpEndCommand(cuteTowers.lostTroops).Run(null, result =>
				{
					ShowResult(win, actions.starsCount.Value, actions.damagePercent.Value, result.rating - CuteTowers.ratingCache);
				});
			}
			else if (null != level && level.tutorial)
			{
				new TutorialPveEndCommand(level.levelId).Run(null, result =>
				{
					ShowResult(win, actions.starsCount.Value, actions.damagePercent.Value, 0);
				});
			}
			else
			{
				new BattleVerifyCommand(battle._id, actions).Run(null, result =>
				{
					ShowResult(result.starsCount > 0, result.starsCount, result.damagePercent, result.gotRating);
				});
			}
		}

		/// <summary>
		/// Stops the simulation, hides the battle HUD and lets the winning team's units cheer.
		/// </summary>
		internal static void EndScene(int winnerTeam)
		{
			var cuteTowers = CuteTowers.thisStatic;
			cuteTowers.stopped = true;
			cuteTowers.uiBattlePlayer.battlePanel.SetActive(false);
			cuteTowers.uiBattlePlayer.hudPanel.SetActive(false);

			foreach (Entity entity in cuteTowers.battleEngine.engine.entities)
			{
				var team = entity.GetComponent<ComponentTeam>();
				if (null == team || winnerTeam != team.number)
					continue;
				if (null == entity.GetComponent<ComponentAi>() || null != entity.GetComponent<ComponentTowerMarker>())
					continue;
				SystemUnityAIAnimatorController.Cheer(entity);
			}
		}

		private void ShowResult(bool win, int stars, int damage, int rating)
		{
			var window = CuteTowers.thisStatic.uiBattlePlayer.resultWindow;
			var collected = CuteTowers.thisStatic.collected;
			int levelId = battle.levelId ?? 0;

			if (!CuteTowers.isPvP)
			{
				if (win)
					window.ShowVictoryPVE(levelId, collected.experience, collected.stone, collected.wood, collected.gold, stars, damage);
				else
					window.ShowLossPVE(levelId, collected.experience, collected.stone, collected.wood, collected.gold, damage);
				return;
			}

			if (win)
				window.ShowVictoryPVP(levelId, collected.experience, rating, collected.stone, collected.wood, collected.gold, stars, damage, false);
			else
				window.ShowLossPVP(levelId, collected.experience, rating, collected.stone, collected.wood, collected.gold, stars, damage, false);

			// The rating icons fly from the side that loses rating to the side that gains it.
			if (null != window.hudRatingAnimation)
				window.hudRatingAnimation.PlayAnimation(!win, Math.Abs(rating));
		}
	}
}
