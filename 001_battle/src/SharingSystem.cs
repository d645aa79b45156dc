using System.Collections.Generic;

/// <summary>
/// Shares game events as Facebook Open Graph stories, when the player is signed in to Facebook.
/// </summary>
public class SharingSystem
{
	public static readonly SharingSystem thisStatic = new SharingSystem();

	private static readonly Dictionary<ProjectSettingsSocial.SocialEvents, FacebookUtil.StoryType> stories =
		new Dictionary<ProjectSettingsSocial.SocialEvents, FacebookUtil.StoryType>
	{
		{ ProjectSettingsSocial.SocialEvents.AchievementClaim, FacebookUtil.StoryType.UnlockAchievement },
	};

	/// <summary>
	/// title names the shared object, e.g. the achievement id.
	/// </summary>
	public void Share(ProjectSettingsSocial.SocialEvents socialEvent, string title)
	{
		if (!FB.IsLoggedIn)
			return;
		FacebookUtil.OpenGraph(stories[socialEvent], title, null);
	}
}
