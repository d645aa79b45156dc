/*
 * Applies the reply of a finished wave upgrade: the wallet, the wave stored at its 1-based id,
 * then the progress and finish calls on the building with id 11.
 */
using System;
using models.user;
using models.user.building;
using models.user.defense;
using UnityEngine;
/// <summary>
/// Completes a wave upgrade; the wallet, the wave and the building slot state change.
/// </summary>
public class FinishWaveUpgradeCommand : CommandBase<FinishWaveUpgradeResult>
{
	private int waveId;
	public FinishWaveUpgradeCommand(int waveId)
	{
		this.waveId = waveId;
	}
	protected override void OnSuccess(FinishWaveUpgradeResult result, Action callback)
	{
		Server.UpdateContent(result.contentVersion);
		UserModel um = UserModel.Instance;
		um.wallet = result.wallet;

		// waveId is 1-based: waveId 1 replaces waves[0], so the list must already hold that index.
		UserModel.Instance.defense2.waves[result.waveId - 1] = result.wave;

		BuildingSlot bs = UserModel.Instance.GetBuildingWithId(11);
		bs.UpdateUpgradeProgress();
		bs.UpgradeFinished(true);

		callback();
	}
	protected override string GetPath()
	{
		return "/wave/" + waveId + "/finish";
	}
}
