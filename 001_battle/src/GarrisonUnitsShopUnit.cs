/*
 * Shows one unit entry in the shop: locked units appear with a lock icon and no price, stars or
 * type, except embassy units, which are hidden outright, while unlocked units show their spawn
 * price. RefreshStatus lights stars from the player's grade for the unit and greys the sprite for
 * the selected unit or a locked one; clicks on unlocked entries go to
 * GarrisonUnitsShop.SelectedUnitID.
 */
using UnityEngine;
using System.Collections.Generic;
using models.content;
using models.content.building;
using models.user;

public class GarrisonUnitsShopUnit : MonoBehaviour
{
    public UILabel labelName;
    public UISprite spriteLock;
    public UISprite spriteType;
    public UILabel labelMorale;
    public GameObject overlayTop;
    public GameObject overlayBottom;
    public GameObject starsObject;
    public GameObject[] stars;

    [HideInInspector]
    public int id;
    [HideInInspector]
    public GarrisonUnitsShop unitShop;

    private UISprite unitSprite;
    private bool isUnitLocked;
    private Color normalColor = new Color(1f, 1f, 1f, 1f);
    private Color selectedColor = new Color(0.5f, 0.5f, 0.5f, 1f);

    public void SetUnit(int id)
    {
        this.id = id;
        // The sprite is fetched once, on the first SetUnit.
        if (unitSprite == null)
            unitSprite = GetComponent<UISprite>();

        unitSprite.spriteName = ProjectSettingsDbUnits.sprites[id];
        spriteType.spriteName = ProjectSettingsDbUnits.spritesTypes[id];

        HashSet<int> unlockedUnits = UserModel.Instance.GetUnlockedUnits();
        isUnitLocked = !unlockedUnits.Contains(id);
        if (isUnitLocked)
        {
            BuildingModel building = BuildingModel.GetByUnitId(id);
            // Locked units whose building is an embassy are not listed at all.
            bool isEmbassyUnit = BuildingModel.embassies.Contains(building.buildingId);
            if (isEmbassyUnit)
            {
                gameObject.SetActive(false);
            }
            else
            {
                gameObject.SetActive(true);
                overlayTop.SetActive(false);
                overlayBottom.SetActive(false);
                spriteLock.gameObject.SetActive(true);
                spriteType.gameObject.SetActive(false);
                starsObject.SetActive(false);
            }
        }
        else
        {
            gameObject.SetActive(true);
            overlayTop.SetActive(true);
            overlayBottom.SetActive(true);
            labelMorale.text = UnitModel.GetById(id).spawnPrice.ToString();
            spriteLock.gameObject.SetActive(false);
            spriteType.gameObject.SetActive(true);
            starsObject.SetActive(true);
        }

        OnLocalize();
        RefreshStatus();
    }

    public void RefreshStatus()
    {
        var unitSlot = UserModel.Instance.GetUnitById(id);
        for (int i = 0; i < stars.Length; i++)
        {
            stars[i].SetActive(unitSlot.grade > i);
        }
        // The same grey tint marks both the unit already selected and any locked unit.
        unitSprite.color = id == unitShop.SelectedUnitID || isUnitLocked ? selectedColor : normalColor;
    }

    void OnClick()
    {
        // Locked entries ignore clicks; unlocked ones still face the morale check in the shop's
        // setter.
        if (isUnitLocked)
            return;
        unitShop.SelectedUnitID = id;
    }

    public void OnEnable()
    {
        OnLocalize();
    }

    public void OnLocalize()
    {
        // IDs below 1 have no caption key, so the label is left as is.
        if (id < 1)
            return;
        string key = string.Format("UNIT_CAPTION_{0}", id);
        labelName.text = Localization.Get(key);
    }
}
