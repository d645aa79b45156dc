/*
 * Resets a unit's stats to a given list and stores the reply's wallet and unit stats; no content
 * version is applied from this reply.
 */
using System;
using models.user;
using models.user.building;
using System.Collections.Generic;
public class UnitReallocateStatsCommand : CommandBase<UnitReallocateStatsResult>
{
	private int unitId;
	private List<int> unitStats;
	public UnitReallocateStatsCommand(int unitId, List<int> unitStats)
	{
		this.unitId = unitId;
		this.unitStats = unitStats;
	}

	protected override void OnSuccess(UnitReallocateStatsResult result, Action callback)
	{
		UserModel um = UserModel.Instance;
		UnitSlot us = um.GetUnitById(result.unit.id);
		um.wallet = result.wallet;
		us.stats = result.unit.stats;
		
		callback();
	}
	
	protected override string GetPath()
	{
		String[] statsArray = new String[unitStats.Count];
		for (int i = 0; i < unitStats.Count; i++)
		{
			statsArray[i] = unitStats[i].ToString();
		}
		// Each stat becomes a path segment: unit 5 with [3, 1, 2] gives "/unit/5/reset/3/1/2".
		return "/unit/" + unitId + "/reset/" + String.Join("/", statsArray);
	}
}
