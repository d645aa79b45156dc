/*
 * Polls the spell production queue: the reply's queue replaces the user's and each listed spell
 * gets its count, with no wallet change, then notifications refresh.
 */
using System;
using models.user;
using models.user.queue;
public class SpellProductionCheckCommand : CommandBase<EntityProductionCheckResult>
{
	public SpellProductionCheckCommand(){}
	protected override void OnSuccess(EntityProductionCheckResult result, Action callback)
	{
		Server.UpdateContent(result.contentVersion);
		UserModel um = UserModel.Instance;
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
		return "/spellqueue/check";
	}
}
