using UnityEngine;
using models.content.building;
using models.user;
using models.user.building;

/// <summary>
/// Opens the selected building's info window, where it is built or upgraded. Hidden while the
/// building upgrades or at its last grade; marked when an upgrade is possible now.
/// </summary>
public class UITownBuildingMenuUpgradeButton : MonoBehaviour
{
	public UIButton button;
	public UILabel label;
	public GameObject availableMark;

	public void Refresh()
	{
		if (UITownBuildingMenu.selectedBuilding == null)
		{
			return;
		}
		int id = UITownBuildingMenu.selectedBuilding.buildingId;
		BuildingSlot slot = UserModel.Instance.GetBuildingWithId(id);
		gameObject.SetActive(!slot.IsBuildingUpgrading && slot.grade < BuildingModel.GetById(id).grades.Count);
		button.isEnabled = !slot.IsInnerUpgrading;
		availableMark.SetActive(slot.CanBeUpgraded);
	}

	void OnClick()
	{
		if (UITownBuildingMenu.selectedBuilding == null)
		{
			return;
		}
		var buildingInfo = PlayerTownStructure.thisStatic.buildingInfo;
		buildingInfo.Set(UITownBuildingMenu.selectedBuilding.buildingId);
		buildingInfo.OpenWindow();
	}
}
