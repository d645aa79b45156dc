/*
 * Asks the server whether a building upgrade has finished and merges whichever parts of the reply
 * are present into the user model; parts that come back null leave their current values in place.
 */
using models.user;
using System;

namespace Command.user
{
	public class CheckBuildingUpgradeCommand : CommandBase<CheckBuildingUpgradeResult>
	{
		public int buildingId;

		public CheckBuildingUpgradeCommand(int buildingId)
		{
			this.buildingId = buildingId;
		}

		protected override string GetPath()
		{
			return "/building/" + this.buildingId + "/check";
		}

		protected override void OnSuccess(CheckBuildingUpgradeResult result, Action callback)
		{
			Server.UpdateContent(result.contentVersion);
			UserModel userModel = UserModel.Instance;
			if (result.wallet != null)
			{
				userModel.wallet = result.wallet;
			}
			if (result.progress != null)
			{
				userModel.progress = result.progress;
			}
			if (result.building != null)
			{
				// The new end time and grade are written before UpdateUpgradeProgress and
				// UpgradeFinished run, so both calls see the server's values.
				models.user.building.BuildingSlot buildingWithId = userModel.GetBuildingWithId(result.building.id);
				buildingWithId.upgradeEndTime = result.building.upgradeEndTime;
				buildingWithId.grade = result.building.grade;
				buildingWithId.UpdateUpgradeProgress();
				buildingWithId.UpgradeFinished(false);
			}
			if (result.spell != null)
			{
				// A spell in the reply only changes that spell's count.
				models.user.spell.SpellSlotModel spellById = userModel.GetSpellById(result.spell.id);
				spellById.count = result.spell.count;
			}
			callback();
		}
	}
}
