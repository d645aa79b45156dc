using models.content.level;

/// <summary>
/// Names of the game's scenes. Type follows the build order (Startup is scene 0, Town scene 1);
/// a campaign battle is played in the scene its level names by sceneId.
/// </summary>
public static class ProjectSettingsDbScenes
{
	public enum Type
	{
		Startup,
		Town,
		Pvp,
		Elf
	}

	private static readonly string[] names = new string[] { "Startup", "Town", "PvP", "PvE_Elf_Scene" };

	public static string GetName(Type type)
	{
		return names[(int)type];
	}

	/// <summary>
	/// Example: a level with sceneId 2 is played in "PvE_2_Scene".
	/// </summary>
	public static string GetNameByCampaign(int campaignId)
	{
		return "PvE_" + LevelModel.GetById(campaignId).sceneId + "_Scene";
	}

	/// <summary>
	/// The localized name of the campaign's enemy.
	/// </summary>
	public static string GetEnemyNameByCampaign(int campaignId)
	{
		return Localization.Get("CAMPAIGN_ENEMY_NAME_" + campaignId);
	}
}
