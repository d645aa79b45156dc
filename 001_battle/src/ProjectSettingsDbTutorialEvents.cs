using UnityEngine;
using models.content;
using models;

/// <summary>
/// Трекинг событий в аналитику
/// </summary>
public static class ProjectSettingsDbTutorialEvents
{
    /// <summary>
    /// Runs for every battle: clears the spell tutorial flag and starts the morale tracker before
    /// any tutorial check, so both happen outside the tutorial too.
    /// </summary>
    public static void BattleStarted(int campaignId)
    {
        ProjectSettingsDbTutorialActions.spell_tutorial = false;
		CoroutineHandler.StartCoroutine_Static(ProjectSettingsDbTutorialActions.Track_BattleTutorial_1_EnoughMorale());

		// Outside the tutorial only the campaign "tried" event is sent and no guided step starts.
		if(!PlayerTownStructure.IsTutorial)
		{
			ProjectSettingsDbAnalytics.NewEvent_Campaign("tried", campaignId);
			return;
		}

		// Campaign 1 starts the intro step without closing or opening any analytics place.
		if(campaignId == 1)
		{
			CoroutineHandler.StartCoroutine_Static(ProjectSettingsDbTutorialActions.Track_BattleTutorial_0_Intro());
            return;
		}
		// Each later tutorial battle first sends "_end" for the current place, then switches the
		// place and sends "_start", so every start is paired with the end of the step before.
		if(campaignId == 2)
		{
            ProjectSettingsDbAnalytics.NewEvent_Tutorial(ProjectSettingsDbAnalytics.tutorialEventPlace + "_end");

            ProjectSettingsDbAnalytics.tutorialEventPlace = "battle_1";
            ProjectSettingsDbAnalytics.NewEvent_Tutorial(ProjectSettingsDbAnalytics.tutorialEventPlace + "_start");
            
            CoroutineHandler.StartCoroutine_Static(ProjectSettingsDbTutorialActions.Track_BattleTutorial_1_SpawnedUnit());
			return;
		}

		if(campaignId == 3)
		{
            ProjectSettingsDbAnalytics.NewEvent_Tutorial(ProjectSettingsDbAnalytics.tutorialEventPlace + "_end");

			ProjectSettingsDbAnalytics.tutorialEventPlace = "battle_2";
            ProjectSettingsDbAnalytics.NewEvent_Tutorial(ProjectSettingsDbAnalytics.tutorialEventPlace + "_start");
	   		return;
		}

		// The last battle case falls through to the end of the method; any new case after it needs
		// its own return.
		if(campaignId == 50)
		{
            ProjectSettingsDbAnalytics.NewEvent_Tutorial(ProjectSettingsDbAnalytics.tutorialEventPlace + "_end");

			ProjectSettingsDbAnalytics.tutorialEventPlace = "battle_3";
            ProjectSettingsDbAnalytics.NewEvent_Tutorial(ProjectSettingsDbAnalytics.tutorialEventPlace + "_start");
    		CoroutineHandler.StartCoroutine_Static(ProjectSettingsDbTutorialActions.Track_BattleTutorial_2_TowerDestroyed());
		}
    }

    /// <summary>
    /// Returns true only when a forced end-of-battle dialogue was shown. Only a win by team 0 can
    /// show one.
    /// </summary>
    public static bool BattleEnded(int nextCampaignId, int winner_team)
    {
        if(winner_team != 0)
            return false;

        switch (nextCampaignId)
        {
            // Each case checks the last dialogue of its chain and, if that was never shown, opens
            // the first one. For example, after a win leading to campaign 7, 7_1 opens until 7_5
            // has been shown.
            case 7:
                if (!TooltipSystem.WasTooltipShown(ProjectSettingsDbTutorial.TooltipType.end_battle_dialogue_7_5))
                    return TooltipSystem.thisStatic.tooltip.ShowForced(ProjectSettingsDbTutorial.TooltipType.end_battle_dialogue_7_1,true);
                    break;
            case 12:
                    if (!TooltipSystem.WasTooltipShown(ProjectSettingsDbTutorial.TooltipType.end_battle_dialogue_12_4))
                        return TooltipSystem.thisStatic.tooltip.ShowForced(ProjectSettingsDbTutorial.TooltipType.end_battle_dialogue_12_1, true);
                        break;
            case 17:
                    if (!TooltipSystem.WasTooltipShown(ProjectSettingsDbTutorial.TooltipType.end_battle_dialogue_17_5))
                        return TooltipSystem.thisStatic.tooltip.ShowForced(ProjectSettingsDbTutorial.TooltipType.end_battle_dialogue_17_1, true);
                    break;
            case 22:
                    if (!TooltipSystem.WasTooltipShown(ProjectSettingsDbTutorial.TooltipType.end_battle_dialogue_22_5))
                        return TooltipSystem.thisStatic.tooltip.ShowForced(ProjectSettingsDbTutorial.TooltipType.end_battle_dialogue_22_1, true);
                    break;
            case 27:
                    if (!TooltipSystem.WasTooltipShown(ProjectSettingsDbTutorial.TooltipType.end_battle_dialogue_27_4))
                        return TooltipSystem.thisStatic.tooltip.ShowForced(ProjectSettingsDbTutorial.TooltipType.end_battle_dialogue_27_1, true);
                    break;
            case 32:
                    if (!TooltipSystem.WasTooltipShown(ProjectSettingsDbTutorial.TooltipType.end_battle_dialogue_32_8))
                        return TooltipSystem.thisStatic.tooltip.ShowForced(ProjectSettingsDbTutorial.TooltipType.end_battle_dialogue_32_1, true);
                    break;
            case 37:
                    if (!TooltipSystem.WasTooltipShown(ProjectSettingsDbTutorial.TooltipType.end_battle_dialogue_37_5))
                        return TooltipSystem.thisStatic.tooltip.ShowForced(ProjectSettingsDbTutorial.TooltipType.end_battle_dialogue_37_1, true);
                    break;
            case 42:
                    if (!TooltipSystem.WasTooltipShown(ProjectSettingsDbTutorial.TooltipType.end_battle_dialogue_42_3))
                        return TooltipSystem.thisStatic.tooltip.ShowForced(ProjectSettingsDbTutorial.TooltipType.end_battle_dialogue_42_1, true);
                    break;
            case 47:
                    if (!TooltipSystem.WasTooltipShown(ProjectSettingsDbTutorial.TooltipType.end_battle_dialogue_47_5))
                        return TooltipSystem.thisStatic.tooltip.ShowForced(ProjectSettingsDbTutorial.TooltipType.end_battle_dialogue_47_1, true);
                    break;

        }

        return false;
    }

	/// <summary>
	/// Сцена загружена.
	/// </summary>
	/// <param name="sceneId">Индекс текущей(только что загруженной) сцены.
	/// 0	Start
	/// 1 	Town
	/// 2 	Battle
	/// 3 	Results
	/// 4 	Worldmap
	/// 5 	UnitProduction
	/// </param>
	/// <param name="nextCampaignId">Following campaign ID, which means the campaign that will follow the next loaded screen (Battle).</param>
    public static void SceneLoaded(int sceneId, int nextCampaignId)
    {
		// The nested ifs mean tutorial steps start only on the Town scene and only while the
		// tutorial is active.
		if(sceneId == 1 /* Town */)
		if(PlayerTownStructure.IsTutorial)
        {
            if (nextCampaignId == 2/* Battle 1*/)
			{
		        ProjectSettingsDbAnalytics.tutorialEventPlace = "town_0";
                ProjectSettingsDbAnalytics.NewEvent_Tutorial(ProjectSettingsDbAnalytics.tutorialEventPlace + "_start");
				ProjectSettingsDbTutorialActions.SetCamerasInputMode(false);
				CoroutineHandler.StartCoroutine_Static(ProjectSettingsDbTutorialActions.Track_TownTutorial_1());
			}	
			else
			if(nextCampaignId == 3 /* Battle 2*/)
			{
		        ProjectSettingsDbAnalytics.tutorialEventPlace = "town_1";
                ProjectSettingsDbAnalytics.NewEvent_Tutorial(ProjectSettingsDbAnalytics.tutorialEventPlace + "_start");
				ProjectSettingsDbTutorialActions.SetCamerasInputMode(false);
				CoroutineHandler.StartCoroutine_Static(ProjectSettingsDbTutorialActions.Track_TownTutorial_2());
            }
			else
			if(nextCampaignId == 4 /* Worldmap */)
			{
				// Camera input is turned off before either branch, so both the achievements step
				// and the spell upgrade step start with it off.
				ProjectSettingsDbTutorialActions.SetCamerasInputMode(false);
				
				// A metric 4 value of zero selects the achievements step; any other value skips to
				// the spell upgrade step.
				if(ProjectSettingsDbAchievements.GetMetric(4, null) == 0)
				{
			        ProjectSettingsDbAnalytics.tutorialEventPlace = "town_2";
                    ProjectSettingsDbAnalytics.NewEvent_Tutorial(ProjectSettingsDbAnalytics.tutorialEventPlace + "_start");
					CoroutineHandler.StartCoroutine_Static(ProjectSettingsDbTutorialActions.Track_TownTutorial_3_Achievements());
				}
				else
				{
			        ProjectSettingsDbAnalytics.tutorialEventPlace = "town_3";
                    ProjectSettingsDbAnalytics.NewEvent_Tutorial(ProjectSettingsDbAnalytics.tutorialEventPlace + "_start");
					CoroutineHandler.StartCoroutine_Static(ProjectSettingsDbTutorialActions.Track_TownTutorial_4_UpgradeSpell());
				}
            }
        }
    }

    public static void UpgradeStarted(int buildingId, int buildingGrade)
    {
        // ни show me how, ни туториал в данный момент не отрабатываются при открытии приложения с открытым переносным окном прогресса,
        // поэтому, пока мы не уберём переносное окно прогресса с экрана, будет работать только показ всплывающих окон
        if (PlayerTownStructure.IsTutorial)
            return;

        // Outside the tutorial, every upgrade start asks whether to show how to finish it.
        CoroutineHandler.StartCoroutine_Static(ProjectSettingsDbShowMeHow.FinishUpgradeInquiry());
    }

    public static void UpgradeFinishStarted(int buildingId, int buildingGrade)
    {
        // ни show me how, ни туториал в данный момент не отрабатываются при открытии приложения с открытым переносным окном прогресса,
        // поэтому, пока мы не уберём переносное окно прогресса с экрана, будет работать только показ всплывающих окон
        if (PlayerTownStructure.IsTutorial)
            return;
    }

    public static void UpgradeEnded(int buildingId, int buildingGrade)
    {
        // ни show me how, ни туториал в данный момент не отрабатываются при открытии приложения с открытым переносным окном прогресса,
        // поэтому, пока мы не уберём переносное окно прогресса с экрана, будет работать только показ всплывающих окон
        if (PlayerTownStructure.IsTutorial)
            return;

        // The last grade checked is only read here, never written, so the prompt repeats for each
        // grade of 2 or more above the stored value.
        if (buildingId == 6)
        {
            int last_grade = PlayerPrefs.GetInt("Spelltower last checked level", 0);
            if(buildingGrade >= 2 && buildingGrade > last_grade) // первый уровень для спалтавера это база, спелльтавер не апгрейдится до второго уровня, а появляется в первый раз
                CoroutineHandler.StartCoroutine_Static(ProjectSettingsDbShowMeHow.GotSpellsForSpelltowerUpgrade());
        }
    }

}
