using System;

/// <summary>
/// Fetches a fought battle to watch as a replay.
/// </summary>
public class BattleWatchCommand : CommandBase<BattleWatchResult>
{
	public string battleId;

	public BattleWatchCommand(string battleId)
	{
		this.battleId = battleId;
	}

	protected override string GetPath()
	{
		return "/battle/" + battleId + "/watch";
	}

	protected override void OnSuccess(BattleWatchResult result, Action callback)
	{
		Server.UpdateContent(result.contentVersion);
		callback();
	}
}
