using System;

/// <summary>
/// Restores the account linked to the player's Google account: its token replaces the saved one.
/// </summary>
public class GoogleAuthCommand : CommandBase<GoogleAuthResult>
{
	public GoogleAuthCommand(string googleToken) : base(CommandMethod.POST)
	{
		data = googleToken;
	}

	protected override string GetPath()
	{
		return "/auth/google";
	}

	protected override void OnSuccess(GoogleAuthResult result, Action callback)
	{
		Server.token = result.token;
		callback();
	}
}
