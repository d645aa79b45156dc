/*
 * Pulls the full user state after offline play, replaces each user model field listed, and sets
 * version to 300.
 */
using System;

public class OfflineSyncCommand : CommandBase<OfflineSyncResult>
{
	public OfflineSyncCommand()
	{
	}

	protected override string GetPath()
	{
		return "/offlinesync";
	}

	protected override void OnSuccess(OfflineSyncResult result, Action callback)
	{
		models.user.UserModel instance = models.user.UserModel.Instance;
		instance.name = result.name;
		instance.defenseDate = result.defenseDate;
		instance.progress = result.progress;
		instance.rating = result.rating;
		instance.defenseLogCheckTime = result.defenseLogCheckTime;
		instance.wallet = result.wallet;
		instance.buildings = result.buildings;
		instance.metrics = result.metrics;
		instance.units = result.units;
		instance.defense2 = result.defense2;
		instance.spells = result.spells;
		instance.unitTrainQueue = result.unitTrainQueue;
		instance.version = 300;
		// The callback is passed to UpdateContent rather than called here, so the caller resumes
		// only when that update invokes it.
		Server.UpdateContent(result.contentVersion, callback);
	}
}
