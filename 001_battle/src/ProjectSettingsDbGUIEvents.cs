/// <summary>
/// Opens the prompt of a town GUI event.
/// </summary>
public static class ProjectSettingsDbGUIEvents
{
	public static void StartEvent(GUIEvent guiEvent)
	{
		var town = PlayerTownStructure.thisStatic;
		// An event value with no case opens nothing.
		switch (guiEvent)
		{
			case GUIEvent.ReleaseNotes:
				town.releaseNoteWindow.Show();
				break;
			case GUIEvent.SeasonEnd:
				town.newPVPSeasonWindow.Show();
				break;
			case GUIEvent.TutorialEnd:
				// The end of the tutorial reuses the season window in its tutorial form.
				town.newPVPSeasonWindow.ShowTutorial();
				break;
			case GUIEvent.YouHaveBeenAttacked:
				town.youHaveBeenAttackedWindow.Show();
				break;
			case GUIEvent.PveQuestCollect:
				town.quests.pve.collect_message.Show();
				break;
			case GUIEvent.PvpQuestCollect:
				town.quests.pvp.collect_message.Show();
				break;
			case GUIEvent.ReplenishYourArmy:
				// Marked as shown when the guide starts, not when it finishes.
				PlayerTownStructure.wasReplenishArmyWarningShown = true;
				CoroutineHandler.StartCoroutine_Static(DbShowMeHow.ReplenishYourArmy());
				break;
		}
	}
}
