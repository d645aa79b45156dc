using System;

/// <summary>
/// Fetches the top players and the players around this one.
/// </summary>
public class LeaderboardCommand : CommandBase<LeaderboardResult>
{
	public LeaderboardCommand()
	{
	}

	protected override string GetPath()
	{
		return "/leaderboard";
	}

	protected override void OnSuccess(LeaderboardResult result, Action callback)
	{
		Server.UpdateContent(result.contentVersion);
		callback();
	}
}
