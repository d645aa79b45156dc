/*
 * Requests /spellqueue/finish and applies the reply's wallet, queue and per-spell counts, then
 * refreshes notifications and runs the callback.
 */
using System;
using models.user;
using models.user.queue;
public class SpellProductionFinishCommand : CommandBase<EntityProductionFinishResult>
{
	public SpellProductionFinishCommand(){}
	protected override void OnSuccess(EntityProductionFinishResult result, Action callback)
	{
		Server.UpdateContent(result.contentVersion);
		UserModel um = UserModel.Instance;
		// Unlike the check command, this reply also carries the wallet.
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
		return "/spellqueue/finish";
	}
}
