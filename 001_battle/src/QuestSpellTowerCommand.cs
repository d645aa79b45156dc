/*
 * Completes the spell tower quest. It stores the crystal balance and dailyPvpReward from the
 * reply, sets questSpellTower to true and logs the flag.
 */
using System;
using UnityEngine;

public class QuestSpellTowerCommand : CommandBase<QuestSpellTowerResult>
{
	public QuestSpellTowerCommand()
	{
	}

	protected override string GetPath()
	{
		return "/quest/spelltower";
	}

	protected override void OnSuccess(QuestSpellTowerResult result, Action callback)
	{
		Server.UpdateContent(result.contentVersion);
		models.user.UserModel instance = models.user.UserModel.Instance;
		instance.wallet.crystal = result.crystal;
		instance.dailyPvpReward = result.dailyPvpReward;
		// This is set locally without reading the reply; SyncCommand writes the same flag from the
		// server's value.
		instance.questSpellTower = true;
		UnityEngine.Debug.Log(string.Concat("QuestSpellTowerCommand user.questSpellTower ", instance.questSpellTower));
		callback();
	}
}
