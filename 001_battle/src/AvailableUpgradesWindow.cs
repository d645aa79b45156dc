/*
 * Summarizes available upgrades in four entries: buildings, units, spells and towers. Each entry
 * shows a count badge from AvailableUpgradesChecker and either an upgrade button that opens the
 * matching town window or, while something is upgrading, a finish button priced in crystals. Awake
 * wires the entry buttons; OnEnable and Refresh set the counts and pick which button each entry
 * shows. LateUpdate keeps the crystal price current every frame and refreshes once the upgrade has
 * ended. The finish handlers check the wallet, then hand a delegate to the building's
 * FinishUpgradeNow that runs a server command with apply, success and error callbacks.
 */
using DevToDev;
using models.content.building;
using models.user;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class AvailableUpgradesWindow : MonoBehaviour
{
	public AvailableUpgradesWindowEntry entryBuildings;

	public AvailableUpgradesWindowEntry entryUnits;

	public AvailableUpgradesWindowEntry entrySpells;

	public AvailableUpgradesWindowEntry entryTowers;

	/// <summary>
	/// Listener components added to the entry buttons in Awake; spells get no finish listener.
	/// </summary>
	private UIEventListener buttonUpgradeBuildingEventsListener;

	private UIEventListener buttonFinishBuildingUpgradeEventsListener;

	private UIEventListener buttonUpgradeUnitEventsListener;

	private UIEventListener buttonFinishUnitUpgradeEventsListener;

	private UIEventListener buttonUpgradeSpellEventsListener;

	private UIEventListener buttonUpgradeTowerEventsListener;

	private UIEventListener buttonFinishTowerUpgradeEventsListener;

	/// <summary>
	/// Counts are the lengths of the checker arrays; the Check methods then choose the upgrade or
	/// finish button for each entry.
	/// </summary>
	public void Refresh()
	{
		entryBuildings.SetNewUpgradeCount(AvailableUpgradesChecker.thisStatic.AvailableUpgradesBuildings.Length);
		entryUnits.SetNewUpgradeCount(AvailableUpgradesChecker.thisStatic.AvailableUpgradesUnits.Length);
		entrySpells.SetNewUpgradeCount(AvailableUpgradesChecker.thisStatic.AvailableUpgradesSpells.Length);
		entryTowers.SetNewUpgradeCount(AvailableUpgradesChecker.thisStatic.AvailableUpgradesTowers.Length);
		CheckBuildings();
		CheckUnits();
		CheckSpells();
		CheckTowers();
	}

	private void Awake()
	{
		// Awake runs once in the component's life, so each button gets a single listener however
		// often the window is shown.
		buttonUpgradeBuildingEventsListener = entryBuildings.buttonUpgrade.gameObject.AddComponent<UIEventListener>();
		buttonUpgradeBuildingEventsListener.onClick += UpgradeBuilding;
		buttonFinishBuildingUpgradeEventsListener = entryBuildings.buttonFinishUpgrade.gameObject.AddComponent<UIEventListener>();
		buttonFinishBuildingUpgradeEventsListener.onClick = FinishBuildingUpgrade;
		buttonUpgradeUnitEventsListener = entryUnits.buttonUpgrade.gameObject.AddComponent<UIEventListener>();
		buttonUpgradeUnitEventsListener.onClick += UpgradeUnit;
		buttonFinishUnitUpgradeEventsListener = entryUnits.buttonFinishUpgrade.gameObject.AddComponent<UIEventListener>();
		buttonFinishUnitUpgradeEventsListener.onClick = FinishUnitUpgrade;
		buttonUpgradeSpellEventsListener = entrySpells.buttonUpgrade.gameObject.AddComponent<UIEventListener>();
		buttonUpgradeSpellEventsListener.onClick += UpgradeSpell;
		buttonUpgradeTowerEventsListener = entryTowers.buttonUpgrade.gameObject.AddComponent<UIEventListener>();
		buttonUpgradeTowerEventsListener.onClick += UpgradeTower;
		buttonFinishTowerUpgradeEventsListener = entryTowers.buttonFinishUpgrade.gameObject.AddComponent<UIEventListener>();
		buttonFinishTowerUpgradeEventsListener.onClick = FinishTowerUpgrade;
	}

	private void OnEnable()
	{
		Refresh();
	}

	private void LateUpdate()
	{
		// Work is done only while a finish button is shown. When the upgrade is gone, Refresh
		// swaps back to the upgrade button; otherwise the price is re-read every frame from
		// PlayerTownStructure.
		if (entryBuildings.buttonFinishUpgrade.gameObject.activeSelf)
		{
			if (PlayerTownStructure.thisStatic.UpgradingBuildingID == 0)
			{
				Refresh();
			}
			else
			{
				entryBuildings.labelFinishUpgradeCrystalCost.text = PlayerTownStructure.thisStatic.RequiredCrystalForBuildingUpgradeFinish.FormatNumber();
			}
		}
		if (entryUnits.buttonFinishUpgrade.gameObject.activeSelf)
		{
			// An empty array means the unit upgrade has ended; otherwise the price comes from the
			// building that owns the first upgrading unit.
			int[] upgradingUnitIDs = PlayerTownStructure.thisStatic.UpgradingUnitIDs;
			if (upgradingUnitIDs.Length < 1)
			{
				Refresh();
			}
			else
			{
				int buildingId = BuildingModel.GetByUnitId(upgradingUnitIDs[0]).buildingId;
				entryUnits.labelFinishUpgradeCrystalCost.text = PlayerTownStructure.thisStatic.RequiredCrystalForInnerUpgradeFinish(buildingId).FormatNumber();
			}
		}
		if (entryTowers.buttonFinishUpgrade.gameObject.activeSelf)
		{
			int[] upgradingTowerIDs = PlayerTownStructure.thisStatic.UpgradingTowerIDs;
			if (upgradingTowerIDs.Length < 1)
			{
				Refresh();
			}
			else
			{
				// Tower finishing always uses building id 10, the same building that CheckTowers
				// and FinishTowerUpgrade read.
				entryTowers.labelFinishUpgradeCrystalCost.text = PlayerTownStructure.thisStatic.RequiredCrystalForInnerUpgradeFinish(10).FormatNumber();
			}
		}
	}

	private void CheckBuildings()
	{
		// The finish button starts disabled and is enabled only when the upgrading building is not
		// playing its finishing animation, so it cannot be pressed while that plays.
		entryBuildings.buttonFinishUpgrade.isEnabled = false;
		// A positive UpgradingBuildingID means a building upgrade is in progress.
		if (PlayerTownStructure.thisStatic.UpgradingBuildingID > 0)
		{
			entryBuildings.buttonUpgrade.gameObject.SetActive(false);
			entryBuildings.buttonFinishUpgrade.gameObject.SetActive(true);
			models.user.building.BuildingSlot buildingWithId = UserModel.Instance.GetBuildingWithId(PlayerTownStructure.thisStatic.UpgradingBuildingID);
			entryBuildings.buttonFinishUpgrade.isEnabled = !buildingWithId.IsFinishingAnimationPlaying;
		}
		else
		{
			entryBuildings.buttonUpgrade.gameObject.SetActive(true);
			entryBuildings.buttonFinishUpgrade.gameObject.SetActive(false);
		}
	}

	private void CheckUnits()
	{
		entryUnits.buttonFinishUpgrade.isEnabled = false;
		entryUnits.buttonUpgrade.gameObject.SetActive(true);
		entryUnits.buttonFinishUpgrade.gameObject.SetActive(false);
		int[] upgradingUnitIDs = PlayerTownStructure.thisStatic.UpgradingUnitIDs;
		if (upgradingUnitIDs.Length > 0)
		{
			entryUnits.buttonUpgrade.gameObject.SetActive(false);
			entryUnits.buttonFinishUpgrade.gameObject.SetActive(true);
			// The building is found through the first upgrading unit's id, and its animation state
			// decides whether finishing is allowed.
			int buildingId = BuildingModel.GetByUnitId(upgradingUnitIDs[0]).buildingId;
			models.user.building.BuildingSlot buildingWithId = UserModel.Instance.GetBuildingWithId(buildingId);
			entryUnits.buttonFinishUpgrade.isEnabled = !buildingWithId.IsFinishingAnimationPlaying;
		}
		else
		{
			entryUnits.buttonUpgrade.gameObject.SetActive(true);
			entryUnits.buttonFinishUpgrade.gameObject.SetActive(false);
		}
	}

	private void CheckSpells()
	{
	}

	private void CheckTowers()
	{
		entryTowers.buttonFinishUpgrade.isEnabled = false;
		entryTowers.buttonUpgrade.gameObject.SetActive(true);
		entryTowers.buttonFinishUpgrade.gameObject.SetActive(false);
		int[] upgradingTowerIDs = PlayerTownStructure.thisStatic.UpgradingTowerIDs;
		if (upgradingTowerIDs.Length > 0)
		{
			entryTowers.buttonUpgrade.gameObject.SetActive(false);
			entryTowers.buttonFinishUpgrade.gameObject.SetActive(true);
			// Towers read the finishing animation state of building id 10.
			models.user.building.BuildingSlot buildingWithId = UserModel.Instance.GetBuildingWithId(10);
			entryTowers.buttonFinishUpgrade.isEnabled = !buildingWithId.IsFinishingAnimationPlaying;
		}
		else
		{
			entryTowers.buttonUpgrade.gameObject.SetActive(true);
			entryTowers.buttonFinishUpgrade.gameObject.SetActive(false);
		}
	}

	private void FinishBuildingUpgrade(GameObject owner)
	{
		// Nothing happens when no building is upgrading.
		if (PlayerTownStructure.thisStatic.UpgradingBuildingID != 0)
		{
			UserModel instance = UserModel.Instance;
			WalletModel wallet = instance.wallet;
			models.user.building.BuildingSlot building = instance.GetBuildingWithId(PlayerTownStructure.thisStatic.UpgradingBuildingID);
			int requiredCrystal = PlayerTownStructure.thisStatic.RequiredCrystalForBuildingUpgradeFinish;
			// When crystals are short, the shortfall goes to the buy-crystals prompt: 30 required
			// with 12 held asks for 18.
			if (wallet.crystal < requiredCrystal)
			{
				PlayerTownStructure.thisStatic.showMeHow.SetBuyCrystals(requiredCrystal - wallet.crystal);
			}
			else
			{
				// The apply callback fills these so the error callback can put the building back
				// as it was.
				int saved_grade = 0;
				long? saved_upgradeEndTime = null;
				// Disabling the button keeps a second press from starting another finish;
				// CheckBuildings decides its state again on the next Refresh.
				entryBuildings.buttonFinishUpgrade.isEnabled = false;
				// The command is built and run inside the delegate handed to FinishUpgradeNow.
				building.FinishUpgradeNow(delegate
				{
					FinishBuildingUpgradeCommand finishBuildingUpgradeCommand = new FinishBuildingUpgradeCommand(building.id);
					// The first delegate applies the change locally and returns whether to go on.
					// The wallet is checked again here, when the command runs, and returning false
					// shows the shortfall instead of applying anything.
					finishBuildingUpgradeCommand.Run(delegate
					{
						if (wallet.crystal < requiredCrystal)
						{
							PlayerTownStructure.thisStatic.showMeHow.SetBuyCrystals(requiredCrystal - wallet.crystal);
							return false;
						}
						// The crystal counter animates by the negative price, the end time is
						// cleared, and the grade goes up by one, for example 4 to 5.
						PlayerTownStructure.thisStatic.crystals.AnimateByValue(-requiredCrystal);
						saved_upgradeEndTime = building.upgradeEndTime;
						saved_grade = building.grade;
						building.upgradeEndTime = null;
						building.grade++;
						return true;
					}, delegate
					{
						PlayerTownStructure.thisStatic.UpdateResources();
						PlayerTownStructure.thisStatic.ResourceCountUpdate(UserModel.Instance.wallet);
						// The purchase event goes to the DevToDev SDK only with a live UserModel,
						// outside the tutorial and for non-tester accounts.
						if (UserModel.Instance != null && !PlayerTownStructure.IsTutorial && !UserModel.Instance.tester)
						{
							DevToDevSDK.InAppPurchase("finish", "building", 1, requiredCrystal, "crystals");
						}
					}, delegate(RestError error)
					{
						// Restores the grade and end time saved before the local change, then
						// recomputes progress and the resource displays before showing the error.
						building.upgradeEndTime = saved_upgradeEndTime;
						building.grade = saved_grade;
						building.UpdateUpgradeProgress();
						PlayerTownStructure.thisStatic.crystals.FinishAnimation();
						PlayerTownStructure.thisStatic.UpdateResources();
						PlayerTownStructure.thisStatic.crystals.FinishAnimation();
						PlayerTownStructure.thisStatic.ResourceCountUpdate(UserModel.Instance.wallet);
						error.Show();
					});
				});
			}
		}
	}

	private void FinishUnitUpgrade(GameObject owner)
	{
		if (PlayerTownStructure.thisStatic.UpgradingUnitIDs.Length >= 1)
		{
			UserModel instance = UserModel.Instance;
			WalletModel wallet = instance.wallet;
			// The building is the one that owns the first upgrading unit, and the price is that
			// building's inner-upgrade finish cost.
			int buildingId = BuildingModel.GetByUnitId(PlayerTownStructure.thisStatic.UpgradingUnitIDs[0]).buildingId;
			models.user.building.BuildingSlot building = instance.GetBuildingWithId(buildingId);
			int requiredCrystal = PlayerTownStructure.thisStatic.RequiredCrystalForInnerUpgradeFinish(building.id);
			if (wallet.crystal < requiredCrystal)
			{
				PlayerTownStructure.thisStatic.showMeHow.SetBuyCrystals(requiredCrystal - wallet.crystal);
			}
			else
			{
				entryUnits.buttonFinishUpgrade.isEnabled = false;
				building.FinishUpgradeNow(delegate
				{
					// The unit being finished is the building's innerUpgradeID, and the command
					// carries the stat that unit is currently upgrading.
					int innerUpgradeID = building.innerUpgradeID;
					models.user.building.UnitSlot unitSlot = UserModel.Instance.GetUnitById(innerUpgradeID);
					FinishUnitUpgradeCommand finishUnitUpgradeCommand = new FinishUnitUpgradeCommand(innerUpgradeID, unitSlot.CurrentUpgradingStat);
					finishUnitUpgradeCommand.Run(delegate
					{
						// Applying only clears the inner upgrade end time and always proceeds.
						building.innerUpgradeEndTime = null;
						return true;
					}, delegate
					{
						PlayerTownStructure.thisStatic.UpdateResources();
						PlayerTownStructure.thisStatic.crystals.FinishAnimation();
						PlayerTownStructure.thisStatic.ResourceCountUpdate(UserModel.Instance.wallet);
						PlayerTownStructure.thisStatic.buildingMenu.LabelsRefresh();
						PlayerTownStructure.thisStatic.buildingMenu.Refresh();
						// Unit success and error both call Refresh to swap the entry buttons at
						// once. The tower version does not, and its swap happens in LateUpdate
						// once UpgradingTowerIDs is empty.
						Refresh();
					}, delegate(RestError error)
					{
						building.UpdateUpgradeProgress();
						PlayerTownStructure.thisStatic.UpdateResources();
						PlayerTownStructure.thisStatic.crystals.FinishAnimation();
						PlayerTownStructure.thisStatic.ResourceCountUpdate(UserModel.Instance.wallet);
						PlayerTownStructure.thisStatic.buildingMenu.LabelsRefresh();
						PlayerTownStructure.thisStatic.buildingMenu.Refresh();
						Refresh();
						error.Show();
					});
				});
			}
		}
	}

	private void FinishTowerUpgrade(GameObject owner)
	{
		if (PlayerTownStructure.thisStatic.UpgradingTowerIDs.Length >= 1)
		{
			UserModel instance = UserModel.Instance;
			WalletModel wallet = instance.wallet;
			// Same flow as FinishUnitUpgrade, fixed to building id 10.
			models.user.building.BuildingSlot building = instance.GetBuildingWithId(10);
			int requiredCrystal = PlayerTownStructure.thisStatic.RequiredCrystalForInnerUpgradeFinish(building.id);
			if (wallet.crystal < requiredCrystal)
			{
				PlayerTownStructure.thisStatic.showMeHow.SetBuyCrystals(requiredCrystal - wallet.crystal);
			}
			else
			{
				entryTowers.buttonFinishUpgrade.isEnabled = false;
				building.FinishUpgradeNow(delegate
				{
					int innerUpgradeID = building.innerUpgradeID;
					models.user.building.UnitSlot unitSlot = UserModel.Instance.GetUnitById(innerUpgradeID);
					FinishUnitUpgradeCommand finishUnitUpgradeCommand = new FinishUnitUpgradeCommand(innerUpgradeID, unitSlot.CurrentUpgradingStat);
					finishUnitUpgradeCommand.Run(delegate
					{
						building.innerUpgradeEndTime = null;
						return true;
					}, delegate
					{
						PlayerTownStructure.thisStatic.UpdateResources();
						PlayerTownStructure.thisStatic.crystals.FinishAnimation();
						PlayerTownStructure.thisStatic.ResourceCountUpdate(UserModel.Instance.wallet);
						PlayerTownStructure.thisStatic.buildingMenu.LabelsRefresh();
						PlayerTownStructure.thisStatic.buildingMenu.Refresh();
					}, delegate(RestError error)
					{
						building.UpdateUpgradeProgress();
						PlayerTownStructure.thisStatic.UpdateResources();
						PlayerTownStructure.thisStatic.crystals.FinishAnimation();
						PlayerTownStructure.thisStatic.ResourceCountUpdate(UserModel.Instance.wallet);
						PlayerTownStructure.thisStatic.buildingMenu.LabelsRefresh();
						PlayerTownStructure.thisStatic.buildingMenu.Refresh();
						error.Show();
					});
				});
			}
		}
	}

	private void UpgradeBuilding(GameObject owner)
	{
		// Range(1, 11) yields the eleven ids 1 through 11, which go to the upgrade list window
		// with the first argument 1.
		List<int> ids = Enumerable.ToList(Enumerable.Range(1, 11));
		PlayerTownStructure.thisStatic.upgradeListWindow.Show(1, ids);
	}

	private void UpgradeUnit(GameObject owner)
	{
		int[] availableUpgradesUnits = AvailableUpgradesChecker.thisStatic.AvailableUpgradesUnits;
		// With unit upgrades available, the window opens at the building of the first listed unit;
		// otherwise it opens building 7.
		if (availableUpgradesUnits.Length > 0)
		{
			BuildingModel byUnitId = BuildingModel.GetByUnitId(availableUpgradesUnits[0]);
			PlayerTownStructure.thisStatic.unitsBuilding.Show(byUnitId.buildingId);
		}
		else
		{
			PlayerTownStructure.thisStatic.unitsBuilding.Show(7);
		}
	}

	private void UpgradeTower(GameObject owner)
	{
		PlayerTownStructure.thisStatic.unitsBuilding.Show(10);
	}

	private void UpgradeSpell(GameObject owner)
	{
		// Spell upgrades open the spell tower window with no id.
		PlayerTownStructure.thisStatic.spellTowerWindow.Show();
	}
}
