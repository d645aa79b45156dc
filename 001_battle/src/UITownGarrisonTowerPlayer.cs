/*
 * Controls one slot in the player's row of garrison towers. A slot can be locked, empty, holding a
 * chosen but unbuilt tower, or holding a built tower; Refresh redraws sprites, buttons, costs and
 * grade stars from that state. The towers window assigns towerIndex and itself, and selection goes
 * back through it. Building pays from the wallet or opens a resource purchase dialog whose
 * callback completes the build, then sends a TowerSetCommand. Destroying asks for confirmation and
 * sends a TowerDestroyCommand. Both commands carry delegates that update this slot and reload the
 * window.
 */
using DevToDev;
using System;
using models.user;
using UnityEngine;

public class UITownGarrisonTowerPlayer : MonoBehaviour
{
	[HideInInspector]
	public int towerIndex;
	
	[HideInInspector]
	public UITownGarrisonTowersWindow garrisonTowersWindow;
	
	[HideInInspector]
	public int towerID;
	
	private bool isLocked;
	private bool isBuilt;
	/// <summary>
	/// Keeps the tower a pending resource purchase is for, because towerID can drop to 0 while the
	/// dialog is open, for example when SetSpriteActive(false) runs on an unbuilt slot.
	/// </summary>
	private int towerIDToBuild;
	
	public UISprite towerSprite;
	
	public UISprite towerSlotSprite;
	
	public UISprite towerSelectedSprite;
	
	public UISprite lockSprite;
	
	public UISprite topOverlay;
	
	public UIButton buttonDestroy;
	
	public UIButton buttonBuild;
	
	public UILabel labelCaption;
	
	public UILabel labelStoneCostButton;
	public UILabel labelWoodCostButton;
	
	public GameObject starsObject;
	
	public GameObject[] stars;
	
	private UIEventListener destroyButtonEventListener;
	
	private UIEventListener buildButtonEventListener;
	
	private UIPlaySoundDW buildSound;
	
	private UIPlaySoundDW destroySound;
	
	private int costWood;
	
	private int costStone;
	
	/// <summary>
	/// Amounts actually taken from the wallet, kept for the DevToDevSDK purchase events sent after
	/// a build.
	/// </summary>
	private int spentWood;
	
	private int spentStone;
	
	private int spentCrystals;
	
	public bool IsLocked
	{
		get
		{
			return this.isLocked;
		}
		set
		{
			this.isLocked = value;
			this.Refresh();
		}
	}
	
	public bool IsBuilt
	{
		get
		{
			return this.isBuilt;
		}
	}
	
	public void SetTower(int _towerID, bool _built)
	{
		this.towerID = _towerID;
		// A zero ID never counts as built, whatever _built says.
		this.isBuilt = (this.towerID != 0 && _built);
		this.Refresh();
	}
	
	public void BuildTower()
	{
		if (this.isBuilt)
		{
			return;
		}
		this.BuyTower();
	}
	
	public void Refresh()
	{
		this.starsObject.SetActive(false);
		// A locked slot shows only the lock; the caption and both buttons are hidden.
		if (this.isLocked)
		{
			this.towerSprite.spriteName = "no_tower";
			this.towerSlotSprite.spriteName = "garrison_towerSlot_disabled";
			this.lockSprite.enabled = true;
			this.topOverlay.enabled = false;
			this.labelCaption.gameObject.SetActive(false);
			this.buttonBuild.gameObject.SetActive(false);
			this.buttonDestroy.gameObject.SetActive(false);
			return;
		}
		this.lockSprite.enabled = false;
		if (this.towerID <= 0)
		{
			this.towerSprite.spriteName = "no_tower";
			this.towerSlotSprite.spriteName = "garrison_towerSlot_empty";
			this.topOverlay.enabled = false;
			this.labelCaption.gameObject.SetActive(false);
			this.buttonBuild.gameObject.SetActive(false);
			this.buttonDestroy.gameObject.SetActive(false);
		}
		else
		{
			this.towerSprite.spriteName = ProjectSettingsDbUnits.sprites[this.towerID];
			this.towerSlotSprite.spriteName = "garrison_towerSlot";
			
			this.labelStoneCostButton.text = PlayerTownStructure.GetTowerCostStone(this.towerID, -1).ToString();
			this.labelWoodCostButton.text = PlayerTownStructure.GetTowerCostWood(this.towerID, -1).ToString();
			
			this.topOverlay.enabled = true;
			this.labelCaption.gameObject.SetActive(true);
			this.buttonBuild.gameObject.SetActive(!this.isBuilt);
			this.buttonDestroy.gameObject.SetActive(this.isBuilt);
			
			models.user.building.UnitSlot towerProperties = UserModel.Instance.GetUnitById(this.towerID);
			// One star per grade level; grade 2 lights stars[0] and stars[1].
			for (int i = 0; i < this.stars.Length; i++)
			{
				this.stars[i].SetActive((towerProperties.grade > i));
			}
			
			this.starsObject.SetActive(true);
		}
		this.OnLocalize();
	}
	
	public void SetSpriteActive(bool active)
	{
		this.towerSelectedSprite.gameObject.SetActive(active);
		// Deselecting an unbuilt slot throws away the chosen tower and returns the slot to empty.
		if (!active && !this.isBuilt)
		{
			this.towerID = 0;
			this.Refresh();
		}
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
	
	private void Awake()
	{
		foreach (UIPlaySoundDW uiplaySoundDW in base.GetComponents<UIPlaySoundDW>())
		{
			// The first click-triggered sound becomes the build sound. It is switched to Custom so
			// it plays only when code calls it. Every other sound component is taken as the
			// destroy sound, and the last one found wins.
			if (this.buildSound == null && uiplaySoundDW.trigger == UIPlaySoundDW.Trigger.OnClick)
			{
				uiplaySoundDW.trigger = UIPlaySoundDW.Trigger.Custom;
				this.buildSound = uiplaySoundDW;
			}
			else
			{
				this.destroySound = uiplaySoundDW;
			}
		}
		this.destroyButtonEventListener = this.buttonDestroy.gameObject.GetOrAddComponent<UIEventListener>();
		this.destroyButtonEventListener.onClick += this.ShowYesNoDialog;
		this.buildButtonEventListener = this.buttonBuild.gameObject.GetOrAddComponent<UIEventListener>();
		this.buildButtonEventListener.onClick += this.BuildCurrentTower;
	}
	
	private void OnClick()
	{
		// Locked and built slots can't be selected, so clicking one clears the selection instead.
		if (this.isLocked || this.isBuilt)
		{
			this.garrisonTowersWindow.CurrentTowerIndex = -1;
		}
		else
		{
			this.garrisonTowersWindow.CurrentTowerIndex = this.towerIndex;
		}
	}
	
	private void OnEnable()
	{
		this.OnLocalize();
	}
	
	private void BuyTower()
	{
		this.costStone = PlayerTownStructure.GetTowerCostStone(this.towerID, -1);
		this.costWood = PlayerTownStructure.GetTowerCostWood(this.towerID, -1);
		WalletModel wallet = UserModel.Instance.wallet;
		
		if (wallet.wood < this.costWood || wallet.stone < this.costStone)
		{
			// Shortfalls per resource, never negative. Example: a cost of 100 wood with 60 in the
			// wallet gives needWood 40 and spentWood 60.
			int needWood = Mathf.Max(this.costWood - wallet.wood, 0);
			int needStone = Mathf.Max(this.costStone - wallet.stone, 0);
			this.spentWood = this.costWood - needWood;
			this.spentStone = this.costStone - needStone;
			// The dialog's return value is recorded as crystals spent; the callback finishes the
			// build after the exchange.
			this.spentCrystals = PlayerTownStructure.thisStatic.showMeHow.SetBuyResources(0, 0, needWood, needStone, delegate
			{
				this.ConvertWindowCallback(needWood, needStone);
			});
			this.towerIDToBuild = this.towerID;
			return;
		}
		else
		{
			this.spentWood = this.costWood;
			this.spentStone = this.costStone;
			this.spentCrystals = 0;
			PlayerTownStructure.thisStatic.wood.AnimateByValue(-this.spentWood, 1.5f);
			PlayerTownStructure.thisStatic.stone.AnimateByValue(-this.spentStone, 1.5f);
			this.SetAndSaveTower();
			return;
		}
	}
	
	private void ConvertWindowCallback(int needWood, int needStone)
	{
		// A negative result is the crystal shortfall; -25 opens a purchase for 25 crystals and
		// builds nothing.
		int crystals = ProjectSettingsDbResources.GetRemainedCrystalsAfterExchange(needWood, needStone, 0, 0);
		if (crystals >= 0)
		{
			PlayerTownStructure.thisStatic.crystals.CurrentValue = crystals;
			this.towerID = this.towerIDToBuild;
			this.towerIDToBuild = 0;
			this.SetAndSaveTower();
		}
		else
		{
			PlayerTownStructure.thisStatic.showMeHow.SetBuyCrystals(-crystals);
		}
	}
	
	private void BuildCurrentTower(GameObject owner)
	{
		this.garrisonTowersWindow.BuildCurrentTower();
	}
	
	private void ShowYesNoDialog(GameObject owner)
	{
		PlayerTownStructure.thisStatic.showMeHow.SetYesNo("SPENDED_RESOURCES_WONT_BE_REGAINED_WITH_TOWER_DESTRUCTION", new Action(this.DestroyTower));
	}
	
	private void SetAndSaveTower()
	{
		// The command takes a one-based slot number. The first delegate marks the slot built and
		// plays the sound. The second reloads all towers and reports the spending. The third
		// reverts the slot to unbuilt.
		new TowerSetCommand(this.towerIndex + 1, this.towerID).Run(delegate
		{
			this.isBuilt = true;
			this.buildSound.Play();
			this.Refresh();
			return true;
		}, delegate
		{
			this.garrisonTowersWindow.LoadTowers();
			DevToDevSDK.InGamePurchase("build", "tower", 1, (float)this.spentWood, "wood");
			DevToDevSDK.InGamePurchase("build", "tower", 0, (float)this.spentStone, "stone");
			if (this.spentCrystals > 0)
			{
				DevToDevSDK.InGamePurchase("build", "tower", 0, (float)this.spentCrystals, "crystals");
			}
		}, delegate
		{
			this.isBuilt = false;
			this.Refresh();
		});
		// Clears the window's selection right after the command is started.
		this.garrisonTowersWindow.CurrentTowerIndex = -1;
	}
	
	private void DestroyTower()
	{
		// The ID is cleared before the command runs, so the next Refresh shows an empty slot.
		this.towerID = 0;
		new TowerDestroyCommand(this.towerIndex + 1).Run(delegate
		{
			this.destroySound.Play();
			this.isBuilt = false;
			this.Refresh();
			return true;
		}, delegate
		{
			this.garrisonTowersWindow.LoadTowers();
		}, delegate
		{
			this.isBuilt = true;
			this.Refresh();
		});
	}
}
