using System;
using models.user;

/// <summary>
/// Skips to another opponent. The search costs gold, so the wallet is replaced by the server's.
/// </summary>
public class NextEnemyCommand : CommandBase<NextEnemyResult>
{
	public NextEnemyCommand()
	{
	}

	protected override string GetPath()
	{
		return "/pvp/next";
	}

	protected override void OnSuccess(NextEnemyResult result, Action callback)
	{
		Server.UpdateContent(result.contentVersion);
		UserModel.Instance.wallet = result.wallet;
		callback();
	}
}
