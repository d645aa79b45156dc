/*
 * Runs one garrison squad panel: a row of GarrisonSquadUnit slots whose summed morale costs must
 * stay within the total set by the squad's grade, plus a GarrisonUnitsShop for filling one empty
 * slot. A slot click calls ToggleUnitShop, which records currentUnitIndex and shows the shop. A
 * shop pick writes CurrentUnitID, which fills that slot, recomputes morale and slot sprites, and
 * hides the shop. currentUnitIndex of -1 means no slot is being filled, and squadHasChanged, set
 * by the slot and shop classes, gates SaveSquad's server command.
 */
using UnityEngine;
using System.Collections.Generic;
using models.content;

public class GarrisonSquad : MonoBehaviour
{
    public UILabel squadLabel;
    public UILabel gradeLabel;
    public UILabel moraleLabel;
    public UISlider moraleSlider;
    public UISprite moraleSliderForeground;
    public UILabel delayLabel;
    public UIGrid unitGrid;
    public UIButton upgradeWaveButton;
    public GarrisonUnitsShop unitShop;
    public UISprite unitShopBackgroundSprite;
    public UISprite unitShopDisabledSprite;
    public UIGrid disabledShopUnitGrid;

    [HideInInspector]
    public List<GarrisonSquadUnit> unitList;
    [HideInInspector]
    public int squadIndex;
    [HideInInspector]
    public UIGrid squadGrid;
    [HideInInspector]
    public GarrisonUnitsWindow garrisonUnitsWindow;
    [HideInInspector]
    public int moraleTotal;
    [HideInInspector]
    public int moraleCurrent;
    [HideInInspector]
    public int currentUnitIndex;
    [HideInInspector]
    public bool squadHasChanged;

    private int grade;
    private UIEventListener buttonEventListener;
    private UIPlaySoundDW clickSound;

    public bool IsShopOpen
    {
        get { return unitShop.gameObject.activeSelf; }
    }

    public int CurrentUnitID
    {
        get
        {
            // -1 means no slot is selected, reported as unit ID 0, the same value an empty slot
            // holds.
            if (currentUnitIndex < 0)
                return 0;
            return unitList[currentUnitIndex].unitID;
        }
        set
        {
            // Fills the selected slot before HideUnitShop resets currentUnitIndex to -1.
            SetUnit(currentUnitIndex, value);
            HideUnitShop();
        }
    }

    public void SetUnit(int unitIndex, int? unitID)
    {
        // Clearing the selection first means RefreshUnitSprites highlights no slot; RefreshMorale
        // must run before it because slot locking reads moraleCurrent.
        currentUnitIndex = -1;
        unitList[unitIndex].SetUnit(unitID);
        RefreshMorale();
        RefreshUnitSprites();
    }

    public void SetGrade(int _grade)
    {
        // Grade is capped at the number of morale entries but not raised from below, so callers
        // must pass at least 1 for grade - 1 to index the list; with three entries, SetGrade(5)
        // gives grade 3 and moraleTotal = moralePerGrade[2].
        int maxGrade = WavesModel.Instance.moralePerGrade.Count;
        grade = Mathf.Min(maxGrade, _grade);
        gradeLabel.text = Localization.Get("LEVEL") + " " + grade;
        moraleTotal = WavesModel.Instance.moralePerGrade[grade - 1];
        // At the top grade the upgrade button is scaled to zero, hiding it without deactivating
        // it.
        upgradeWaveButton.transform.localScale = grade >= maxGrade ? Vector3.zero : Vector3.one;
        RefreshMorale();
        RefreshUnitSprites();
        OnLocalize();
    }

    public void SaveSquad()
    {
        if (!squadHasChanged)
            return;

        // Empty slots (ID 0) are dropped, so slots [5, 0, 7] in squad index 0 send squad 1 with
        // IDs [5, 7].
        List<int> unitIds = new List<int>();
        foreach (GarrisonSquadUnit unit in unitList)
        {
            if (unit.unitID != 0)
                unitIds.Add(unit.unitID);
        }

        UnitsSetCommand command = new UnitsSetCommand(squadIndex + 1, unitIds);
        command.Run(
            new CommandBase<UnitsSetResult>.CheckCallback(() => true),
            new CommandBase<UnitsSetResult>.SuccessCallback((UnitsSetResult result) => { }),
            new CommandBase<UnitsSetResult>.ErrorCallback((RestError error) => { error.Show(); }));
    }

    public void ToggleUnitShop(int unitIndex)
    {
        // Clicking the slot already being filled closes the shop; another slot opens it only while
        // morale is below the total.
        if (unitIndex == currentUnitIndex)
        {
            HideUnitShop();
            clickSound.Play();
        }
        else if (moraleCurrent < moraleTotal)
        {
            currentUnitIndex = unitIndex;
            ShowUnitShop();
            clickSound.Play();
        }
        else
        {
            PopupAlertSystem.thisStatic.ShowAlert("Squad morale is full.");
        }
        RefreshUnitSprites();
    }

    public void HideShop()
    {
        // Returns early when the shop is already hidden, leaving scroll and squad visibility
        // untouched.
        if (!unitShop.gameObject.activeSelf)
            return;
        HideUnitShop();
    }

    void Awake()
    {
        clickSound = GetComponent<UIPlaySoundDW>();
        unitShop.garrisonSquad = this;
        currentUnitIndex = -1;
        buttonEventListener = UnityExtensions.GetOrAddComponent<UIEventListener>(upgradeWaveButton.gameObject);
        buttonEventListener.onClick += ShowUpgradeSquadWindow;
    }

    private void ShowUpgradeSquadWindow(GameObject owner)
    {
        garrisonUnitsWindow.scrollToLeft = false;
        PlayerTownStructure.thisStatic.squadUpgrade.SetSquadIndex(squadIndex);
        FindObjectOfType<WindowsPanel>().Activate(PlayerTownStructure.thisStatic.squadUpgrade.GetComponent<Window>(), null);
    }

    private void ShowUnitShop()
    {
        // When switching between slots the shop stays active, so its OnEnable rebuild does not run
        // and the entries are only refreshed.
        if (unitShop.gameObject.activeSelf)
            unitShop.RefreshUnitStatus();
        else
            unitShop.gameObject.SetActive(true);

        garrisonUnitsWindow.DisableScroll();
        // While choosing, other squads are hidden, scrolling is off and dismiss buttons lose their
        // colliders, so no unit can be removed mid-choice.
        garrisonUnitsWindow.HideSquads(squadIndex);
        upgradeWaveButton.isEnabled = false;
        unitShopBackgroundSprite.gameObject.SetActive(true);
        unitShopDisabledSprite.gameObject.SetActive(false);
        foreach (GarrisonSquadUnit unit in unitList)
        {
            unit.buttonDismiss.GetComponent<BoxCollider>().enabled = false;
        }
    }

    private void HideUnitShop()
    {
        // Restores everything ShowUnitShop changed; deactivating the shop destroys its entries
        // through its OnDisable.
        currentUnitIndex = -1;
        unitShop.gameObject.SetActive(false);
        garrisonUnitsWindow.EnableScroll();
        garrisonUnitsWindow.ShowSquads();
        upgradeWaveButton.isEnabled = true;
        unitShopBackgroundSprite.gameObject.SetActive(false);
        unitShopDisabledSprite.gameObject.SetActive(true);
        foreach (GarrisonSquadUnit unit in unitList)
        {
            unit.buttonDismiss.GetComponent<BoxCollider>().enabled = true;
        }
    }

    /// <summary>
    /// Открытым остаётся только первый пустой слот, остальные пустые слоты блокируются
    /// </summary>
    private void RefreshUnitSprites()
    {
        // With full morale every empty slot locks from the start; otherwise the first empty slot
        // stays open and flips the flag so later ones lock. Example: IDs [5, 0, 0] at 3/10 morale
        // open the middle slot and lock the last. SetLocked only affects the slot's later clicks
        // and its next SetUnit.
        bool lockEmptySlots = moraleCurrent >= moraleTotal;
        foreach (GarrisonSquadUnit unit in unitList)
        {
            if (unit.unitID > 0)
            {
                unit.slotSelectedSprite.gameObject.SetActive(false);
            }
            else if (unit.unitID == 0)
            {
                if (lockEmptySlots)
                {
                    unit.slotBackground.spriteName = "garrison_unitSlot_disabled";
                    unit.slotSelectedSprite.gameObject.SetActive(false);
                    unit.SetLocked(true);
                }
                else
                {
                    unit.slotBackground.spriteName = "garrison_unitSlot_empty";
                    unit.slotSelectedSprite.gameObject.SetActive(unit.unitIndex == currentUnitIndex);
                    unit.SetLocked(false);
                    lockEmptySlots = true;
                }
            }
        }
    }

    private void RefreshMorale()
    {
        // Recomputed from each slot's moraleCost: costs 3 and 4 with total 10 read 7/10 and a
        // slider of 0.7, which keeps the tiled foreground; only a full bar switches it to sliced.
        moraleCurrent = 0;
        for (int i = 0; i < unitList.Count; i++)
        {
            moraleCurrent += unitList[i].moraleCost;
        }
        moraleLabel.text = string.Format("{0}/{1}", moraleCurrent, moraleTotal);
        moraleSlider.value = 1f * moraleCurrent / moraleTotal;
        moraleSliderForeground.type = moraleSlider.value == 1f ? UIBasicSprite.Type.Sliced : UIBasicSprite.Type.Tiled;
    }

    void OnEnable()
    {
        OnLocalize();
    }

    public void OnLocalize()
    {
        // Replaces the label text SetGrade set, using the TROOP_LVL format with the current grade.
        gradeLabel.text = string.Format(Localization.Get("TROOP_LVL"), grade);
        squadLabel.text = string.Format(Localization.Get("TROOP_N"), squadIndex + 1);
    }
}
