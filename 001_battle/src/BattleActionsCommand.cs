using System;
using battle.Utilities;
using models.user;
using models.user.queue;

/// <summary>
/// Reports the player's actions of a running battle. The units they spent come back as the
/// player's new unit counts.
/// </summary>
public class BattleActionsCommand : CommandBase<BattleActionsResult>
{
	public string battleId;

	public BattleActionsCommand(string battleId, PlayerActions actions) : base(CommandMethod.POST, true)
	{
		this.battleId = battleId;
		data = actions;
	}

	protected override string GetPath()
	{
		return "/battle/" + battleId + "/actions";
	}

	protected override void OnSuccess(BattleActionsResult result, Action callback)
	{
		if (result.unitCounts != null)
		{
			foreach (EntityCount count in result.unitCounts)
				UserModel.Instance.GetUnitById(count.id).count = count.count;
		}
		callback();
	}
}
