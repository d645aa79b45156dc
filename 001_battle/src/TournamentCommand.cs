/*
 * Requests "/tournament" and applies only the content version; the tournament data itself is not
 * stored here.
 */
using System;

public class TournamentCommand : CommandBase<TournamentResult>
{
	public TournamentCommand() : base(true)
	{
	}

	protected override string GetPath()
	{
		return "/tournament";
	}

	protected override void OnSuccess(TournamentResult result, Action callback)
	{
		Server.UpdateContent(result.contentVersion);
		callback();
	}
}
