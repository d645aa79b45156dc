/*
 * Runs the garrison towers screen: three player tower slots, one minimap sprite per slot, and the
 * shop entries. The selected slot index is the shared state, and -1 means none. Setting
 * CurrentTowerIndex redraws slot highlights, the minimap and the shop together. LoadTowers
 * rebuilds the slots from the user's defense towers, capped by the grade of the building with ID
 * 11. Slots and shop entries call back here to select, fill and build.
 */
using System.Collections.Generic;
using models.user;
using models.user.building;
using models.user.defense;
using UnityEngine;

public class UITownGarrisonTowersWindow : MonoBehaviour
{
	public UITownGarrisonTowerPlayer[] towerArrayPlayer;
	
	public UISprite[] towerArrayMinimap;
	
	public UITownGarrisonTowerShop[] towerArrayShop;
	
	public GameObject towerShop;
	
	public UISprite towerShopBackgroundSprite;
	
	public UISprite towerShopDisabledSprite;
	
	public UILabel descriptionLabel;
	
	public UIWidget cancelSelectionWidget;
	
	/// <summary>
	/// Index into towerArrayPlayer, or -1 for no selection.
	/// </summary>
	private int currentTowerIndex;
	
	private UIEventListener cancelSelectionWidgetListener;
	
	private UIPlaySoundDW clickSound;
	
	public int CurrentTowerIndex
	{
		get
		{
			return this.currentTowerIndex;
		}
		set
		{
			// The click sound plays only when the selection actually changes.
			if (this.currentTowerIndex != value)
			{
				this.clickSound.Play();
			}
			this.currentTowerIndex = value;
			this.RefreshPlayerTowerSelection();
			this.RefreshMinimap();
			this.RefreshShop();
		}
	}
	
	public bool IsCurrentTowerBuilt
	{
		get
		{
			// Indexes the slot array directly, so callers should only read it while a slot is
			// selected.
			return this.towerArrayPlayer[this.currentTowerIndex].IsBuilt;
		}
	}
	
	public int CurrentTowerID
	{
		get
		{
			if (this.currentTowerIndex < 0)
			{
				return 0;
			}
			return this.towerArrayPlayer[this.currentTowerIndex].towerID;
		}
	}
	
	public int PlayerTowerCount
	{
		get
		{
			// Counts every slot with a tower ID, including towers chosen but not yet built.
			int towerCount = 0;
			foreach (UITownGarrisonTowerPlayer towerPlayer in this.towerArrayPlayer)
			{
				if (towerPlayer.towerID > 0)
				{
					towerCount++;
				}
			}
			return towerCount;
		}
	}
	
	public void SetCurrentTower(int towerID)
	{
		// A built slot keeps its tower; only an unbuilt slot takes the chosen one.
		if (this.IsCurrentTowerBuilt)
		{
			return;
		}
		this.towerArrayPlayer[this.currentTowerIndex].SetTower(towerID, false);
		this.RefreshShop();
	}
	
	public void BuildCurrentTower()
	{
		this.towerArrayPlayer[this.currentTowerIndex].BuildTower();
	}
	
	public void LoadTowers()
	{
		int castleID = 11;
		BuildingSlot castleSlot = UserModel.Instance.GetBuildingWithId(castleID);
		UnitSlot[] playerTowerSlots = UserModel.Instance.defense.towers;
		
		int towersAvailable = 0;
		for (int index = 0; index < 3; index++)
		{
			this.towerArrayPlayer[index].IsLocked = false;
			// Only the first grade-many filled slots load as built. Example: grade 2 with stored
			// IDs 5, 0, 7 builds slots 0 and 2 and leaves slot 1 empty.
			if (towersAvailable < castleSlot.grade && playerTowerSlots[index].id > 0)
			{
				towersAvailable++;
				this.SetPlayerTower(index, playerTowerSlots[index].id, true);
			}
			else
			{
				this.SetPlayerTower(index, 0, false);
			}
		}
		for (int index2 = 0; index2 < 3; index2++)
		{
			// Once the cap is reached, each unbuilt slot is locked; in the example slot 1 locks,
			// while grade 3 would lock none.
			if (!this.towerArrayPlayer[index2].IsBuilt && towersAvailable >= castleSlot.grade)
			{
				this.towerArrayPlayer[index2].IsLocked = true;
			}
		}
		
		// Resets the selection, which also redraws the minimap and shop.
		this.CurrentTowerIndex = -1;
	}
	
	private void Awake()
	{
		this.clickSound = GetComponent<UIPlaySoundDW>();
		for (int index = 0; index < this.towerArrayPlayer.Length; index++)
		{
			this.towerArrayPlayer[index].garrisonTowersWindow = this;
			this.towerArrayPlayer[index].towerIndex = index;
		}
		for (int index2 = 0; index2 < this.towerArrayShop.Length; index2++)
		{
			this.towerArrayShop[index2].garrisonTowersWindow = this;
			this.towerArrayShop[index2].towerIndex = index2;
		}
		this.cancelSelectionWidgetListener = this.cancelSelectionWidget.gameObject.GetOrAddComponent<UIEventListener>();
		this.cancelSelectionWidgetListener.onClick += this.CancelSelection;
	}
	
	private void RefreshPlayerTowerSelection()
	{
		for (int i = 0; i < 3; i++)
		{
			this.towerArrayPlayer[i].SetSpriteActive(i == this.currentTowerIndex);
		}
	}
	
	private void RefreshShop()
	{
		this.towerShopBackgroundSprite.gameObject.SetActive(this.currentTowerIndex >= 0);
		this.towerShopDisabledSprite.gameObject.SetActive(this.currentTowerIndex < 0);
		this.descriptionLabel.gameObject.SetActive(this.currentTowerIndex < 0);
		// The text is set even while the label is hidden, so it is ready when the selection
		// clears.
		this.descriptionLabel.text = ((this.PlayerTowerCount >= 3) ? Localization.Get("TOWER_SLOTS_FULL") : Localization.Get("CHOOSE_BUILDING_SLOT"));
		foreach (UITownGarrisonTowerShop towerShopX in this.towerArrayShop)
		{
			towerShopX.towerSelectedSprite.enabled = false;
		}
		// Shop entries refresh only while a slot is selected, because their highlight and
		// placement relate to it.
		if (this.currentTowerIndex < 0)
		{
			return;
		}
		foreach (UITownGarrisonTowerShop towerShopY in this.towerArrayShop)
		{
			towerShopY.Refresh();
		}
	}
	
	private void SetPlayerTower(int towerIndex, int towerID, bool built)
	{
		this.towerArrayPlayer[towerIndex].SetTower(towerID, built);
	}
	
	private void SetShopTower(int towerIndex, int towerID)
	{
		this.towerArrayShop[towerIndex].SetTower(towerID);
	}
	
	private void RefreshMinimap()
	{
		// Minimap sprites match player slots by index: locked slots are hidden, built ones are
		// green and an unbuilt selected slot glows.
		for (int index = 0; index < this.towerArrayMinimap.Length; index++)
		{
			UITownGarrisonTowerPlayer towerPlayer = this.towerArrayPlayer[index];
			if (towerPlayer.IsLocked)
			{
				this.towerArrayMinimap[index].gameObject.SetActive(false);
			}
			else
			{
				this.towerArrayMinimap[index].gameObject.SetActive(true);
				bool built = this.towerArrayPlayer[index].IsBuilt;
				if (built)
				{
					this.towerArrayMinimap[index].spriteName = "garrison_minimapTower_green";
				}
				else
				{
					this.towerArrayMinimap[index].spriteName = ((index == this.currentTowerIndex) ? "garrison_minimapTower_grayglow" : "garrison_minimapTower_gray");
				}
			}
		}
	}
	
	private void CancelSelection(GameObject owner)
	{
		this.CurrentTowerIndex = -1;
	}
	
	private void OnEnable()
	{
		// LoadTowers clears the selection, so the shop refresh it triggers returns early; the
		// entries are then filled here.
		this.LoadTowers();
		this.SetShopTower(0, 19);
		this.SetShopTower(1, 13);
		this.SetShopTower(2, 16);
	}
}
