/*
 * Starts a building upgrade on the server and applies the reply: content version, wallet and the
 * slot's upgrade end time, then notifications and the callback.
 */
using System;
using models.user;
using models.user.building;
public class BuildingUpgradeCommand : CommandBase<BuildingUpgradeResult>
{
	public int buildingId;
	public int grade;
	public BuildingUpgradeCommand(int buildingId, int grade)
	{
		this.buildingId = buildingId;
		this.grade = grade;
	}
	protected override void OnSuccess(BuildingUpgradeResult result, Action callback)
	{
		Server.UpdateContent(result.contentVersion);
		UserModel um = UserModel.Instance;
		um.wallet = result.wallet;
		BuildingSlot bs = um.GetBuildingWithId(result.building.id);
		bs.upgradeEndTime = result.building.upgradeEndTime;
		bs.UpdateUpgradeProgress();
		NotificationSystem.instance.Refresh();
		callback();
	}
	protected override string GetPath()
	{
		// For building 3 and grade 2 the path is "/building/3/upgrade/2".
		return "/building/" + buildingId + "/upgrade/" + grade;
	}
}
