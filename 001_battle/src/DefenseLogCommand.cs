using System;
using models.user;

/// <summary>
/// Fetches the log of attacks on the player's town. Attacks take resources and rating, so the
/// wallet and rating are replaced by the server's.
/// </summary>
public class DefenseLogCommand : CommandBase<DefenseLogResult>
{
	public DefenseLogCommand()
	{
	}

	protected override string GetPath()
	{
		return "/defense/log";
	}

	protected override void OnSuccess(DefenseLogResult result, Action callback)
	{
		Server.UpdateContent(result.contentVersion);
		UserModel userModel = UserModel.Instance;
		userModel.defenseLogCheckTime = result.defenseLogCheckTime;
		userModel.wallet = result.wallet;
		userModel.rating = result.rating;
		callback();
	}
}
