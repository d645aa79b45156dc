/*
 * Shows one squad slot, holding either no unit (ID 0, morale cost 0) or a unit whose sprite, spawn
 * price, name and grade stars it displays. Clicks on an empty unlocked slot go to
 * GarrisonSquad.ToggleUnitShop, and the dismiss button empties the slot through
 * GarrisonSquad.SetUnit so morale and slot sprites are recomputed.
 */
using UnityEngine;
using models.content;
using models.user;

public class GarrisonSquadUnit : MonoBehaviour
{
    public UISprite unitSprite;
    public UISprite slotBackground;
    public UISprite slotSelectedSprite;
    public UILabel unitName;
    public UILabel unitPrice;
    public UIButton buttonDismiss;
    public GameObject overlayTop;
    public GameObject overlayBottom;
    public GameObject starsObject;
    public GameObject[] stars;

    [HideInInspector]
    public int unitIndex;
    [HideInInspector]
    public GarrisonSquad garrisonSquad;
    [HideInInspector]
    public int moraleCost;
    [HideInInspector]
    public int unitID;

    private bool isLocked;
    private UIEventListener dismissButtonEventListener;

    public void SetUnit(int? _unitID)
    {
        // A null ID is treated like 0, an empty slot.
        unitID = _unitID.HasValue ? _unitID.Value : 0;
        if (unitID == 0)
        {
            unitSprite.spriteName = "no_unit";
            // When reached through GarrisonSquad.SetUnit, RefreshUnitSprites runs afterwards and
            // replaces this background for empty slots.
            slotBackground.spriteName = isLocked ? "garrison_unitSlot_locked" : "garrison_unitSlot_empty";
            unitPrice.text = string.Empty;
            moraleCost = 0;
            overlayTop.SetActive(false);
            overlayBottom.SetActive(false);
            buttonDismiss.gameObject.SetActive(false);
            starsObject.SetActive(false);
        }
        else
        {
            unitSprite.spriteName = ProjectSettingsDbUnits.sprites[unitID];
            slotBackground.spriteName = "garrison_towerSlot";
            // This cost is what GarrisonSquad.RefreshMorale sums.
            moraleCost = UnitModel.GetById(unitID).spawnPrice;
            unitPrice.text = moraleCost.ToString();
            overlayTop.SetActive(true);
            overlayBottom.SetActive(true);
            buttonDismiss.gameObject.SetActive(true);
            var unitSlot = UserModel.Instance.GetUnitById(unitID);
            for (int i = 0; i < stars.Length; i++)
            {
                // Stars light up to the player's grade for this unit: grade 2 with three stars
                // shows the first two.
                stars[i].SetActive(unitSlot.grade > i);
            }
            starsObject.SetActive(true);
            OnLocalize();
        }
    }

    public void SetLocked(bool locked)
    {
        isLocked = locked;
    }

    public void Dismiss()
    {
        if (unitID == 0)
            return;
        // Routed through the squad so morale and slot locks are recomputed, not just this slot.
        garrisonSquad.SetUnit(unitIndex, 0);
        garrisonSquad.squadHasChanged = true;
    }

    void Awake()
    {
        dismissButtonEventListener = UnityExtensions.GetOrAddComponent<UIEventListener>(buttonDismiss.gameObject);
        dismissButtonEventListener.onClick += DismissUnit;
    }

    void OnClick()
    {
        // Filled slots and locked empty slots ignore clicks.
        if (unitID > 0 || isLocked)
            return;
        garrisonSquad.ToggleUnitShop(unitIndex);
    }

    private void DismissUnit(GameObject owner)
    {
        Dismiss();
    }

    public void OnEnable()
    {
        OnLocalize();
    }

    public void OnLocalize()
    {
        if (unitID < 1)
            return;
        string key = string.Format("UNIT_CAPTION_{0}", unitID);
        unitName.text = Localization.Get(key);
    }
}
