using models.user;

/// <summary>
/// Sets the status of every mission marker on the adventure map from the campaign progress.
/// </summary>
public static class MockMapUnlocker
{
	/// <summary>
	/// Missions below nextCampaignId are done, that one is available and later ones are locked.
	/// The map window may still be inactive, so its markers are searched with inactive ones
	/// included.
	/// </summary>
	public static void RefreshUnlockedLevels()
	{
		int nextCampaignId = UserModel.Instance.progress.nextCampaignId;
		foreach (MockBattleOnTap mission in PlayerTownStructure.thisStatic.mapChooserWindow.GetComponentsInChildren<MockBattleOnTap>(true))
		{
			if (mission.level < nextCampaignId)
				mission.ChangeStatus(MissionStatus.Done);
			else if (mission.level == nextCampaignId)
				mission.ChangeStatus(MissionStatus.Available);
			else
				mission.ChangeStatus(MissionStatus.Locked);
		}
	}
}
