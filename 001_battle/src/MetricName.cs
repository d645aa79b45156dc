using models.user;

/// <summary>
/// Named metrics read through ProjectSettingsDbAchievements.GetMetric.
/// </summary>
public static class MetricName
{
	/// <summary>
	/// PvP battles won, as the user model holds it on this device.
	/// </summary>
	public const int PvpWinCountLocal = MetricType.pvp_won;
}
