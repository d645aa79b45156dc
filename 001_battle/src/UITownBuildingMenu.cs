using System;
using UnityEngine;
using models.content.building;
using models.user;
using models.user.building;

/// <summary>
/// The menu under the selected town building: its name and level and the buttons that fit it
/// (upgrade, finish the running upgrade, train, spells, collect, the garrison's windows), with
/// arrows that step to the previous or next building.
/// </summary>
public class UITownBuildingMenu : MonoBehaviour
{
	/// <summary>
	/// The building the menu is open for, or null.
	/// </summary>
	public static UITownMapBuildingStructure selectedBuilding;

	public UILabel captionLabel;
	public UIGrid buttonsGrid;
	public UITownBuildingMenuUpgradeButton upgradeButton;
	public UITownBuildingMenuFinishUpgradeButton finishUpgradeButton;
	public UITownBuildingMenuTrainButton trainButton;
	public UITownBuildingMenuWindowButton spellsButton;
	public UITownBuildingMenuCollectButton collectButton;
	public UITownBuildingMenuWindowButton garrisonTowersButton;
	public UITownBuildingMenuWindowButton garrisonUnitsButton;
	public GameObject scrollArrowLeft;
	public GameObject scrollArrowRight;

	/// <summary>
	/// Raised by the arrows: true for the next building, false for the previous one.
	/// </summary>
	public event Action<bool> OnBuildingScroll;

	public void SelectBuilding(UITownMapBuildingStructure building)
	{
		selectedBuilding = building;
		gameObject.SetActive(true);
		buttonsGrid.gameObject.SetActive(true);
		ToggleScrollArrows(true);
		LabelsRefresh();
		Refresh();
	}

	public void UnselectBuilding()
	{
		selectedBuilding = null;
		buttonsGrid.gameObject.SetActive(false);
		gameObject.SetActive(false);
	}

	public void ToggleScrollArrows(bool state)
	{
		scrollArrowLeft.SetActive(state);
		scrollArrowRight.SetActive(state);
	}

	/// <summary>
	/// Shows the buttons that fit the selected building's kind and state.
	/// </summary>
	public void Refresh()
	{
		if (selectedBuilding == null)
		{
			return;
		}
		int id = selectedBuilding.buildingId;
		BuildingSlot slot = UserModel.Instance.GetBuildingWithId(id);
		bool built = slot.grade > 0;

		upgradeButton.Refresh();
		finishUpgradeButton.Refresh();
		trainButton.gameObject.SetActive(built && BuildingModel.unitBuildings.Contains(id));
		spellsButton.gameObject.SetActive(built && id == (int)BuildingName.SpellTower);
		collectButton.gameObject.SetActive(built && selectedBuilding.type == BuildingType.Resource);
		if (collectButton.gameObject.activeSelf)
		{
			collectButton.Refresh();
		}
		garrisonTowersButton.gameObject.SetActive(built && id == (int)BuildingName.Garrison);
		garrisonUnitsButton.gameObject.SetActive(built && id == (int)BuildingName.Garrison);
		buttonsGrid.repositionNow = true;
	}

	/// <summary>
	/// The caption reads the building's name and grade, e.g. "BUILDING_CAPTION_FARM (2)".
	/// </summary>
	public void LabelsRefresh()
	{
		if (selectedBuilding == null)
		{
			return;
		}
		int id = selectedBuilding.buildingId;
		int grade = UserModel.Instance.GetBuildingWithId(id).grade;
		string key = string.Format("BUILDING_CAPTION_{0}", ProjectSettingsDbBuildings.GetTypeString(id).ToUpper());
		captionLabel.text = Localization.Get(key) + " (" + grade + ")";
		upgradeButton.label.text = Localization.Get(grade < 1 ? "BUILD" : "UPGRADE");
	}

	/// <summary>
	/// Used while a unit upgrade of the building runs: the building itself cannot be upgraded.
	/// </summary>
	public void UpgradeButtonDisable()
	{
		upgradeButton.button.isEnabled = false;
	}

	void Awake()
	{
		UIEventListener.Get(scrollArrowLeft).onClick += delegate { Scroll(false); };
		UIEventListener.Get(scrollArrowRight).onClick += delegate { Scroll(true); };
	}

	private void Scroll(bool next)
	{
		if (OnBuildingScroll != null)
		{
			OnBuildingScroll(next);
		}
	}
}
