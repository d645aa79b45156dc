using UnityEngine;

/// <summary>
/// Collects what the selected resource building has produced; the label shows the amount.
/// </summary>
public class UITownBuildingMenuCollectButton : MonoBehaviour
{
	public UIButton button;
	public UILabel label;

	public void Refresh()
	{
		if (UITownBuildingMenu.selectedBuilding == null)
		{
			return;
		}
		var resource = UITownBuildingMenu.selectedBuilding.GetComponent<UITownMapBuildingStructureResource>();
		label.text = resource.CurrentValue.FormatNumber();
		button.isEnabled = resource.CurrentValue > 0;
	}

	void OnClick()
	{
		if (UITownBuildingMenu.selectedBuilding != null)
		{
			UITownMapResourceIcon.Collect(UITownBuildingMenu.selectedBuilding, Vector3.zero, null);
		}
	}
}
