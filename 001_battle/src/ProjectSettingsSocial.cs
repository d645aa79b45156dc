/// <summary>
/// Social settings: the game events that are shared to the player's timeline.
/// </summary>
public static class ProjectSettingsSocial
{
	public enum SocialEvents
	{
		AchievementClaim
	}
}
