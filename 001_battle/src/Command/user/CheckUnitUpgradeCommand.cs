/*
 * Checks an upgrade of one stat of a unit and merges the parts of the reply that are present. It
 * then refreshes the building that owns the unit and the list of available upgrades.
 */
using models.content.building;
using models.user;
using System;

namespace Command.user
{
	public class CheckUnitUpgradeCommand : CommandBase<CheckUnitUpgradeResult>
	{
		private int unitId;

		private int statId;

		public CheckUnitUpgradeCommand(int unitId, int statId)
		{
			this.unitId = unitId;
			this.statId = statId;
		}

		protected override string GetPath()
		{
			// For unit 3 and stat 2 the path is "/unit/3/stat/2/check".
			return string.Concat(new object[] { "/unit/", this.unitId, "/stat/", this.statId, "/check" });
		}

		protected override void OnSuccess(CheckUnitUpgradeResult result, Action callback)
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
			if (result.unit != null)
			{
				models.user.building.UnitSlot unitById = userModel.GetUnitById(result.unit.id);
				unitById.stats = result.unit.stats;
				// The owning building is found from the requested unitId through content data. Its
				// progress is updated before UpgradeFinished(true), and the upgrade list is
				// refreshed after the new stats are written.
				BuildingModel byUnitId = BuildingModel.GetByUnitId(this.unitId);
				models.user.building.BuildingSlot buildingWithId = UserModel.Instance.GetBuildingWithId(byUnitId.buildingId);
				buildingWithId.UpdateUpgradeProgress();
				buildingWithId.UpgradeFinished(true);
				AvailableUpgradesChecker.thisStatic.RefreshAvailableUpgrades();
			}
			callback();
		}
	}
}
