/*
 * Button that flips the shared sound-off flag. The flag is read from the sound preference in
 * Awake, inverted and saved on each tap, and shown as a red Off or green On button with localized
 * text.
 */
using UnityEngine;


public class ToggleSoundOnTap : MonoBehaviour {
    public UILabel label;

    void Awake() {
        button = GetComponent<UIButton>();
        // An absent preference defaults to 1, meaning sound on; a stored 0 means off.
        ProjectSettingsUser.soundOff = (PlayerPrefs.GetInt("sound", 1) == 0);
    }

    public ToggleSoundOnTap() {
    }
    void Start() {
        Refresh();
    }

    void OnClick() {
        // Writes 0 when sound is off, so the next Awake restores the same state.
        ProjectSettingsUser.soundOff = !ProjectSettingsUser.soundOff;
        PlayerPrefs.SetInt("sound", ProjectSettingsUser.soundOff ? 0 : 1);
        PlayerPrefs.Save();
        Refresh();
    }

    void OnEnable() {
        OnLocalize();
    }

    void Refresh() {
        if (ProjectSettingsUser.soundOff) {
            button.normalSprite = "button_red";
            button.hoverSprite = "button_red";
            button.pressedSprite = "button_red";
            button.disabledSprite = "button_red";
            label.text = "Off";
        } else {
            button.normalSprite = "button_green";
            button.hoverSprite = "button_green";
            button.pressedSprite = "button_green";
            button.disabledSprite = "button_green";
            label.text = "On";
        }
        // Switching the shared object off and on reruns its enable handlers, including this
        // component's OnLocalize.
        button.gameObject.SetActive(false);
        button.gameObject.SetActive(true);
        OnLocalize();
    }

    private void OnLocalize() {
        label.text = ProjectSettingsUser.soundOff ? Localization.Get("OFF") : Localization.Get("ON");
    }


    private UIButton button;
}
