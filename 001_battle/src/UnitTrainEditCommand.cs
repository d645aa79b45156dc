/*
 * Posts unit queue actions in an EntityProductionEditData body and applies the reply's wallet,
 * queue and per-unit counts, then refreshes notifications.
 */
using System;
using models.user;
using models.user.queue;
public class UnitTrainEditCommand : CommandBase<EntityProductionEditResult>
{
	public UnitTrainEditCommand(QueueAction[] actions) : base(CommandMethod.POST, true)
	{
		data = new EntityProductionEditData(actions);
	}

	protected override void OnSuccess(EntityProductionEditResult result, Action callback)
	{
		Server.UpdateContent(result.contentVersion);
		UserModel um = UserModel.Instance;
		um.wallet = result.wallet;
		um.unitTrainQueue = result.queue;
		foreach (EntityCount ec in result.counts)
		{
			// Only units named in counts change; the others keep their counts.
			um.GetUnitById(ec.id).count = ec.count;
		}
		NotificationSystem.instance.Refresh();
		callback();
	}
	protected override string GetPath()
	{
		return "/unitqueue/edit";
	}
}
