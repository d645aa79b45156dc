/*
 * Static hooks, run at battle, scene and upgrade milestones, that start tutorial coroutines
 * through CoroutineHandler and send analytics events. BattleStarted and SceneLoaded pick a tracker
 * coroutine from the campaign id and the player's tutorial state, and they update
 * ProjectSettingsDbAnalytics.tutorialEventPlace; the battle steps close the current place with
 * "_end" before naming the next one. BattleEnded may show an end-of-battle dialogue, ChooseEnemy
 * walks through the PvP send-warrior tooltip, and the upgrade hooks act only outside the tutorial.
 */
using UnityEngine;
using System.Collections;
using models.user.queue;
using DefenseContructor;
using System.Collections.Generic;

public static class TutorialEvents
{
	public static IEnumerator ChooseEnemy()
	{
		// Polled at each frame end until the PvP enemy is initiated and its fader is hidden.
		while (!PVPEnemy.thisStatic.initiated || PVPEnemy.thisStatic.uiBattleFader.gameObject.activeSelf)
			yield return new WaitForEndOfFrame();

		var battle_player = Rendering.CuteTowers.thisStatic.uiBattlePlayer;
		// Points the global tooltip system at the battle player's system before the tooltip is
		// fetched.
		TooltipSystem.thisStatic = battle_player.tooltipSystem;
		var tooltip = TooltipSystem.thisStatic.tooltip;

		TutorialActions.MoveCamera_VanguardOfTeam(1);

		tooltip.ShowForced(Tutorial.TooltipType.battle_4_mathew_pvp_say_send_warrior);

		// Game time stays paused while the tooltip is visible; the loop below polls its
		// visibility.
		TimeManager.Pause();

		while(tooltip.gameObject.activeSelf)
			yield return new WaitForEndOfFrame();

		TimeManager.Unpause();

		// Runs one battle engine update right away after unpausing.
		Rendering.CuteTowers.thisStatic.battleEngine.Update();

		DbConversion.Send(DbConversionStep.Step_08_Spawned_1);
	}

	public static void BattleStarted(int campaignId)
	{
		CoroutineHandler.StartCoroutine_Static(TutorialActions.Track_EnoughMorale());

		// Reset on every battle start, tutorial or not.
		TutorialActions.can_show_spawn_tips = false;
		TutorialActions.spell_tutorial = false;

		if (PlayerTownStructure.IsTutorial)
		{
			CoroutineHandler.StartCoroutine_Static(TutorialActions.Track_EnemyNexusIsAttacked());
			CoroutineHandler.StartCoroutine_Static(TutorialActions.Track_PlayerNexusIsAttacked());
			CoroutineHandler.StartCoroutine_Static(TutorialActions.Track_EnoughMoraleForSpawn());

			// Campaign 1 starts its intro tracker without analytics. Campaigns 2 and 3 and
			// negative ids (PvP) each end the current place, switch to battle_1, battle_2 or
			// battle_3, and start it. Other ids start only the three general trackers above.
			if (campaignId == 1)
			{
				CoroutineHandler.StartCoroutine_Static(TutorialActions.Track_BattleTutorial_0_Intro());
			}
			else if (campaignId == 2)
			{
				ProjectSettingsDbAnalytics.NewEvent_Tutorial(ProjectSettingsDbAnalytics.tutorialEventPlace + "_end");
				ProjectSettingsDbAnalytics.tutorialEventPlace = "battle_1";
				ProjectSettingsDbAnalytics.NewEvent_Tutorial(ProjectSettingsDbAnalytics.tutorialEventPlace + "_start");

				CoroutineHandler.StartCoroutine_Static(TutorialActions.Track_Battle_Tutorial_2());
			}
			else if (campaignId == 3)
			{
				ProjectSettingsDbAnalytics.NewEvent_Tutorial(ProjectSettingsDbAnalytics.tutorialEventPlace + "_end");
				ProjectSettingsDbAnalytics.tutorialEventPlace = "battle_2";
				ProjectSettingsDbAnalytics.NewEvent_Tutorial(ProjectSettingsDbAnalytics.tutorialEventPlace + "_start");

				CoroutineHandler.StartCoroutine_Static(TutorialActions.Track_Battle_Tutorial_3());
			}
			else if (campaignId < 0) // pvp
			{
				ProjectSettingsDbAnalytics.NewEvent_Tutorial(ProjectSettingsDbAnalytics.tutorialEventPlace + "_end");
				ProjectSettingsDbAnalytics.tutorialEventPlace = "battle_3";
				ProjectSettingsDbAnalytics.NewEvent_Tutorial(ProjectSettingsDbAnalytics.tutorialEventPlace + "_start");

				CoroutineHandler.StartCoroutine_Static(TutorialActions.Track_Battle_Tutorial_Pvp());
			}
		}
		else
		{
			// Outside the tutorial, only the campaign attempt is reported, besides the morale
			// tracker.
			ProjectSettingsDbAnalytics.NewEvent_Campaign("tried", campaignId);
		}
	}

	public static bool BattleEnded(int nextCampaignId, int winner_team)
	{
		// Only a win by team 0 can show a dialogue. For each listed campaign id (7 to 47 in steps
		// of 5), the first dialogue is forced unless that campaign's closing dialogue was already
		// shown. For example, 12 with 12_4 unseen shows 12_1 and returns true if ShowForced
		// returned a tooltip. Every other case returns false.
		if (winner_team == 0)
		{
			switch (nextCampaignId)
			{
			case 7:
				if (!TooltipSystem.WasTooltipShown(Tutorial.TooltipType.end_battle_dialogue_7_5))
					return null != TooltipSystem.thisStatic.tooltip.ShowForced(Tutorial.TooltipType.end_battle_dialogue_7_1);
				break;
			case 12:
				if (!TooltipSystem.WasTooltipShown(Tutorial.TooltipType.end_battle_dialogue_12_4))
					return null != TooltipSystem.thisStatic.tooltip.ShowForced(Tutorial.TooltipType.end_battle_dialogue_12_1);
				break;
			case 17:
				if (!TooltipSystem.WasTooltipShown(Tutorial.TooltipType.end_battle_dialogue_17_5))
					return null != TooltipSystem.thisStatic.tooltip.ShowForced(Tutorial.TooltipType.end_battle_dialogue_17_1);
				break;
			case 22:
				if (!TooltipSystem.WasTooltipShown(Tutorial.TooltipType.end_battle_dialogue_22_5))
					return null != TooltipSystem.thisStatic.tooltip.ShowForced(Tutorial.TooltipType.end_battle_dialogue_22_1);
				break;
			case 27:
				if (!TooltipSystem.WasTooltipShown(Tutorial.TooltipType.end_battle_dialogue_27_4))
					return null != TooltipSystem.thisStatic.tooltip.ShowForced(Tutorial.TooltipType.end_battle_dialogue_27_1);
				break;
			case 32:
				if (!TooltipSystem.WasTooltipShown(Tutorial.TooltipType.end_battle_dialogue_32_8))
					return null != TooltipSystem.thisStatic.tooltip.ShowForced(Tutorial.TooltipType.end_battle_dialogue_32_1);
				break;
			case 37:
				if (!TooltipSystem.WasTooltipShown(Tutorial.TooltipType.end_battle_dialogue_37_5))
					return null != TooltipSystem.thisStatic.tooltip.ShowForced(Tutorial.TooltipType.end_battle_dialogue_37_1);
				break;
			case 42:
				if (!TooltipSystem.WasTooltipShown(Tutorial.TooltipType.end_battle_dialogue_42_3))
					return null != TooltipSystem.thisStatic.tooltip.ShowForced(Tutorial.TooltipType.end_battle_dialogue_42_1);
				break;
			case 47:
				if (!TooltipSystem.WasTooltipShown(Tutorial.TooltipType.end_battle_dialogue_47_5))
					return null != TooltipSystem.thisStatic.tooltip.ShowForced(Tutorial.TooltipType.end_battle_dialogue_47_1);
				break;
			}
		}

		return false;
	}

	public static void SceneLoaded(int sceneId, int nextCampaignId)
	{
		if (sceneId == 1) // town
		{
			if (PlayerTownStructure.IsTutorial)
			{
				// Campaigns 2 and 3 start town_0 and town_1. For 4, the step depends first on
				// achievement metric 4 being 0 and then on whether a defense is set, giving
				// town_2, town_3 or town_4.
				if (nextCampaignId == 2)
				{
					ProjectSettingsDbAnalytics.tutorialEventPlace = "town_0";
					ProjectSettingsDbAnalytics.NewEvent_Tutorial(ProjectSettingsDbAnalytics.tutorialEventPlace + "_start");

					// Camera input is turned off before each of these tutorial town trackers
					// starts.
					TutorialActions.SetCamerasInputMode(false);

					CoroutineHandler.StartCoroutine_Static(TutorialActions.Track_TownTutorial_1());
				}
				else if (nextCampaignId == 3)
				{
					ProjectSettingsDbAnalytics.tutorialEventPlace = "town_1";
					ProjectSettingsDbAnalytics.NewEvent_Tutorial(ProjectSettingsDbAnalytics.tutorialEventPlace + "_start");
					TutorialActions.SetCamerasInputMode(false);
					CoroutineHandler.StartCoroutine_Static(TutorialActions.Track_TownTutorial_2());
				}
				else if (nextCampaignId == 4)
				{
					TutorialActions.SetCamerasInputMode(false);
					if (ProjectSettingsDbAchievements.GetMetric(4) == 0)
					{
						ProjectSettingsDbAnalytics.tutorialEventPlace = "town_2";
						ProjectSettingsDbAnalytics.NewEvent_Tutorial(ProjectSettingsDbAnalytics.tutorialEventPlace + "_start");
						CoroutineHandler.StartCoroutine_Static(TutorialActions.Track_TownTutorial_3());
					}
					else if (!TutorialActions.IsDefenseSet())
					{
						ProjectSettingsDbAnalytics.tutorialEventPlace = "town_3";
						ProjectSettingsDbAnalytics.NewEvent_Tutorial(ProjectSettingsDbAnalytics.tutorialEventPlace + "_start");
						CoroutineHandler.StartCoroutine_Static(TutorialActions.Track_TownTutorial_4());
					}
					else
					{
						ProjectSettingsDbAnalytics.tutorialEventPlace = "town_4";
						ProjectSettingsDbAnalytics.NewEvent_Tutorial(ProjectSettingsDbAnalytics.tutorialEventPlace + "_start");
						CoroutineHandler.StartCoroutine_Static(TutorialActions.Track_TownTutorial_5());
					}
				}
			}
			else if (PlayerTownStructure.IsOldPlayerTutorial)
			{
				CoroutineHandler.StartCoroutine_Static(TutorialActions.Track_TownTutorial_Before300());
			}
		}
	}

	public static void UpgradeStarted(int buildingId, int buildingGrade)
	{
		// Outside the tutorial, every upgrade start launches the finish-upgrade inquiry.
		if (PlayerTownStructure.IsTutorial)
			return;

		CoroutineHandler.StartCoroutine_Static(DbShowMeHow.FinishUpgradeInquiry());
	}

	public static void UpgradeFinishStarted(int buildingId, int buildingGrade)
	{
		if (PlayerTownStructure.IsTutorial)
			return;
	}

	public static void UpgradeEnded(int buildingId, int buildingGrade)
	{
		if (PlayerTownStructure.IsTutorial)
			return;

		// For building id 6, the spells coroutine starts only for grades above 1 and above the
		// stored "Spelltower last checked level" (0 if unset). For example, with 2 stored, grade 3
		// starts it and grade 2 does not. This method only reads that value.
		if (buildingId == 6)
		{
			var last_checked_level = PlayerPrefs.GetInt("Spelltower last checked level", 0);

			if (buildingGrade > 1 && buildingGrade > last_checked_level)
				CoroutineHandler.StartCoroutine_Static(DbShowMeHow.GotSpellsForSpelltowerUpgrade());
		}
	}
}
