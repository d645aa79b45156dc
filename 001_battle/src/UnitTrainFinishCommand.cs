/*
 * Requests /unitqueue/finish and applies the reply's wallet, queue, user version and per-unit
 * counts, then refreshes notifications.
 */
using System;
using models.user;
using models.user.queue;
public class UnitTrainFinishCommand : CommandBase<EntityProductionFinishResult>
{
	public UnitTrainFinishCommand(){}
	protected override void OnSuccess(EntityProductionFinishResult result, Action callback)
	{
		Server.UpdateContent(result.contentVersion);
		UserModel um = UserModel.Instance;
		um.wallet = result.wallet;
		um.unitTrainQueue = result.queue;
		// Of the queue commands, only this one copies the user version.
		um.version = result.version;
		foreach (EntityCount ec in result.counts)
		{
			um.GetUnitById(ec.id).count = ec.count;
		}
		NotificationSystem.instance.Refresh();
		callback();
	}
	protected override string GetPath()
	{
		return "/unitqueue/finish";
	}
}
