/*
 * Shows one entry in the tower shop list. Refresh fills in the tower's sprite, stone and wood
 * cost, grade stars and selection highlight. The entry counts as locked unless the building with
 * ID 10 lists this unit as unlocked. Clicking an unlocked entry asks the towers window to put this
 * tower into the selected player slot.
 */
using System;
using models.user;
using models.user.building;
using UnityEngine;

public class UITownGarrisonTowerShop : MonoBehaviour
{
	[HideInInspector]
	public int towerIndex;
	
	[HideInInspector]
	public UITownGarrisonTowersWindow garrisonTowersWindow;
	
	[HideInInspector]
	public int towerID;
	
	private bool isLocked;
	
	private readonly int[] towerIDs = new int[]
	{
		0,
		19,
		13,
		16
	};
	
	public UISprite towerSprite;
	
	public UISprite towerSlotSprite;
	
	public UISprite towerSelectedSprite;
	
	public UISprite lockSprite;
	
	public UILabel labelCaption;
	
	public GameObject objectTowerCost;
	
	public UISprite bottomOverlaySprite;
	
	public UILabel labelStoneCostTower;
	
	public UILabel labelWoodCostTower;
	
	public GameObject starsObject;
	
	public GameObject[] stars;
	
	public void SetTower(int _towerID)
	{
		this.towerID = _towerID;
		this.Refresh();
	}
	
	public void Refresh()
	{
		// An ID below 1 hides the sprite and stars, and OnLocalize then clears the caption.
		if (this.towerID < 1)
		{
			this.towerSprite.gameObject.SetActive(false);
			starsObject.SetActive(false);
		}
		else
		{
			this.towerSprite.spriteName = ProjectSettingsDbUnits.sprites[this.towerID];
			
			var stoneCost = PlayerTownStructure.GetTowerCostStone(towerID, -1);
			var woodCost = PlayerTownStructure.GetTowerCostWood(towerID, -1);
			this.labelStoneCostTower.text = stoneCost.ToString();
			this.labelWoodCostTower.text = woodCost.ToString();
			
			models.user.building.UnitSlot towerProperties = UserModel.Instance.GetUnitById(this.towerID);
			for (int i = 0; i < this.stars.Length; i++)
			{
				this.stars[i].SetActive((towerProperties.grade > i));
			}
			
			// Highlighted when the selected player slot already holds this tower.
			this.towerSelectedSprite.enabled = (this.garrisonTowersWindow.CurrentTowerID == this.towerID);
			
			this.isLocked = !this.IsTowerUnlocked(this.towerID);
			
			this.starsObject.SetActive(!isLocked);
			this.lockSprite.gameObject.SetActive(isLocked);
			this.bottomOverlaySprite.enabled = !isLocked;
			
			// The cost block is hidden for a locked tower only if it is currently shown; an
			// unlocked tower leaves an active block active.
			if (this.objectTowerCost.gameObject.activeSelf)
			{
				this.objectTowerCost.SetActive(!isLocked);
			}
		}
		this.OnLocalize();
	}
	
	private void OnClick()
	{
		this.SelectTower();
	}
	
	private bool IsTowerUnlocked(int towerID)
	{
		int castleID = 10;
		BuildingSlot castleSlot = UserModel.Instance.GetBuildingWithId(castleID);
		var unlockedUnits = castleSlot.GetUnlockedUnits();
		return unlockedUnits.Contains(towerID);
	}
	
	private void SelectTower()
	{
		// isLocked is set only in Refresh, so an entry that has not been refreshed accepts clicks.
		if (this.isLocked)
		{
			return;
		}
		this.garrisonTowersWindow.SetCurrentTower(this.towerID);
	}
	
	public void OnEnable()
	{
		this.OnLocalize();
	}
	
	public void OnLocalize()
	{
		if (this.towerID < 1)
		{
			this.labelCaption.text = string.Empty;
		}
		else
		{
			string key = string.Format("UNIT_CAPTION_{0}", this.towerID);
			this.labelCaption.text = Localization.Get(key);
		}
	}
}
