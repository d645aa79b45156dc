using System;
using models.user;
/// <summary>
/// Upgrades a wave's morale; the wallet and the wave are updated from the reply.
/// </summary>
public class WaveUpgradeCommand : CommandBase<WaveUpgradeResult>
{
	private int waveId;
	private int grade;

	public WaveUpgradeCommand(int waveId, int grade)
	{
		this.waveId = waveId;
		this.grade = grade;
	}
	protected override void OnSuccess(WaveUpgradeResult result, Action callback)
	{
		Server.UpdateContent(result.contentVersion);
		UserModel um = UserModel.Instance;
		um.wallet = result.wallet;
		um.defense2.waves[result.waveId - 1] = result.wave;
		callback();
	}
	protected override string GetPath()
	{
		return "/wave/" + waveId + "/upgrade/" + grade;
	}
}
