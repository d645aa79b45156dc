/*
 * Button that flips the shared building-caption visibility flag, applies it to caption labels
 * already in the scene, saves it, and repaints itself red or green with a localized state label.
 * The flag is loaded from preferences by UITownBuildingCaption, so this component only reads and
 * writes it in memory and saves it.
 */
using System;

using UnityEngine;


public class ToggleBuildingCaptionsOnTap : MonoBehaviour {
    public UILabel label;

    void Awake() {
        button = GetComponent<UIButton>();
    }

    public ToggleBuildingCaptionsOnTap() {
    }
    void Start() {
        Refresh();
    }

    void OnClick() {
        ProjectSettingsUser.hideBuildingCaptions = !ProjectSettingsUser.hideBuildingCaptions;
        // Only active objects tagged buildingLabel whose name contains Building caption are
        // changed; alpha 0 hides them and alpha 1 shows them.
        foreach (var caption in GameObject.FindGameObjectsWithTag("buildingLabel")) {
            if (caption.name.Contains("Building caption")) {
                caption.GetComponent<UILabel>().alpha = ProjectSettingsUser.hideBuildingCaptions ? 0 : 1;
            }
        }

        // Stores 0 for hidden and 1 for shown, matching the default of 1 that
        // UITownBuildingCaption reads back.
        PlayerPrefs.SetInt("Building Captions", ProjectSettingsUser.hideBuildingCaptions ? 0 : 1);
        PlayerPrefs.Save();
        Refresh();
    }

    void Refresh() {
        if (ProjectSettingsUser.hideBuildingCaptions) {
            button.normalSprite = "button_red";
            button.hoverSprite = "button_red";
            button.pressedSprite = "button_red";
            button.disabledSprite = "button_red";
            label.text = "Hidden";
        } else {
            button.normalSprite = "button_green";
            button.hoverSprite = "button_green";
            button.pressedSprite = "button_green";
            button.disabledSprite = "button_green";
            label.text = "Shown";
        }
        // The button sits on this same object, so switching it off and on also reruns this
        // component's OnEnable.
        button.gameObject.SetActive(false);
        button.gameObject.SetActive(true);
        OnLocalize();
    }

    void OnEnable() {
        OnLocalize();
    }

    private void OnLocalize() {
        label.text = ProjectSettingsUser.hideBuildingCaptions ? Localization.Get("HIDDEN") : Localization.Get("SHOWN");
    }


    private UIButton button;
}
