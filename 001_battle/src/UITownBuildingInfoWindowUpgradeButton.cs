/*
 * Turns the costs stored by SetValues into a build or upgrade request. A click splits each cost
 * into the part the wallet covers and the shortfall. Any shortfall goes to the resource purchase
 * offer, whose callback upgrades only if the crystals cover the exchange. Upgrade counts the
 * resources down before the answer; on an error it resyncs them from the wallet.
 */
using System;
using UnityEngine;
using models.content.building;
using models.user;
using models.user.building;

/// <summary>
/// Builds or upgrades the building of the info window for the stone and wood of its next grade.
/// Missing resources are offered for crystals first.
/// </summary>
public class UITownBuildingInfoWindowUpgradeButton : MonoBehaviour
{
	[HideInInspector]
	public int buildingID;

	public UILabel stoneLabel;
	public UILabel woodLabel;

	private int stoneCost;
	private int woodCost;
	private int spentStone;
	private int spentWood;
	private int spentCrystals;

	public void SetValues(int stone, int wood)
	{
		stoneCost = stone;
		woodCost = wood;
		stoneLabel.text = stone.FormatNumber();
		woodLabel.text = wood.FormatNumber();
	}

	void OnClick()
	{
		BuildingSlot slot = UserModel.Instance.GetBuildingWithId(buildingID);
		if (!slot.CanBeUpgraded)
		{
			return;
		}
		WalletModel wallet = UserModel.Instance.wallet;
		int needStone = Math.Max(0, stoneCost - wallet.stone);
		int needWood = Math.Max(0, woodCost - wallet.wood);
		// Example: a cost of 500 stone with 300 in the wallet gives needStone 200 and spentStone
		// 300, so the counter drops only by what the wallet holds.
		spentStone = stoneCost - needStone;
		spentWood = woodCost - needWood;
		if (needStone > 0 || needWood > 0)
		{
			spentCrystals = PlayerTownStructure.thisStatic.showMeHow.SetBuyResources(0, 0, needWood, needStone, () =>
			{
				// A negative remainder is the crystal shortfall, offered for purchase instead of
				// upgrading.
				int remainedCrystals = ProjectSettingsDbResources.GetRemainedCrystalsAfterExchange(0, 0, needWood, needStone);
				if (remainedCrystals >= 0)
				{
					Upgrade(slot);
				}
				else
				{
					PlayerTownStructure.thisStatic.showMeHow.SetBuyCrystals(-remainedCrystals);
				}
			});
			return;
		}
		// Reset so crystals from an earlier purchase are not animated again.
		spentCrystals = 0;
		Upgrade(slot);
	}

	private void Upgrade(BuildingSlot slot)
	{
		var town = PlayerTownStructure.thisStatic;
		var command = new BuildingUpgradeCommand(buildingID, slot.grade + 1);
		command.Run(() =>
		{
			town.stone.AnimateByValue(-spentStone, 1.5f);
			town.wood.AnimateByValue(-spentWood, 1.5f);
			town.crystals.AnimateByValue(-spentCrystals, 1.5f);
			return true;
		},
		result =>
		{
			town.ResourceCountUpdate(UserModel.Instance.wallet);
			UITownMapBuildingStructure.RefreshTexture(buildingID);
			town.buildingMenu.LabelsRefresh();
			town.buildingMenu.Refresh();
			AvailableUpgradesChecker.thisStatic.RefreshAvailableUpgrades();
			FindObjectOfType<WindowsPanel>().Close();
		},
		error =>
		{
			// Stops the counters and reloads them from the wallet, undoing the early countdown.
			town.stone.FinishAnimation();
			town.wood.FinishAnimation();
			town.crystals.FinishAnimation();
			town.ResourceCountUpdate(UserModel.Instance.wallet);
			error.Show();
		});
	}
}
