/*
 * Polls the unit training queue: the reply's queue replaces the user's and each listed unit takes
 * its count; the wallet is untouched.
 */
using System;
using models.user;
using models.user.queue;
public class UnitTrainCheckCommand : CommandBase<EntityProductionCheckResult>
{
	public UnitTrainCheckCommand(){}
	protected override void OnSuccess(EntityProductionCheckResult result, Action callback)
	{
		Server.UpdateContent(result.contentVersion);
		UserModel um = UserModel.Instance;
		um.unitTrainQueue = result.queue;
		foreach (EntityCount ec in result.counts)
		{
			um.GetUnitById(ec.id).count = ec.count;
		}
		NotificationSystem.instance.Refresh();
		callback();
	}
	protected override string GetPath()
	{
		return "/unitqueue/check";
	}
}
