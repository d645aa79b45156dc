using UnityEngine;
using models.user;

/// <summary>
/// One unit of the building units window: portrait, type, name and level, and the train button
/// that opens the unit's info window to upgrade it.
/// </summary>
public class UITownBuildingOfUnitsWindowEntry : MonoBehaviour
{
	public UISprite portrait;
	public UISprite typeSprite;
	public UILabel nameLabel;
	public UILabel levelLabel;
	public UIButton trainButton;

	[HideInInspector]
	public int id;
	[HideInInspector]
	public int buildingId;

	public void SetID(int id)
	{
		this.id = id;
		portrait.spriteName = ProjectSettingsDbUnits.sprites[id];
		typeSprite.spriteName = ProjectSettingsDbUnits.spritesTypes[id];
		bool unlocked = UserModel.Instance.GetUnlockedUnits().Contains(id);
		levelLabel.text = unlocked ? UserModel.Instance.GetUnitById(id).CurrentLevel.ToString() : string.Empty;
		OnLocalize();
	}

	void Awake()
	{
		EventDelegate.Add(trainButton.onClick, Train);
	}

	void OnEnable()
	{
		if (id > 0)
		{
			OnLocalize();
		}
	}

	void OnLocalize()
	{
		nameLabel.text = Localization.Get(string.Format("UNIT_CAPTION_{0}", id));
	}

	void Train()
	{
		var unitInfo = PlayerTownStructure.thisStatic.unitInfo;
		unitInfo.SetBuilding(buildingId);
		unitInfo.Set(id);
		unitInfo.OpenWindow();
	}
}
