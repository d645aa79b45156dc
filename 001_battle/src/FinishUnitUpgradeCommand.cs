/*
 * Completes a unit stat upgrade: the reply's wallet and unit stats are stored, then the building
 * that unlocks the unit is refreshed and available upgrades are rechecked.
 */
using System;
using models.user;
using models.user.building;
using models.content.building;
public class FinishUnitUpgradeCommand : CommandBase<FinishUnitUpgradeResult>
{
	private int unitId;
	private int statId;
	public FinishUnitUpgradeCommand(int unitId, int statId)
	{
		this.unitId = unitId;
		this.statId = statId;
	}

	protected override void OnSuccess(FinishUnitUpgradeResult result, Action callback)
	{
		Server.UpdateContent(result.contentVersion);
		UserModel um = UserModel.Instance;
		um.wallet = result.wallet;
		UnitSlot us = um.GetUnitById(result.unit.id);
		us.stats = result.unit.stats;

		// Looks up by the constructor's unitId; if no building's grades unlock that unit, b is
		// null and the next line throws.
		BuildingModel b = BuildingModel.GetByUnitId(unitId);
		BuildingSlot bs = UserModel.Instance.GetBuildingWithId(b.buildingId);
		bs.UpdateUpgradeProgress();
		bs.UpgradeFinished(true);
		
		AvailableUpgradesChecker.thisStatic.RefreshAvailableUpgrades();

		callback();
	}
	
	protected override string GetPath()
	{
		return "/unit/" + unitId + "/stat/" + statId + "/finish";
	}
}
