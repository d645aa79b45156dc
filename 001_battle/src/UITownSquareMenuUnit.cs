/*
 * Represents one tile in the town's unit picker. SetUnitID binds the tile to a unit, sets its
 * sprites from ProjectSettingsDbUnits and draws the lock, cost and grade stars from the user's
 * unlocked units. A click toggles the unit in the battle selection kept by PlayerTownStructure.
 * When that succeeds, it grey-tints a selected tile, plays the matching sound, and refreshes the
 * campaign and siege cost buttons.
 */
using models.content.building;
using models.user;
using models.user.building;
using UnityEngine;

public class UITownSquareMenuUnit : MonoBehaviour
{
	public UISprite spriteType;
	public UISprite spriteLock;
	public GameObject unitCost;
	public GameObject overlay;
	public UILabel labelName;
	public UILabel labelGold;
	public UILabel labelFood;
	public GameObject starsObject;
	public GameObject[] stars;

	private int unitID;
	private UIPlaySoundDW placeSound;
	private UIPlaySoundDW removeSound;
	private Color normalColor = new Color(1, 1, 1, 1);
	private Color selectedColor = new Color(0.5f, 0.5f, 0.5f, 1);

	public void SetUnitID(int _unitID)
	{
		unitID = _unitID;
		GetComponent<UISprite>().spriteName = ProjectSettingsDbUnits.sprites[unitID];
		spriteType.spriteName = ProjectSettingsDbUnits.spritesTypes[unitID];
		RefreshStatus();
		OnLocalize();
	}

	public void RefreshStatus()
	{
		var unlockedUnits = UserModel.Instance.GetUnlockedUnits();
		if (!unlockedUnits.Contains(unitID))
		{
			var buildingModel = BuildingModel.GetByUnitId(unitID);
			// A locked unit whose building is an embassy hides the whole tile; other locked units
			// stay visible with a lock and a grey tint.
			var isEmbassy = BuildingModel.embassies.Contains(buildingModel.buildingId);

			if (isEmbassy)
			{
				gameObject.SetActive(false);
			}
			else
			{
				unitCost.SetActive(false);
				overlay.SetActive(false);
				spriteLock.gameObject.SetActive(true);
				GetComponent<UISprite>().color = selectedColor;
			}

			starsObject.SetActive(false);
		}
		else
		{
			// Reactivates a tile that was hidden earlier as a locked embassy unit.
			gameObject.SetActive(true);
			unitCost.SetActive(true);
			overlay.SetActive(true);
			spriteLock.gameObject.SetActive(false);

			labelGold.text = PlayerTownStructure.GetUnitCostGold(unitID).ToString();
			labelFood.text = PlayerTownStructure.GetUnitCostFood(unitID).ToString();

			GetComponent<UISprite>().color = PlayerTownStructure.thisStatic.IsUnitSelectedForBattle(unitID) ? selectedColor : normalColor;

			var unitSlot = UserModel.Instance.GetUnitById(unitID);
			for (var i = 0; i < stars.Length; i++)
			{
				// Shows one star per grade: grade 2 turns on stars[0] and stars[1].
				stars[i].SetActive(unitSlot.grade > i);
			}
			starsObject.SetActive(true);
		}

	}

	private void Awake()
	{
		var components = GetComponents<UIPlaySoundDW>();
		foreach (var component in components)
		{
			// The first OnRelease sound becomes removeSound and is switched to Custom, so it plays
			// only when called; every other sound component is assigned to placeSound, and the
			// last one wins.
			if (removeSound == null && component.trigger == UIPlaySoundDW.Trigger.OnRelease)
			{
				component.trigger = UIPlaySoundDW.Trigger.Custom;
				removeSound = component;
			}
			else
			{
				placeSound = component;
			}
		}
	}

	private void OnClick()
	{
		ToggleUnit();
	}

	private void ToggleUnit()
	{
		var selected = PlayerTownStructure.thisStatic.IsUnitSelectedForBattle(unitID);

		if (selected)
		{
			// The tint and sound change only when the add or remove succeeds.
			if (PlayerTownStructure.thisStatic.RemoveBattleUnit(unitID))
			{
				GetComponent<UISprite>().color = normalColor;
				removeSound.Play();
			}
		}
		else
		{
			if (PlayerTownStructure.thisStatic.AddBattleUnit(unitID))
			{
				GetComponent<UISprite>().color = selectedColor;
				placeSound.Play();
			}
		}

		// Обновляем эффект кнопки.
		PlayerTownStructure.thisStatic.campaignButton.RefreshCost();
		PlayerTownStructure.thisStatic.siegeButton.RefreshCost();
	}

	public void OnEnable()
	{
		// A unitID of 0 means the tile has not been bound yet; SetUnitID localizes on its own.
		if (unitID > 0)
		{
			OnLocalize();
		}
	}

	public void OnLocalize()
	{
		var key = $"UNIT_CAPTION_{unitID}";
		labelName.text = Localization.Get(key);
	}
}
