/*
 * Icon for one spell that opens the shared spell info window for its id, either from a tap on
 * itself or on the optional info button.
 */
using UnityEngine;


public class UISpellInfo : MonoBehaviour {
    public UISprite spriteUnit; // ikonka spella
    public UIButton infoButton; // knopka, klik na kotoriy otkryvaet informaciyu o spelle

    public void SetID(int id) {
        this.id = id;
        // The id indexes the square sprite table directly, so it must be within that table's
        // range.
        spriteUnit.spriteName = ProjectSettingsDbSpells.spriteSquare[id];
    }

    void OnEnable() {
        if (null != infoButton) {
            // Set replaces any existing click handlers; OnDisable removes this one again.
            EventDelegate.Set(infoButton.onClick, OnInfoButtonClick);
        }
    }

    void OnDisable() {
        if (null != infoButton) {
            EventDelegate.Remove(infoButton.onClick, OnInfoButtonClick);
        }   
    }

    void OnClick() {
        OnInfoButtonClick();
    }

    private void OnInfoButtonClick() {
        PlayerTownStructure.thisStatic.spellInfo.Set(id);
        PlayerTownStructure.thisStatic.spellInfo.OpenWindow();
    }

    private int id;
}
