using System;

/// <summary>
/// Restores the account linked to the player's Facebook account: its token replaces the saved one.
/// </summary>
public class FacebookAuthCommand : CommandBase<FacebookAuthResult>
{
	public FacebookAuthCommand(string accessToken) : base(CommandMethod.POST)
	{
		data = accessToken;
	}

	protected override string GetPath()
	{
		return "/auth/facebook";
	}

	protected override void OnSuccess(FacebookAuthResult result, Action callback)
	{
		Server.token = result.token;
		callback();
	}
}
