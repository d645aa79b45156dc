using System;

/// <summary>
/// Fetches the log of the player's own attacks.
/// </summary>
public class AttackLogCommand : CommandBase<AttackLogResult>
{
	public AttackLogCommand()
	{
	}

	protected override string GetPath()
	{
		return "/attack/log";
	}

	protected override void OnSuccess(AttackLogResult result, Action callback)
	{
		Server.UpdateContent(result.contentVersion);
		callback();
	}
}
