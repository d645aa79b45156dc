using UnityEngine;
using models.content.building;
using models.user;
using models.user.building;

/// <summary>
/// Finishes the selected building's running upgrade, or the unit upgrade inside it, at once for
/// crystals; the label shows the price. Shown only while such an upgrade runs.
/// </summary>
public class UITownBuildingMenuFinishUpgradeButton : MonoBehaviour
{
	public UIButton imageButton;
	public UILabel crystalLabel;

	/// <summary>
	/// The crystal price of finishing an upgrade with remainingMinutes left.
	/// </summary>
	public static int GetRequiredCrystal(int remainingMinutes)
	{
		return UITownBuildingInfoWindow.GetRequiredCrystal(remainingMinutes);
	}

	public void Refresh()
	{
		if (UITownBuildingMenu.selectedBuilding == null)
		{
			return;
		}
		BuildingSlot slot = UserModel.Instance.GetBuildingWithId(UITownBuildingMenu.selectedBuilding.buildingId);
		gameObject.SetActive(slot.IsAnyUpgradeActive);
		if (slot.IsAnyUpgradeActive)
		{
			crystalLabel.text = RequiredCrystal(slot).FormatNumber();
		}
	}

	private static int RequiredCrystal(BuildingSlot slot)
	{
		return slot.IsBuildingUpgrading
			? GetRequiredCrystal(slot.UpgradeRemainedSeconds / 60)
			: PlayerTownStructure.thisStatic.RequiredCrystalForInnerUpgradeFinish(slot.id);
	}

	void Awake()
	{
		EventDelegate.Add(imageButton.onClick, OnFinishClick);
	}

	void OnFinishClick()
	{
		if (UITownBuildingMenu.selectedBuilding == null)
		{
			return;
		}
		BuildingSlot slot = UserModel.Instance.GetBuildingWithId(UITownBuildingMenu.selectedBuilding.buildingId);
		if (slot.IsAnyUpgradeActive)
		{
			Finish(slot.id, RequiredCrystal(slot));
		}
	}

	/// <summary>
	/// Lacking crystals opens the offer to buy the shortfall. Otherwise the timer runs out on the
	/// map and the finish command is sent; a building's grade rises before the answer and falls
	/// back on an error.
	/// </summary>
	public static void Finish(int buildingId, int requiredCrystal)
	{
		var town = PlayerTownStructure.thisStatic;
		WalletModel wallet = UserModel.Instance.wallet;
		BuildingSlot building = UserModel.Instance.GetBuildingWithId(buildingId);
		if (wallet.crystal < requiredCrystal)
		{
			town.showMeHow.SetBuyCrystals(requiredCrystal - wallet.crystal);
			return;
		}
		if (building.IsBuildingUpgrading)
		{
			int savedGrade = 0;
			long? savedUpgradeEndTime = null;
			building.FinishUpgradeNow(delegate
			{
				new FinishBuildingUpgradeCommand(buildingId).Run(delegate
				{
					town.crystals.AnimateByValue(-requiredCrystal);
					savedUpgradeEndTime = building.upgradeEndTime;
					savedGrade = building.grade;
					building.upgradeEndTime = null;
					building.grade++;
					return true;
				}, delegate
				{
					town.UpdateResources();
					town.ResourceCountUpdate(UserModel.Instance.wallet);
					town.buildingMenu.LabelsRefresh();
					town.buildingMenu.Refresh();
				}, delegate(RestError error)
				{
					building.upgradeEndTime = savedUpgradeEndTime;
					building.grade = savedGrade;
					building.UpdateUpgradeProgress();
					town.crystals.FinishAnimation();
					town.UpdateResources();
					town.ResourceCountUpdate(UserModel.Instance.wallet);
					town.buildingMenu.LabelsRefresh();
					town.buildingMenu.Refresh();
					error.Show();
				});
			});
		}
		else if (building.IsInnerUpgrading)
		{
			building.FinishUpgradeNow(delegate
			{
				int unitId = building.innerUpgradeID;
				UnitSlot unitSlot = UserModel.Instance.GetUnitById(unitId);
				new FinishUnitUpgradeCommand(unitId, unitSlot.CurrentUpgradingStat).Run(delegate
				{
					town.crystals.AnimateByValue(-requiredCrystal);
					building.innerUpgradeEndTime = null;
					return true;
				}, delegate
				{
					town.UpdateResources();
					town.crystals.FinishAnimation();
					town.ResourceCountUpdate(UserModel.Instance.wallet);
					town.buildingMenu.LabelsRefresh();
					town.buildingMenu.Refresh();
				}, delegate(RestError error)
				{
					building.UpdateUpgradeProgress();
					town.UpdateResources();
					town.crystals.FinishAnimation();
					town.ResourceCountUpdate(UserModel.Instance.wallet);
					town.buildingMenu.LabelsRefresh();
					town.buildingMenu.Refresh();
					error.Show();
				});
			});
		}
	}
}
