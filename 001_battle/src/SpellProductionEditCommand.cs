/*
 * Posts queue actions for spell production and applies the reply: wallet, queue and the count of
 * each listed spell, then refreshes notifications.
 */
using System;
using models.user;
using models.user.queue;
public class SpellProductionEditCommand : CommandBase<EntityProductionEditResult>
{
	public SpellProductionEditCommand(QueueAction[] actions) : base(CommandMethod.POST, true)
	{
		// The actions go in the request body, wrapped in EntityProductionEditData.
		data = new EntityProductionEditData(actions);
	}
	protected override void OnSuccess(EntityProductionEditResult result, Action callback)
	{
		Server.UpdateContent(result.contentVersion);
		UserModel um = UserModel.Instance;
		um.wallet = result.wallet;
		um.spellProductionQueue = result.queue;
		foreach (EntityCount ec in result.counts)
		{
			um.GetSpellById(ec.id).count = ec.count;
		}
		NotificationSystem.instance.Refresh();
		callback();
	}
	protected override string GetPath()
	{
		return "/spellqueue/edit";
	}
}
