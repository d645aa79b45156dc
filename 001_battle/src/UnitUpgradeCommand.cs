/*
 * Starts an upgrade of one unit stat to a grade, e.g. "/unit/3/stat/2/upgrade/4", and stores the
 * reply's wallet and the unit's whole stats list.
 */
using System;
using models.user;
using models.user.building;
public class UnitUpgradeCommand : CommandBase<UnitUpgradeResult>
{
	private int unitId;
	private int statId;
	private int grade;
	public UnitUpgradeCommand(int unitId, int statId, int grade)
	{
		this.unitId = unitId;
		this.statId = statId;
		this.grade = grade;
	}

	protected override void OnSuccess(UnitUpgradeResult result, Action callback)
	{
		Server.UpdateContent(result.contentVersion);
		UserModel um = UserModel.Instance;
		um.wallet = result.wallet;
		UnitSlot us = um.GetUnitById(result.unit.id);
		// The stat list is replaced, not merged.
		us.stats = result.unit.stats;
		NotificationSystem.instance.Refresh();
		callback();
	}
	
	protected override string GetPath()
	{
		return "/unit/" + unitId + "/stat/" + statId + "/upgrade/" + grade;
	}
}
