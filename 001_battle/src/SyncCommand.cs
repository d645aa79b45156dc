/*
 * Replaces the local user model with the server's full state. This covers identity, daily and
 * quest flags, social ids and tokens, progress, wallet, buildings, units, queues, missions,
 * defense and spells, plus season data in ProjectSettingsUser. The callback is handed to
 * UpdateContent at the end, so it runs only when that update calls it.
 */
using System;
using UnityEngine;

public class SyncCommand : CommandBase<SyncResult>
{
	public SyncCommand()
	{
	}

	protected override string GetPath()
	{
		return "/sync";
	}

	protected override void OnSuccess(SyncResult result, Action callback)
	{
		models.user.UserModel userModel = models.user.UserModel.Instance;
		userModel.name = result.name;
		userModel.dailyPve = result.dailyPve;
		userModel.dailyPvp = result.dailyPvp;
		userModel.questSpellTower = result.questSpellTower;
		UnityEngine.Debug.Log(string.Concat("SyncCommand user.questSpellTower ", userModel.questSpellTower));
		userModel.dailyPveReward = result.dailyPveReward;
		userModel.dailyPvpReward = result.dailyPvpReward;
		// The tester flag read here decides whether other commands report currency accruals.
		userModel.tester = result.tester;
		userModel.defenseDate = result.defenseDate;
		userModel.seasonEndTime = result.seasonEndTime;
		// The version is taken from the reply here, whereas OfflineSyncCommand sets it to 300.
		userModel.version = result.version;
		ProjectSettingsUser.seasonRewards = result.seasonRewards;
		// A null season only logs, leaving the previous position and reward in
		// ProjectSettingsUser.
		if (result.season == null)
		{
			UnityEngine.Debug.Log("PVP SEASON - sync.season is NULL");
		}
		else
		{
			UnityEngine.Debug.Log("PVP SEASON - sync.season is NOT NULL");
			ProjectSettingsUser.pvpSeasonPosition = result.season.position;
			UnityEngine.Debug.Log(string.Concat("PVP SEASON - sync.season.position = ", result.season.position));
			ProjectSettingsUser.pvpSeasonCrystalReward = result.season.reward;
			UnityEngine.Debug.Log(string.Concat("PVP SEASON - sync.season.reward = ", result.season.reward));
		}
		userModel.fbUserId = result.fbUserId;
		userModel.fbAccessToken = result.fbAccessToken;
		userModel.twUserId = result.twUserId;
		userModel.twToken = result.twToken;
		userModel.twTokenSecret = result.twTokenSecret;
		userModel.googleUserId = result.googleUserId;
		userModel.progress = result.progress;
		userModel.rating = result.rating;
		userModel.defenseLogCheckTime = result.defenseLogCheckTime;
		userModel.wallet = result.wallet;
		userModel.buildings = result.buildings;
		userModel.metrics = result.metrics;
		userModel.units = result.units;
		userModel.unitTrainQueue = result.unitTrainQueue;
		userModel.spellProductionQueue = result.spellProductionQueue;
		userModel.missionInfo = result.missionInfo;
		userModel.defense2 = result.defense;
		userModel.defense2 = result.defense2;
		userModel.spells = result.spells;
		Server.UpdateContent(result.contentVersion, callback);
	}
}
