/*
 * A single unit tile in the town square list, showing the unit's sprite, lock state, food price
 * and owned count, and hiring that unit on tap or press-and-hold. SetUnitID stores the id and
 * calls Refresh, which hides locked embassy units, shows a lock with the required building level
 * for other locked units, or shows the food price for unlocked ones. OnPress records the list's
 * scroll position, and Update ticks a hold timer so held presses hire repeatedly with shortening
 * delays. HireUnit checks unlock state, the distinct-type cap, queue capacity and food before
 * SendCommand_UnitTrainAdd queues one unit. The window field must be set before any press.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using models.user;
using models.user.building;
using models.content;
using models.content.building;
using models.user.queue;
using battle.EntityEngine;

public class UITownSquareWindowUnit : MonoBehaviour
{
    public UILabel		lockLabel;
    public UILabel		countLabel;
    public UISprite		unitSprite;
    public UISprite		lockSprite;
    public UISprite		typeSprite;
    public UIButton		infoButton;
    public UILabel		priceLabel;
    [NonSerialized]
    public UITownSquareWindow window;
    [NonSerialized]
    public int unitID;

    private bool			buttonPressed = false;
    /// <summary>
    /// Accumulates held milliseconds from Update and is reset after each repeat hire and in
    /// ClearPressed.
    /// </summary>
    private Timer			buttonHoldTimer = new Timer(2000);
    private UnitModel		model;
    private UIPlaySoundDW	clickSound;
    private Color			normalColor = new Color(1f, 1f, 1f, 1f);
    private Color			pressedColor = new Color(0.5f, 0.5f, 0.5f, 1f);
    private Color			disabledFrameColor = new Color(0.9411765f, 0.9411765f, 0.9411765f, 1f);
    /// <summary>
    /// Hold time in milliseconds before the next repeat hire, indexed by pressCount: the first
    /// repeat needs more than 300 ms, the second 750 ms more, and every later one 150 ms.
    /// </summary>
    private int[]			pressDelays = new int[3]{300, 750, 150};
    /// <summary>
    /// Repeat hires made during the current press, clamped at 2 so it stays a valid pressDelays
    /// index; a nonzero value on release suppresses the tap hire.
    /// </summary>
    private int				pressCount;
    /// <summary>
    /// Horizontal scroll of the owning window when the press began; a drift of more than 1 is
    /// treated as a scroll gesture, not a hire.
    /// </summary>
    private float			scrollPositionBeforePress;


    public void SetUnitID(int id)
    {
        unitID = id;
        this.unitSprite.spriteName = ProjectSettingsDbUnits.sprites[unitID];
        this.typeSprite.spriteName = ProjectSettingsDbUnits.spritesTypes[id];

        Refresh();
    }

    public void Refresh()
    {
        UserModel u = UserModel.Instance;
        // Cached for OnLocalize, which reads its UnlockingGrade for the lock text.
        this.model = ProjectSettingsSceneLoader.unitTypeHelper.GetStatsForId(this.unitID);
        HashSet<int> unlockedUnits = u.GetUnlockedUnits();

        if (!unlockedUnits.Contains(unitID))
        {
            // This is a locked embassy unit, if so do not even show it.
            BuildingModel buildingForUnit = BuildingModel.GetByUnitId(unitID);
            // Locked units whose building is an embassy are hidden entirely rather than shown with
            // a lock.
            bool isEmbassy = BuildingModel.embassies.Contains( buildingForUnit.buildingId);
            if ( isEmbassy)
            {
                this.gameObject.SetActive( false);
            }
            else
            
            // Locked unit.
            {
                this.gameObject.SetActive( true);
                this.lockSprite.gameObject.SetActive( true);
                this.lockLabel.gameObject.SetActive( true);
                this.GetComponent<UISprite>().color = disabledFrameColor;
            }
            this.priceLabel.text = string.Empty;
            this.priceLabel.gameObject.SetActive( false);
        }
        else
        {
            // Unlocked
            this.gameObject.SetActive( true);
            this.unitSprite.color = normalColor;

            if ( this.lockSprite != null){
                this.lockSprite.gameObject.SetActive(false);
            }

            if ( this.lockLabel != null){
                this.lockLabel.gameObject.SetActive(false);
            }

            this.GetComponent<UISprite>().color = disabledFrameColor;

            // Price shown on the tile is the food cost of a single unit.
            int costFoodOneUnit = PlayerTownStructure.GetUnitCostFood( this.unitID, forGrade: -1);

            if ( this.priceLabel != null){
                this.priceLabel.text = costFoodOneUnit.ToString();
                this.priceLabel.gameObject.SetActive(true);
            }
        }

        // Runs after model is assigned above so the lock label gets the current unlocking grade.
        this.OnLocalize();
    }

    /// <summary>
    /// Ends a hold: called on release, when the list scrolls during a hold, and before the food
    /// purchase dialog opens so Update stops issuing repeat hires behind it.
    /// </summary>
    public void ClearPressed()
    {
        this.buttonPressed = false;
        this.buttonHoldTimer.Reset();
        this.pressCount = 0;
    }

    /// <summary>
    /// UNITY CALLBACK
    /// </summary>
    void Awake()
    {
        if ( this.countLabel != null){
            this.countLabel.text = string.Empty;
        }

        this.clickSound = this.GetComponent<UIPlaySoundDW>();
        if (infoButton != null)
        {
            EventDelegate.Set(infoButton.onClick, ShowInfo);
        }
    }

    /// <summary>
    /// Each check returns silently on failure; only a food shortfall leads to a dialog.
    /// </summary>
    private void HireUnit()
    {
        HashSet<int> unlockedUnits = UserModel.Instance.GetUnlockedUnits();
        if ( !unlockedUnits.Contains(this.unitID))
        {
            return;
        }

        HashSet<int> hiredAndQueued = PlayerTownStructure.thisStatic.GetHiredAndQueuedUnits();
        // At most three distinct unit types can be hired or queued at once; a type already present
        // passes this check.
        if ( !hiredAndQueued.Contains(this.unitID) && hiredAndQueued.Count >= 3){
            return;
        }

        int hiredUnitsCount = UserModel.Instance.GetHiredUnitsCount();
        int queueSize = PlayerTownStructure.thisStatic.GetQueueSize();

        // 1 is training center (should be config, but ok).
        BuildingSlot centerSlot = UserModel.Instance.GetBuildingWithId( 1);
        BuildingModel centerData = BuildingModel.GetById(1);
        // Grades are stored from index 0 while slot grades start at 1, hence the minus one.
        Grade centerGrade = centerData.grades[ centerSlot.grade - 1]; 

        // A null limit means no cap; otherwise, for example, 8 hired plus 2 queued against a limit
        // of 10 stops the hire.
        if ( (centerGrade.unitQueueTotalUnits != null) && (hiredUnitsCount + queueSize >= centerGrade.unitQueueTotalUnits.Value)){
            Debug.Log("FULL!");
            return;
        }

        int unitFoodCost = PlayerTownStructure.GetUnitCostFood( this.unitID);
        int haveFood = PlayerTownStructure.thisStatic.iron.CurrentValue;
        if ( haveFood >= unitFoodCost)
        {
            // Food is deducted locally with an animation before the train command is queued.
            PlayerTownStructure.thisStatic.iron.AnimateByValue( -unitFoodCost, 1.5f);
            this.SendCommand_UnitTrainAdd();
            return;
        }

        // Example: cost 50 with 30 food on hand gives a shortfall of 20.
        int lackFood = Mathf.Max( 0, unitFoodCost - haveFood);

        {
            this.ClearPressed();
            // Offers to buy only the missing food; the callback hires if the exchange leaves a
            // non-negative crystal balance, otherwise it asks the player to buy the missing
            // crystals.
            PlayerTownStructure.thisStatic.showMeHow.SetBuyResources( 0, lackFood, 0, 0, ()=>
            {
                int remainedCrystalsAfterSpendCrystalsOnBuyFood = ProjectSettingsDbResources.GetRemainedCrystalsAfterExchange(0, lackFood, 0, 0);
                if ( remainedCrystalsAfterSpendCrystalsOnBuyFood >= 0)
                {
                    // Net change is lackFood minus cost, so with cost 50 and 30 on hand the
                    // display drops by 30, the food the player already had.
                    PlayerTownStructure.thisStatic.iron.AnimateByValue( lackFood-unitFoodCost, 1.5f);
                    SendCommand_UnitTrainAdd();
                }
                else
                {
                    PlayerTownStructure.thisStatic.showMeHow.SetBuyCrystals( -remainedCrystalsAfterSpendCrystalsOnBuyFood);
                }
            } );
            return;
        }
    }

    /// <summary>
    /// Adds one unit of this type to the queue and sends the action buffer only when this action
    /// made the queue size 1.
    /// </summary>
    void SendCommand_UnitTrainAdd()
    {
        clickSound.Play();
        PlayerTownStructure.thisStatic.AddUnitQueueAction(new QueueAction(unitID, 1));

        int size = PlayerTownStructure.thisStatic.GetQueueSize();

        if (size == 1)
        {
            PlayerTownStructure.thisStatic.SendUnitQueueActionBuffer();
        }
    }

    void ShowInfo()
    {
        PlayerTownStructure.thisStatic.unitInfo.Set(unitID);
        PlayerTownStructure.thisStatic.unitInfo.OpenWindow();
    }

    /// <summary>
    /// Skips localization until SetUnitID has assigned a positive id.
    /// </summary>
    void OnEnable()
    {
        if (this.unitID > 0)
        {
            this.OnLocalize();
        }
    }

    void OnPress(bool pressed)
    {
        buttonPressed = pressed;
        if (pressed)
        {
            scrollPositionBeforePress = window.scrollHorizontalPosition;
            pressCount = 0;
        }
        else
        {
            // A release counts as a tap only if no hold repeat fired and the list moved less than
            // 1 since the press began.
            if (pressCount == 0 && Math.Abs(scrollPositionBeforePress - window.scrollHorizontalPosition) < 1f)
            {
                HireUnit();
            }

            ClearPressed();
        }
    }

    /// <summary>
    /// Left empty; hiring is driven by OnPress and Update.
    /// </summary>
    void OnClick()
    {
    }

    void Update()
    {
        if (this.unitID <= 0)
        {
            return;
        }

        if (buttonPressed)
        {
            // Dragging the list while holding cancels the hold so scrolling never hires.
            if (Math.Abs(scrollPositionBeforePress - window.scrollHorizontalPosition) > 1f)
            {
                ClearPressed();
            }
            else
            {
                int delay = pressDelays[pressCount];
                // Unscaled time keeps the hold timing independent of the game's time scale.
                buttonHoldTimer.Tick((int)(Time.unscaledDeltaTime * 1000));

                if (buttonPressed && buttonHoldTimer.value > delay)
                {
                    // Example: a hold of 300+ ms hires with pressCount becoming 1, after 750 ms
                    // more it becomes 2, then hires repeat every 150 ms.
                    pressCount = Math.Min(pressCount + 1, 2);
                    buttonHoldTimer.Reset();
                    HireUnit();
                }
            }
        }

        unitSprite.color = buttonPressed ? pressedColor : normalColor;

        UnitSlot slot = UserModel.Instance.GetUnitById(this.unitID);

        if ( this.countLabel != null)
        {
            // Shows "x" plus the owned count, hiding the label when the count is zero.
            this.countLabel.text = (slot.count > 0) ? ("x" + slot.count) : string.Empty;
            this.countLabel.gameObject.SetActive(slot.count > 0);
        }
    }

    /// <summary>
    /// EVENT CALLBACK
    /// </summary>
    void OnLocalize()
    {
        string unitCaptionKey = string.Format( "UNIT_CAPTION_{0}", unitID);
        BuildingModel buildingForUnit = BuildingModel.GetByUnitId(unitID);
        // The building's type string, upper-cased, picks the localized requirement text.
        string buildingCaptionKey = string.Format("REQUIRES_NTH_LEVEL_OF_{0}", ProjectSettingsDbBuildings.GetTypeString( buildingForUnit.buildingId).ToUpper());
        string buildingCaptionLocalized = Localization.Get( buildingCaptionKey);


        if ( this.model != null && this.lockLabel != null)
        {
            // The localized text is a format string whose {0} receives the grade needed to unlock
            // the unit.
            this.lockLabel.text = string.Format( buildingCaptionLocalized, this.model.UnlockingGrade);
        }
    }
}
