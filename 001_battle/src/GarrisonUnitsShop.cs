/*
 * Lists shop entries for picking a unit into the squad slot selected in GarrisonSquad. Entries are
 * built from ProjectSettingsDbUnits.sortedByTier each time the shop is enabled and destroyed when
 * it is disabled, so they reflect unlock and grade data as of that enable. A pick goes through
 * SelectedUnitID, which checks remaining morale before writing the unit into the squad.
 */
using UnityEngine;
using System.Collections.Generic;
using models.content;

public class GarrisonUnitsShop : MonoBehaviour
{
    public UIGrid unitGrid;
    public GarrisonUnitsShopUnit unitPrefab;
    public UIScrollView shopScrollView;

    [HideInInspector]
    public GarrisonSquad garrisonSquad;

    private List<GarrisonUnitsShopUnit> unitList;
    private UIPlaySoundDW placeSound;

    public bool IsShopEnabled
    {
        // True while GarrisonSquad.ShowUnitShop has hidden the disabled-shop sprite.
        get { return !garrisonSquad.unitShopDisabledSprite.gameObject.activeSelf; }
    }

    public int SelectedUnitID
    {
        get
        {
            // Returns 0 while no squad is linked.
            if (garrisonSquad == null)
                return 0;
            return garrisonSquad.CurrentUnitID;
        }
        set
        {
            int price = UnitModel.GetById(value).spawnPrice;
            // Example: total 10 and current 7 leave 3, so a unit priced 4 triggers the alert and
            // nothing changes.
            int moraleLeft = garrisonSquad.moraleTotal - garrisonSquad.moraleCurrent;
            if (moraleLeft < price)
            {
                PopupAlertSystem.thisStatic.ShowAlert(Localization.Get("NOT_ENOUGH_MORALE"));
            }
            else
            {
                placeSound.Play();
                // Writing CurrentUnitID fills the slot and hides the shop, which deactivates this
                // object.
                garrisonSquad.CurrentUnitID = value;
                garrisonSquad.squadHasChanged = true;
                foreach (GarrisonUnitsShopUnit unit in unitList)
                {
                    unit.RefreshStatus();
                }
            }
        }
    }

    public void RefreshUnitStatus()
    {
        foreach (GarrisonUnitsShopUnit unit in unitList)
        {
            unit.RefreshStatus();
        }
    }

    void Awake()
    {
        placeSound = GetComponent<UIPlaySoundDW>();
        // The template stays inactive so it never shows in the grid; clones start inactive too
        // until SetUnit decides their visibility.
        unitPrefab.gameObject.SetActive(false);
    }

    void OnEnable()
    {
        LoadShopUnits();
    }

    void OnDisable()
    {
        ClearShopUnits();
    }

    private void ScrollToLeft()
    {
        SpringPanel spring = UnityExtensions.GetOrAddComponent<SpringPanel>(shopScrollView);
        spring.target = new Vector3(-60f, 0f, 0f);
        spring.strength = 100f;
        spring.enabled = true;
    }

    private void LoadShopUnits()
    {
        // Created on first enable; later enables reuse the list emptied by ClearShopUnits.
        if (unitList == null)
            unitList = new List<GarrisonUnitsShopUnit>();

        ScrollToLeft();

        int entryIndex = 0;
        foreach (int unitId in ProjectSettingsDbUnits.sortedByTier)
        {
            GarrisonUnitsShopUnit entry = (GarrisonUnitsShopUnit)Instantiate(unitPrefab);
            entry.gameObject.SetActive(false);
            // Zero-padded indices let the alphabetic grid sort keep sortedByTier order: Entry 03
            // sorts before Entry 10.
            entry.name = string.Format("Entry {0}, id = {1}", (entryIndex++).ToString("D2"), unitId);
            entry.transform.parent = unitGrid.gameObject.transform;
            entry.transform.localScale = Vector3.one;

            GarrisonUnitsShopUnit shopUnit = entry.GetComponent<GarrisonUnitsShopUnit>();
            shopUnit.unitShop = this;
            shopUnit.SetUnit(unitId);
            unitList.Add(shopUnit);
        }

        unitGrid.sorting = UIGrid.Sorting.Alphabetic;
        unitGrid.repositionNow = true;
    }

    private void ClearShopUnits()
    {
        foreach (GarrisonUnitsShopUnit unit in unitList)
        {
            Destroy(unit.gameObject);
        }
        unitList.Clear();
    }
}
