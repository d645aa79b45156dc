/*
 * Shows one row of an upgrade list as a building, a unit or a spell, depending on which of three
 * child objects a Set call turns on. The active child then decides what id, Refresh and OnLocalize
 * work on. Each Set method stores its own id, puts -1 in the other two and fills the visuals. It
 * also shows a "new" badge when the id is in the matching AvailableUpgradesChecker array, then
 * relabels the row. Refresh reloads the user's slot and hides the whole row once the item is at
 * its maximum grade or level. A click on the row or on the bound button clears the badge and opens
 * the matching info window of PlayerTownStructure.
 */
using models.user;
using models.user.building;
using models.user.spell;
using UnityEngine;

public class AvailableUpgradeListWindowEntry : MonoBehaviour
{
	public GameObject objectBuilding;

	public UILabel labelBuilding;

	public UISprite newBuildingUpgradeBadge;

	public UISprite newUnitUpgradeBadge;

	public UISprite newSpellUpgradeBadge;

	public UITexture textureBuilding;

	public UIButton buttonBuildingUpgrade;

	public UILabel labelBuildingUpgrade;

	public GameObject objectUnit;

	public UILabel labelUnit;

	public UISprite spriteUnit;

	public UISprite spriteUnitType;

	public UILabel unitLevelLabel;

	public UIUnitStats unitStats;

	public UIButton buttonUnitUpgrade;

	public GameObject objectSpell;

	public UILabel labelSpell;

	public UISprite spriteSpell;

	public GameObject[] spellStars;

	public UIButton buttonSpellUpgrade;

	private int buildingID;

	private int buildingGrade;

	private int unitID;

	private int spellID;

	/// <summary>
	/// Checks building, then unit, then spell, and returns the id of the first active kind; it
	/// returns 0 when none of the three objects is active.
	/// </summary>
	public int id
	{
		get
		{
			if (objectBuilding.gameObject.activeSelf)
			{
				return buildingID;
			}
			if (objectUnit.gameObject.activeSelf)
			{
				return unitID;
			}
			if (objectSpell.gameObject.activeSelf)
			{
				return spellID;
			}
			return 0;
		}
	}

	public void SetBuilding(int buildingID, int buildingGrade, Texture2D texture)
	{
		objectBuilding.SetActive(true);
		this.buildingID = buildingID;
		unitID = -1;
		spellID = -1;
		this.buildingGrade = buildingGrade;
		// Alpha starts at 0, so the tween fades the new texture in to full opacity over 0.4
		// seconds.
		textureBuilding.alpha = 0f;
		textureBuilding.mainTexture = texture;
		TweenAlpha.Begin(textureBuilding.cachedGameObject, 0.4f, 1f);
		// Array.IndexOf returns -1 for an absent id, so the badge shows only for buildings listed
		// as having an available upgrade.
		newBuildingUpgradeBadge.gameObject.SetActive(System.Array.IndexOf(AvailableUpgradesChecker.thisStatic.AvailableUpgradesBuildings, buildingID) >= 0);
		// The labels depend on the buildingGrade stored above, and Refresh may then hide the row
		// if the building is already at maximum grade.
		OnLocalize();
		Refresh();
	}

	public void SetUnit(int unitID)
	{
		objectUnit.SetActive(true);
		buildingID = -1;
		this.unitID = unitID;
		spellID = -1;
		UnitSlot unitById = UserModel.Instance.GetUnitById(unitID);
		// Towers pass only health and attack grades to the stats widget; other units also pass
		// speed.
		bool flag = models.content.UnitType.Tower == models.content.UnitModel.idToType[unitID];
		unitLevelLabel.text = unitById.CurrentLevel.ToString();
		if (flag)
		{
			unitStats.SetStats(unitById.healthGrade, unitById.attackGrade);
		}
		else
		{
			unitStats.SetStats(unitById.healthGrade, unitById.attackGrade, unitById.speedGrade);
		}
		spriteUnit.spriteName = ProjectSettingsDbUnits.sprites[unitID];
		spriteUnitType.spriteName = ProjectSettingsDbUnits.spritesTypes[unitID];
		// A unit shows the badge when its id is in either the unit list or the tower list.
		newUnitUpgradeBadge.gameObject.SetActive(System.Array.IndexOf(AvailableUpgradesChecker.thisStatic.AvailableUpgradesUnits, unitID) >= 0 || System.Array.IndexOf(AvailableUpgradesChecker.thisStatic.AvailableUpgradesTowers, unitID) >= 0);
		OnLocalize();
	}

	public void SetSpell(int spellID, int spellGrade)
	{
		objectSpell.SetActive(true);
		buildingID = -1;
		unitID = -1;
		this.spellID = spellID;
		spriteSpell.spriteName = ProjectSettingsDbSpells.spriteSquare[spellID];
		// Stars light up cumulatively: grade 2 shows the first two, grade 0 shows none, and any
		// grade above 3 still shows all three.
		spellStars[0].SetActive(spellGrade > 0);
		spellStars[1].SetActive(spellGrade > 1);
		spellStars[2].SetActive(spellGrade > 2);
		newSpellUpgradeBadge.gameObject.SetActive(System.Array.IndexOf(AvailableUpgradesChecker.thisStatic.AvailableUpgradesSpells, spellID) >= 0);
		OnLocalize();
	}

	public void Refresh()
	{
		if (objectBuilding.activeSelf)
		{
			models.user.building.BuildingSlot buildingWithId = UserModel.Instance.GetBuildingWithId(buildingID);
			// The row is hidden rather than removed, so a maxed building drops out of view but
			// keeps its object.
			base.gameObject.SetActive(!buildingWithId.IsMaximumGrade);
		}
		else if (objectUnit.activeSelf)
		{
			UnitSlot unitById = UserModel.Instance.GetUnitById(unitID);
			// Calling SetUnit again re-reads level, stats and badge from current user data before
			// the visibility check.
			SetUnit(unitID);
			base.gameObject.SetActive(!unitById.IsMaxLevel);
		}
		else if (objectSpell.activeSelf)
		{
			SpellSlotModel spellById = UserModel.Instance.GetSpellById(spellID);
			// The spell grade comes from the fresh slot, so the stars match current data.
			SetSpell(spellID, spellById.grade);
			base.gameObject.SetActive(!spellById.IsMaxGrade);
		}
	}

	private void OnEnable()
	{
		OnLocalize();
		// EventDelegate.Set replaces the button's onClick list, and OnDisable removes the same
		// handler, so repeated enables do not stack handlers; each button is optional.
		if (null != buttonBuildingUpgrade)
		{
			EventDelegate.Set(buttonBuildingUpgrade.onClick, OnBuildingInfoButtonClick);
		}
		if (null != buttonUnitUpgrade)
		{
			EventDelegate.Set(buttonUnitUpgrade.onClick, OnUnitInfoButtonClick);
		}
		if (null != buttonSpellUpgrade)
		{
			EventDelegate.Set(buttonSpellUpgrade.onClick, OnSpellInfoButtonClick);
		}
	}

	private void OnDisable()
	{
		if (null != buttonBuildingUpgrade)
		{
			EventDelegate.Remove(buttonBuildingUpgrade.onClick, OnBuildingInfoButtonClick);
		}
		if (null != buttonUnitUpgrade)
		{
			EventDelegate.Remove(buttonUnitUpgrade.onClick, OnUnitInfoButtonClick);
		}
		if (null != buttonSpellUpgrade)
		{
			EventDelegate.Remove(buttonSpellUpgrade.onClick, OnSpellInfoButtonClick);
		}
	}

	private void OnClick()
	{
		// The ids of the kinds not set hold -1 and fail the > 0 test, so the click opens the info
		// window of the kind last set; an id of 0 opens nothing.
		if (buildingID > 0)
		{
			OnBuildingInfoButtonClick();
		}
		else if (unitID > 0)
		{
			OnUnitInfoButtonClick();
		}
		else if (spellID > 0)
		{
			OnSpellInfoButtonClick();
		}
	}

	private void OnBuildingInfoButtonClick()
	{
		newBuildingUpgradeBadge.gameObject.SetActive(false);
		PlayerTownStructure.thisStatic.buildingInfo.Set(buildingID);
		// The town map scrolls to the building before its info window opens.
		UITownMapBuildings.thisStatic.GetBuilding(buildingID).Scroll();
		PlayerTownStructure.thisStatic.buildingInfo.OpenWindow();
	}

	private void OnUnitInfoButtonClick()
	{
		newUnitUpgradeBadge.gameObject.SetActive(false);
		PlayerTownStructure.thisStatic.unitInfo.Set(unitID);
		PlayerTownStructure.thisStatic.unitInfo.OpenWindow();
	}

	private void OnSpellInfoButtonClick()
	{
		newSpellUpgradeBadge.gameObject.SetActive(false);
		PlayerTownStructure.thisStatic.spellInfo.Set(spellID);
		PlayerTownStructure.thisStatic.spellInfo.OpenWindow();
	}

	private void OnLocalize()
	{
		if (objectBuilding.activeSelf)
		{
			string text = $"BUILDING_CAPTION_{ProjectSettingsDbBuildings.GetTypeString(buildingID).ToUpper()}_FULL";
			// Grade 1 labels the button BUILD and shows only the name. Higher grades show UPGRADE
			// and format the name, a line break and the grade into the info caption, for example
			// the name with grade 3.
			if (buildingGrade == 1)
			{
				labelBuildingUpgrade.text = Localization.Get("BUILD");
				labelBuilding.text = Localization.Get(text);
			}
			else
			{
				labelBuildingUpgrade.text = Localization.Get("UPGRADE");
				labelBuilding.text = string.Format(Localization.Get("WINDOW_CAPTION_BUILDING_INFO"), Localization.Get(text) + "\n", buildingGrade);
			}
		}
		else if (objectUnit.activeSelf)
		{
			string text = string.Format("UNIT_CAPTION_{0}", unitID);
			labelUnit.text = Localization.Get(text);
		}
		else if (objectSpell.activeSelf)
		{
			// The spell id is cast to SpellName, and the upper-cased enum name forms the
			// localization key.
			string arg = ((models.content.SpellName)spellID).ToString().ToUpper();
			string text = $"SPELL_CAPTION_{arg}";
			labelSpell.text = Localization.Get(text);
		}
	}
}
