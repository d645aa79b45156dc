/*
 * Caption over one town building, faded in each frame once the building exists with a grade above
 * 0, captions are not hidden and the game is not in the tutorial. Awake also loads the shared hide
 * flag from preferences, defaulting to shown.
 */
using System.Linq;

using models.user;
using models.user.building;

using UnityEngine;


public class UITownBuildingCaption : MonoBehaviour {
    public UISprite upgradeAvailableSprite; // spryt, kotoriy iscilaet esli dostupen upgrade
    public int buildingId; // id zdaniya

    public void Toggle(bool state) {
        gameObject.GetComponent<UILabel>().alpha = state ? 1 : 0;
        gameObject.SetActive(state);
    }

    void Awake () {
        thisLabel = GetComponent<UILabel>();
        ProjectSettingsUser.hideBuildingCaptions = (PlayerPrefs.GetInt("Building Captions", 1) == 0);
        thisLabel.alpha = 0f;
        isTutorial = PlayerTownStructure.IsTutorial;
	}

    void LateUpdate() {
        var building = UserModel.Instance.buildings.Where(x => x.id == buildingId).FirstOrDefault();
        var empty = building == null || building.grade == 0;
        // This branch only raises alpha; for other ids, hiding comes from Toggle or the captions
        // button.
        if (!ProjectSettingsUser.hideBuildingCaptions && !empty && !isTutorial) {
            thisLabel.alpha = 1f; 
        }
        // Building id 0 ignores the building lookup and follows only the hide flag and the
        // tutorial state.
        if (buildingId == 0) {
            thisLabel.alpha = (ProjectSettingsUser.hideBuildingCaptions || isTutorial) ? 0f : 1f;
        }
    }

    private UILabel thisLabel;
    private bool isTutorial;
}
