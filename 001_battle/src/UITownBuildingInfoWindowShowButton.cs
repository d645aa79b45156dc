using UnityEngine;
using models.user;
using models.user.building;

/// <summary>
/// Shown when a building cannot be upgraded; a tap shows the player what blocks the upgrade.
/// </summary>
public class UITownBuildingInfoWindowShowButton : MonoBehaviour
{
	[HideInInspector]
	public int buildingID;

	void OnClick()
	{
		BuildingSlot slot = UserModel.Instance.GetBuildingWithId(buildingID);
		if (slot.CanBeUpgraded)
		{
			return;
		}
		switch (slot.canNotBeUpgradedReason)
		{
			case 3: // another building is upgrading
				CoroutineHandler.StartCoroutine_Static(DbShowMeHow.UpgradeAtAnotherUpgrade(buildingID, slot.currentlyUpgrading));
				break;
			case 4: // player level
				CoroutineHandler.StartCoroutine_Static(buildingID == 1 ? DbShowMeHow.CastleUpgrade_PlayerLevelRequired() : DbShowMeHow.PlayerLevelRequired());
				break;
			case 5: // castle level
				CoroutineHandler.StartCoroutine_Static(DbShowMeHow.BuildingUpgrade_CastleLevelRequired());
				break;
			case 6: // campaign mission
				CoroutineHandler.StartCoroutine_Static(DbShowMeHow.EmbassyBuild_CampaignRequired(buildingID, slot.grade));
				break;
			case 7: // a unit of this building is upgrading
				CoroutineHandler.StartCoroutine_Static(DbShowMeHow.AnotherUpgradeIsActive());
				break;
		}
	}
}
