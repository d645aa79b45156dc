using System;
using models.user;
using models.user.defense;
using models.user.building;
using models.content.building;
/// <summary>
/// Assigns a unit to a wave; the reply's wallet, season end time and version are stored.
/// </summary>
public class UnitsSetCommand : CommandBase<UnitsSetResult>
{
	public int waveId;
	public int unitId;

	public UnitsSetCommand(int waveId, int unitId)
	{
		this.waveId = waveId;
		this.unitId = unitId;
	}
	/// <summary>
	/// Sets the wave's units slot by slot: the ids go as the POST body, the front one in the path.
	/// </summary>
	public UnitsSetCommand(int waveId, System.Collections.Generic.List<int> unitIds) : base(CommandMethod.POST)
	{
		this.waveId = waveId;
		this.unitId = unitIds.Count > 0 ? unitIds[0] : 0;
		data = unitIds;
	}
	protected override void OnSuccess(UnitsSetResult result, Action callback)
	{
		Server.UpdateContent(result.contentVersion);
		UserModel um = UserModel.Instance;
		um.wallet = result.wallet;
		um.seasonEndTime = result.seasonEndTime;
		um.version = result.version;
		// The waves list is padded with empty waves so 1-based waveId maps to index waveId - 1.
		// Example: Count 1, waveId 3 adds two waves, then sets index 2.
		while (um.defense2.waves.Count < result.waveId)
		{
			um.defense2.waves.Add(new Wave { moraleGrade = 1 });
		}
		um.defense2.waves[result.waveId - 1].units = result.units;

		callback();
	}
	protected override string GetPath()
	{
		return "/wave/" + waveId + "/unit/" + unitId;
	}
}
