using System;

/// <summary>
/// Starts a revenge battle against the attacker of a defence. The server refuses with isActive
/// while the attacker plays, or with the end of the attacker's shield in defenseDate.
/// </summary>
public class BattleRevengeCommand : CommandBase<BattleRevengeResult>
{
	public string defenseId;

	public BattleRevengeCommand(string defenseId)
	{
		this.defenseId = defenseId;
	}

	protected override string GetPath()
	{
		return "/battle/revenge/" + defenseId;
	}

	protected override void OnSuccess(BattleRevengeResult result, Action callback)
	{
		Server.UpdateContent(result.contentVersion);
		callback();
	}
}
