/*
 * A selectable card for one of the player's top units, showing its sprite, type, stats and
 * localized name. A click fills the selected wave in DefenseWaves with three of the unit. Dragging
 * the card out of the UI arms DefenseWaves with the same three ids and switches it to WaitDrop, so
 * the drop lands on a slot. The drag handlers do nothing during the town tutorial.
 */
using UnityEngine;
using models.user;

using DefenseContructor;

public class GarrisonUnit : MonoBehaviour
{
    public int unitIndex = 0;
    public UISprite spriteType;
    public UILabel labelName;
    public UIUnitStats unitStats;

    private int unitID = 0;
    private UISprite unitSprite;
    private Color normalColor = new Color(1f, 1f, 1f, 1f);
    private Color pressedColor = new Color(0.5f, 0.5f, 0.5f, 1f);
    private DefenseCamera defense_camera;
    private DefenseWaves defenseWaves;
    private DefenseEditor editor;
    private UIPlaySoundDW placeSound;
    private UIPlaySoundDW removeSound;
    private Color labelNameColor;

    /// <summary>
    /// Shared by all cards: holds the unit of the card where the drag began, read when the pointer
    /// leaves the UI.
    /// </summary>
    private static int static_unitID = 0;

    public void SetUnitID(int id)
    {
        this.unitID = id;
        gameObject.GetComponent<UISprite>().spriteName = ProjectSettingsDbUnits.sprites[unitID];
        spriteType.spriteName = ProjectSettingsDbUnits.spritesTypes[unitID];

        models.user.building.UnitSlot userSlot = UserModel.Instance.GetUnitById(id);

        unitStats.SetStats(userSlot.healthGrade, userSlot.attackGrade, userSlot.speedGrade);
        unitStats.gameObject.SetActive(true);
        OnLocalize();
    }

    private void Awake()
    {
        unitSprite = gameObject.GetComponent<UISprite>();

        labelNameColor = labelName.color;

        // The first sound set to play on click becomes removeSound and is switched to Custom so it
        // no longer plays on its own; every other sound goes to placeSound, the last one winning.
        foreach (var sound in GetComponents<UIPlaySoundDW>())
        {
            if ((removeSound == null) && (sound.trigger == UIPlaySoundDW.Trigger.OnClick))
            {
                sound.trigger = UIPlaySoundDW.Trigger.Custom;
                removeSound = sound;
            }
            else
            {
                placeSound = sound;
            }

        }
        defense_camera = Object.FindObjectOfType<DefenseCamera>();
        editor = Object.FindObjectOfType<DefenseEditor>();
        defenseWaves = Object.FindObjectOfType<DefenseWaves>();

        // Cards created by GarrisonUnitScroll get SetUnitID again right after they are
        // instantiated, which replaces this choice.
        SetUnitID(UserModel.Instance.GetTopUnits()[unitIndex]);
    }

    private void OnClick()
    {
        if (editor.Busy) return;

        if (defenseWaves.selected_wave < 0) return;

        // A wave always takes three copies of the chosen unit.
        int[] ids = new int[] { unitID, unitID, unitID };

        defenseWaves.SendSetWaveCommand(defenseWaves.selected_wave, ids);
    }

    private void OnPress(bool isDown)
    {
        unitSprite.color = (isDown) ? pressedColor : normalColor;
        spriteType.color = (isDown) ? pressedColor : normalColor;
        unitStats.SetEnabled(!isDown);
        // Multiplying the colour halves its alpha too, so alpha is set back to 1.
        labelName.color = (isDown) ? labelNameColor * 0.5f : labelNameColor;
        labelName.alpha = 1f;
    }

    void OnDragStart()
    {
        if (PlayerTownStructure.IsTutorial)
        {
            return;
        }

        // Camera input stays off from here until OnDragEnd.
        defense_camera.input_enabled = false;
        static_unitID = unitID;
    }

    void OnDragEnd()
    {
        if (PlayerTownStructure.IsTutorial)
        {
            return;
        }

        defense_camera.input_enabled = true;
    }

    void OnDragOut()
    {
        if (PlayerTownStructure.IsTutorial)
        {
            return;
        }

        if (UICamera.Raycast(UICamera.lastTouchPosition))
        {
            return;
        }

        if (editor.Busy)
        {
            return;
        }

        // fill drag ids
        defenseWaves.drag_ids = new int[] { static_unitID, static_unitID, static_unitID };
        defenseWaves.SetState(DefenseWaves.State.WaitDrop);
    }

    public void OnEnable()
    {
        // unitID stays 0 until SetUnitID runs, so enabling the card before that skips localizing.
        if (unitID > 0)
        {
            OnLocalize();
        }
    }

    public void OnLocalize()
    {
        // Example: unit 7 reads the key UNIT_CAPTION_7.
        string key = string.Format("UNIT_CAPTION_{0}", unitID);
        labelName.text = Localization.Get(key);
    }
}
