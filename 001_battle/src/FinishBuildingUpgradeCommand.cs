/*
 * Completes a building upgrade by copying the reply into the user model: wallet, optional
 * progress, slot end time and grade, and an optional spell count.
 */
using System;
using models.user;
using models.user.building;
public class FinishBuildingUpgradeCommand : CommandBase<FinishBuildingUpgradeResult>
{
	public int buildingId;
	public FinishBuildingUpgradeCommand(int buildingId)
	{
		this.buildingId = buildingId;
	}
	protected override void OnSuccess(FinishBuildingUpgradeResult result, Action callback)
	{
		Server.UpdateContent(result.contentVersion);
		UserModel um = UserModel.Instance;
		um.wallet = result.wallet;
		// A null progress leaves the current one in place.
		if (result.progress != null)
		{
			um.progress = result.progress;
		}
		BuildingSlot bs = um.GetBuildingWithId(result.building.id);
		bs.upgradeEndTime = result.building.upgradeEndTime;
		// These fields are set before UpdateUpgradeProgress and UpgradeFinished, so both calls see
		// the finished grade and the cleared currentlyUpgrading.
		bs.grade = result.building.grade;
		bs.currentlyUpgrading = null;
		bs.UpdateUpgradeProgress();
		bs.UpgradeFinished(false);
		if (result.spell != null)
		{
			models.user.spell.SpellSlotModel sm = um.GetSpellById(result.spell.id);
			sm.count = result.spell.count;
		}
		callback();
	}
	protected override string GetPath()
	{
		return "/building/" + buildingId + "/finish";
	}
}
