/*
 * Requests "/league" and applies only the content version; the league data itself is not stored
 * here.
 */
using System;

public class LeagueCommand : CommandBase<LeagueResult>
{
	public LeagueCommand() : base(true)
	{
	}

	protected override string GetPath()
	{
		return "/league";
	}

	protected override void OnSuccess(LeagueResult result, Action callback)
	{
		Server.UpdateContent(result.contentVersion);
		callback();
	}
}
