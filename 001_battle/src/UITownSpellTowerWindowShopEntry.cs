/*
 * A shop row for one spell in the spell tower window. Set binds a spell id, loads its content
 * model and sprite, and prices the buy button. Refresh compares the grade of building 6 with the
 * spell's required grade to lock or unlock the row, and shows the owned count plus pending
 * purchases and the grade stars. BuySpell checks crystals against the price and either adds a
 * pending purchase or opens a crystal purchase prompt for the shortfall. Awake wires both child
 * buttons back to this entry.
 */
using System;
using UnityEngine;
using models.content;
using models.user;
using models.user.spell;
using models.user.building;

public class UITownSpellTowerWindowShopEntry : MonoBehaviour 
{
    public int id;
    public UITownSpellTowerWindowShopEntryBuyButton buyButton;
    public UITownSpellTowerWindowShopEntryInfoButton infoButton;
	
	public UIButton upgradeButton;
	
    public UILabel captionLabel;
    public UILabel requirementsLabel;
    public UILabel countLabel;
    public GameObject spellLockedObject;
    public GameObject spellStarsObject;
    public UISprite spellSprite;
    public UISprite lockSprite;
    public UISprite star1;
    public UISprite star2;
    public UISprite star3;
    public UISprite newUpgradeBadge;

    private Color normalColor = new Color(1f, 1f, 1f, 1f);
    private Color disabledColor = new Color(0.5f, 0.5f, 0.5f, 1f);

    /// <summary>
    /// Purchases made from this row that are not yet in the user's stored spell count. Refresh and
    /// BuySpell add this to spellInfo.count before displaying the count.
    /// </summary>
    [HideInInspector]
    public int countToBuy;
    private int spellCount;
    private SpellModel spellModel;
    private bool isAvailable;

    /// <summary>
    /// Also callable from the editor context menu. It indexes spriteSquare by id, so id must be a
    /// valid index there.
    /// </summary>
    [ContextMenu("Update entry")]
    public void UpdateEntry()
    {
        spellSprite.spriteName = ProjectSettingsDbSpells.spriteSquare[id];
    }

    public void Set(int id) 
    {
        this.id = id;
        this.spellModel = SpellModel.GetById(id);

        UpdateEntry();
        buyButton.Set(id);
    }

    public void Refresh() 
    {
		var buildingLevelsInfo = UserModel.Instance.GetBuildingWithId(6);
		var spellInfo = UserModel.Instance.GetSpellById(id);
		// If the tower grade is 2 and the spell requires 3, the row is locked. The sprite is
		// greyed to 0.5, the lock is shown, and the buy button and stars are hidden.
		isAvailable = buildingLevelsInfo.grade >= spellModel.RequiredSpellTowerGrade;

		spellSprite.color = isAvailable ? normalColor : disabledColor;
		spellLockedObject.SetActive(!isAvailable);
		lockSprite.enabled = !isAvailable;
		buyButton.gameObject.SetActive(isAvailable);
		countLabel.gameObject.SetActive(spellInfo.count + countToBuy > 0);
		SetSpellCount(spellInfo.count + countToBuy);
        spellStarsObject.SetActive(isAvailable);
        // The badge is shown only when id appears in the checker's AvailableUpgradesSpells array.
        newUpgradeBadge.gameObject.SetActive(Array.IndexOf(AvailableUpgradesChecker.thisStatic.AvailableUpgradesSpells, id) >= 0);
        
        
        // During the tutorial, spell 3 always shows a count of 5 and no stars, whatever the user
        // data holds. In this branch and when the spell is locked, upgradeButton is left in its
        // previous state.
        if (id == 3 && PlayerTownStructure.IsTutorial)
        {
            SetSpellCount(5);
            countLabel.gameObject.SetActive(true);
            star1.gameObject.SetActive(false);
            star2.gameObject.SetActive(false);
            star3.gameObject.SetActive(false);
        }
        else if(isAvailable)
        {
            // Stars follow the grade: grade 2 shows the first two stars. The upgrade button is
            // hidden from grade 3 upward.
            star1.gameObject.SetActive(spellInfo.grade > 0);
            star2.gameObject.SetActive(spellInfo.grade > 1);
            star3.gameObject.SetActive(spellInfo.grade > 2);
            
            upgradeButton.gameObject.SetActive(spellInfo.grade < 3);
        }
    }

    public void BuySpell() 
    {
        int storedPrice = SpellModel.GetById(id).crystalPrice;

        int currentCrystalCount = PlayerTownStructure.thisStatic.crystals.CurrentValue;

        // A negative value is the shortfall. With 30 crystals and a price of 50 this gives -20,
        // and the prompt asks for 20.
        int newCrystalValue = currentCrystalCount - storedPrice;

        if (newCrystalValue >= 0) 
        {
            // The counter is incremented before Refresh, so the label Refresh rebuilds already
            // includes this purchase.
            countToBuy++;
            SpellSlotModel spell = UserModel.Instance.GetSpellById(id);
            SetSpellCount(spell.count + countToBuy);

            Refresh();
            // Only the crystal counter is animated down here; nothing in this method sends the
            // purchase anywhere.
            PlayerTownStructure.thisStatic.crystals.AnimateByValue(-storedPrice);
        }
        else
        {
            PlayerTownStructure.thisStatic.showMeHow.SetBuyCrystals(-newCrystalValue);
        }
    }

	void Awake() {
		buyButton.entry = this;
        infoButton.entry = this;
		
		EventDelegate.Set(upgradeButton.onClick, UpgradeSpell);
	}

    void OnEnable() {
        OnLocalize();
    }
	
	void UpgradeSpell() {
		PlayerTownStructure.thisStatic.spellInfo.Set(id);
		PlayerTownStructure.thisStatic.spellInfo.OpenWindow();
	}

    private void SetSpellCount(int spellCount) 
    {
        this.spellCount = spellCount;
        countLabel.text = string.Format("[745441]{0}: [546F13]{1}", Localization.Get("YOU_HAVE_SPELLS"), spellCount);
    }

    private void OnLocalize() 
    {
		// The caption key is the SpellName member for id, upper-cased and inserted into
		// SPELL_CAPTION_{0}.
		string spellNameKey = ((SpellName)id).ToString().ToUpper();
		string captionKey = string.Format("SPELL_CAPTION_{0}", spellNameKey);
        
		captionLabel.text = Localization.Get(captionKey);  
		
        // OnLocalize reads spellModel, which only Set assigns.
        requirementsLabel.text = string.Format(Localization.Get("REQUIRES_NTH_LEVEL_OF_SPELLTOWER"), spellModel.RequiredSpellTowerGrade);
		
		// Rewrites the count label in the current language from the stored count.
		SetSpellCount(spellCount);
    }
}
