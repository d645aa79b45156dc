/*
 * Drives the town's unit and tower info window. Set loads a unit id, its content model and two
 * copies of the player's unit slot, then assigns CurrentState; the setter re-clones or prepares
 * the editable copy and calls Refresh, which redraws the three stat bars, cost labels and buttons.
 * Stat bar buttons go through ShowUpgradeUnitStatSMH, which either raises a grade on the copy
 * during reallocation or opens a paid upgrade confirmation that ends in UpgradeUnitCommand.
 * Reallocation and instant finishing follow the same pattern: a resource check, then a server
 * command with optimistic, success and error callbacks, then a return to Upgrade or Locked.
 * LateUpdate keeps the in-progress slider and the pulsing bar in step every frame, and OnLocalize
 * rewrites every language-dependent text.
 */
using DevToDev;
using models.content;
using models.content.building;
using models.user;
using models.user.building;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// Attach To Unit Info Window for properly setting values
/// </summary>
public class UITownUnitInfoWindow : MonoBehaviour
{
    /// <summary>
    /// Describes state of the unit info window
    /// Locked - Unit is not unlocked, so stats will not be shown, locked sign will be shown instead
    /// Upgrade - unit stat value can be upgraded by clicking on it(not actually make upgrade, just show controls for confermation of upgrade)
    /// UpgradeInProgress - stat upgrade is acttually being made and until the upgrade ends you will not be able to make others untill it is complete
    /// Reallocate - switches unit info window to a mode where you can reallocate previously invested stat points to other stats
    /// </summary>
    public enum State
    {
        /// <summary>
        /// Locked is 0, so a fresh instance's currentState field reads as Locked before anything
        /// assigns it.
        /// </summary>
        Locked = 0,
        Upgrade,
        UpgradeInProgress,
        Reallocate,
    }
   
    /// <summary>
    /// The labels, bars, sprites and buttons below are references assigned in the inspector, and
    /// Awake and Refresh use them directly, so each one must be set on the prefab.
    /// </summary>
    public UILabel      currentStatGradeLabel;
    /// <summary>
    /// The health, damage and speed bars map to stat types 1, 2 and 3, which index unitSlot.stats
    /// at 0, 1 and 2.
    /// </summary>
    public UITownProgressBar healthProgressBar;
    public UITownProgressBar damageProgressBar;
    public UITownProgressBar speedProgressBar;

    public UILabel  favoredEnemyLabel;
    public UILabel  attackTypeLabel;
    public UILabel  attackDistanceLabel;
    /// <summary>
    /// Hire-cost icons are shown or hidden by setting localScale to one or zero, not by
    /// deactivating them.
    /// </summary>
    public GameObject costHireGoldSprite;
    public GameObject costHireFoodSprite;
    public GameObject costHireStoneSprite;
    public GameObject costHireWoodSprite;
	public GameObject costHireTimeSprite;
    public UILabel costHireGoldStoneTimeLabel;
    public UILabel costHireFoodWoodLabel;
	public UISprite unitSprite;
	public UILabel  unitLevelLabel;
	public UIUnitStats unitStats;
	public UISprite typeSprite;    
    public UILabel  unitLabel;
	public UIGrid   statsGrid;
	public UISprite statsStripes;
	public GameObject  costSpawnObject;
	public UILabel  costSpawnLabel;
	public UILabel  descriptionLabel;
	public UISprite descriptionArrowLeft;
	public UISprite descriptionArrowRight;
    public GameObject trainObject;
    public GameObject trainCost;
    public UILabel  trainTimeLabel;
    public UILabel  trainGoldLabel;
    public UILabel  trainStoneLabel;
    public UILabel  trainWoodLabel;
    public UISlider upgradeProgressSlider;
    public UILabel  upgradeProgressLabel;
    public UIButton finishUpgradeButton;
    public UILabel  finishUpgradeCostLabel;
    public UISprite scrollArrowLeft;
    public UISprite scrollArrowRight;
    public UIButton reallocateButton;
	public UIButton reallocateOKButton;
	public UIButton reallocateCancelButton;
    public UILabel  reallocateOKLabel;
    public UILabel  reallocateOKGoldLabel;
    public UILabel  reallocateOKStoneLabel;
    public UILabel  reallocateOKWoodLabel;
	public UIButton showButton;
	public GameObject lockedPanel;
    public UILabel  lockedLabel;
    public GameObject infoPanel;

    /// <summary>
    /// Backing field for CurrentState. Assign through the property so the upgrade-in-progress
    /// override, the cloning and Refresh all run.
    /// </summary>
    private State currentState;

    /// <summary>
    /// Static content for the shown unit, such as stat tables, prices and rank times, loaded in Set
    /// by id.
    /// </summary>
    private UnitModel unitModel;
	/// <summary>
	/// Working copy cloned from the user's unit slot by RefreshClone. Reallocation edits its grades
	/// and Refresh draws from it, so unsaved edits stay off the live slot.
	/// </summary>
	private UnitSlot unitSlot;
    /// <summary>
    /// Live slot from the user model. It is read for the stat upgrade end time and the stat being
    /// upgraded, so those checks follow the user model rather than the copy.
    /// </summary>
    private UnitSlot unitSlotReal;
	/// <summary>
	/// Building that hires this unit. Its inner-upgrade timer drives the progress slider and the
	/// instant-finish crystal price.
	/// </summary>
	private BuildingSlot buildingSlot;
	/// <summary>
	/// Zero or less means Set has not run yet; Refresh, OnEnable and UpdateUpgradeProgress all
	/// return early on unitID &lt; 1.
	/// </summary>
	private int unitID;
    /// <summary>
    /// Nonzero only after SetBuilding. It enables the scroll arrows and chooses the unit list they
    /// cycle through.
    /// </summary>
    private int buildingID;
    /// <summary>
    /// Training price for the next level, filled by Refresh. Towers pay stone and wood with gold at
    /// zero; units pay gold with stone and wood at zero.
    /// </summary>
    private int goldCost;
    private int stoneCost;
    private int woodCost;
    /// <summary>
    /// What the pending upgrade or reset pays from the wallet. These are kept as fields so the
    /// command callbacks can animate the counters and report the same amounts after the request
    /// returns.
    /// </summary>
    private int spentGold;
    private int spentStone;
    private int spentWood;
    private int spentCrystals;
    /// <summary>
    /// Reallocation price, chosen per unit kind in Refresh the same way as the training price.
    /// </summary>
    private int resetCostGold;
    private int resetCostStone;
    private int resetCostWood;
		
	/// <summary>
	/// Points the unit can spend, set to CurrentLevel - 1 by RefreshClone. A level 1 unit has 0
	/// points and cannot enter Reallocate.
	/// </summary>
	private int availableUnitPoints;

    private UIEventListener arrowLeftEventsListener;
    private UIEventListener arrowRightEventsListener;
    /// <summary>
    /// Original foreground and mid colors of the three bars, captured once on the first Refresh so
    /// later refreshes can undo the pulse tint applied by UpdateUpgradeProgress.
    /// </summary>
    private List<Color[]> progressInitialColors;

	private WindowsPanel windowsPanel;

    /// <summary>
    /// Unit ids the scroll arrows cycle through, filled only when buildingID is nonzero.
    /// </summary>
    private int[] scrollIds;

    private UIEventListener scrollArrowRightListener;
    private UIEventListener scrollArrowLeftListener;

    /// <summary>
    /// Recomputed in Set from the unlocked list. It decides whether cancel and the command
    /// callbacks return to Locked or to Upgrade.
    /// </summary>
    private bool IsLocked;

    /// <summary>
    /// Label tint. While a stat pulses it is multiplied by the icon color, so the labels dim
    /// together with the icon.
    /// </summary>
    private Color progressLabelColor = new Color(252f/255, 230f/255, 207f/255, 255f/255);
    /// <summary>
    /// Small gap added per passed grade so each filled segment ends just past its divider; Refresh
    /// shows a worked value.
    /// </summary>
    private float progressOffset = 0.0035f;
    /// <summary>
    /// Number of bar segments. Refresh sets 6 for units and 5 for towers, and CanStatBeUpgraded
    /// stops at grade statLimit - 1.
    /// </summary>
    private int statLimit = 6;

    /// <summary>
    /// Property for setting changing the state of the window
    /// </summary>
    public State CurrentState
    {
        get
        {
            return currentState;
        }

        set
        {
            // A running stat upgrade on the live slot overrides whatever state is requested, so
            // any assignment lands in UpgradeInProgress while that timer is set.
            if (unitSlotReal.StatUpgradeEndTime != null)
            {
                currentState = State.UpgradeInProgress;
                Refresh();
                return;
            }

            // Reallocation needs at least one earned point. Otherwise the request is dropped
            // without a Refresh and the previous state stays.
            if (value == State.Reallocate && availableUnitPoints < 1)
            {
                return;
            }

            currentState = value;

            if (currentState == State.Reallocate)
            {
                // Entering reallocation zeroes the first three grades on the copy so the player
                // can spend every point again; the live slot is not touched here.
                for (int i = 0; i < 3; ++i)
                {
                    unitSlot.stats[i].grade = 0;
                }
            }

            // Every state other than Reallocate re-clones from the user model, which drops unsaved
            // reallocation edits and picks up server changes. Reallocate keeps the zeroed copy.
            if (currentState != State.Reallocate)
                RefreshClone();

            Refresh();
		}
	}

    /// <summary>
    /// Attaches to the open button of a unit, to properly activate unit info window
    /// </summary>
    public void OpenWindow()
    {
        GetComponent<Window>().useHeader = false;

        // windowsPanel is looked up lazily and cached. OnLocalize does the same, so whichever runs
        // first fills the field.
        if (windowsPanel == null)
        {
            windowsPanel = FindObjectOfType<WindowsPanel> ();
        }

        windowsPanel.Activate(GetComponent<Window>(), null);
    }

    /// <summary>
    /// Attaches to scroll units in unit info window, to properly sets unit buildnig id
    /// </summary>
    /// <param name="id">Building Id.</param>
    public void SetBuilding(int id)
    {
        // Must be called before Set for the scroll arrows to appear; zero leaves them hidden.
        buildingID = id;
    }
    
    /// <summary>
    /// Properly sets unit id in unit info window
    /// </summary>
    /// <param name="id">Unit id.</param>
    public void Set(int id)
	{		
        //Initial values of the window

		unitID = id;

        var unlockedUnits = UserModel.Instance.GetUnlockedUnits();
        // The lock state must be known before CurrentState is assigned below, because it decides
        // between Locked and Upgrade.
        IsLocked = !unlockedUnits.Contains(id);

		unitSprite.spriteName = ProjectSettingsDbUnits.sprites [id];
		typeSprite.spriteName = ProjectSettingsDbUnits.spritesTypes[id];
		// Towers have no speed stat. The speed bar is hidden, and later only the health and attack
		// grades are passed to unitStats.
		bool isTower = UnitType.Tower == UnitModel.idToType[unitID];
        speedProgressBar.gameObject.SetActive(!isTower);
		unitModel = ProjectSettingsSceneLoader.unitTypeHelper.GetStatsForId (id);	
        
        //Refresh unit data to get up to date values and clear it from unsaved previous modifications
		RefreshClone();
        
		// Must be assigned before CurrentState, because the setter reads
		// unitSlotReal.StatUpgradeEndTime.
		unitSlotReal = UserModel.Instance.GetUnitById (id);			
        buildingSlot = UserModel.Instance.GetBuildingWithId (BuildingModel.GetByUnitId (id).buildingId);

        //Initial settings for hire cost labels of the unit
        costHireGoldSprite.gameObject.transform.localScale = Vector3.zero;		
		// Gold never appears among hire costs. The food, stone and wood icons appear only when the
		// model has a price of that kind, and towers get no time icon.
		costHireFoodSprite.gameObject.transform.localScale = unitModel.battleFoodPrice == null ? Vector3.zero : Vector3.one;
		costHireStoneSprite.gameObject.transform.localScale = unitModel.battleStonePrice == null ? Vector3.zero : Vector3.one;
		costHireWoodSprite.gameObject.transform.localScale = unitModel.battleWoodPrice == null ?  Vector3.zero : Vector3.one;
        costHireTimeSprite.gameObject.transform.localScale = isTower ? Vector3.zero : Vector3.one;

        //Initial presets of the windows elements so right info is shown
        descriptionLabel.transform.parent.gameObject.SetActive (false);		
        statsGrid.gameObject.SetActive (true);
        statsStripes.gameObject.SetActive (true);     

        // Through the setter this runs RefreshClone and Refresh, or switches to UpgradeInProgress
        // if a stat timer is running.
        CurrentState = IsLocked ? State.Locked : State.Upgrade;

        scrollArrowLeft.gameObject.SetActive(buildingID != 0);
        scrollArrowRight.gameObject.SetActive(buildingID != 0);

        // The scroll list comes from the building's full grade list, not from the player's
        // progress, and each id is checked against the unlocked list when it is loaded. Locked
        // units can therefore be scrolled to, and they show the locked panel.
        if (buildingID != 0)
        {
            var building = BuildingModel.GetById(buildingID);
            scrollIds = building.GetUnlockedUnitsUpToGrade(building.grades.Count);
        }

        //If unit is locked
        if (IsLocked)
        {
            infoPanel.SetActive(false);
            lockedPanel.SetActive(true);            

            var tempBuilding = BuildingModel.GetByUnitId(id);
            // The key is built from the uppercased building type name, and the localized text
            // receives the unlocking grade as {0}.
            string buildigName = string.Format("REQUIRES_NTH_LEVEL_OF_{0}",ProjectSettingsDbBuildings.GetTypeString(tempBuilding.buildingId).ToUpper());
            string lockString = Localization.Get(buildigName);
            if (unitModel != null)
            {
                lockedLabel.text = string.Format(lockString, unitModel.UnlockingGrade);
            }
        }
        else //If unit is unlocked
        {
            if (isTower) //Setting tower as read for showing notifications of new towers available
            {
                AvailableUpgradesChecker.thisStatic.MarkTowerRead(id);
            }
            else //Setting unit as reas for showing notifications of new units available
            {
                AvailableUpgradesChecker.thisStatic.MarkUnitRead(id);
            }
            
            infoPanel.SetActive(true);
            lockedPanel.SetActive(false);
        }
	}
		
	private void Awake()
	{		
        // Listeners are added once here. Both description arrows share one handler because it
        // flips whichever page is showing.
        arrowLeftEventsListener = descriptionArrowLeft.gameObject.AddComponent<UIEventListener>();
        arrowRightEventsListener = descriptionArrowRight.gameObject.AddComponent<UIEventListener>();
        arrowLeftEventsListener.onClick += ToggleUnitInfoDescription;
        arrowRightEventsListener.onClick += ToggleUnitInfoDescription;

        // Stat type numbers 1 to 3 are passed on to CanStatBeUpgraded, UpgradeUnitCommand and the
        // server, and stats are indexed at type - 1.
        healthProgressBar.upgradeButtonAction = () => { ShowUpgradeUnitStatSMH(1); };
        damageProgressBar.upgradeButtonAction = () => { ShowUpgradeUnitStatSMH(2); };
        speedProgressBar.upgradeButtonAction = () => { ShowUpgradeUnitStatSMH(3); };

        EventDelegate.Set(finishUpgradeButton.onClick,  () => { FinishUnitUpgrade(); });
        // Goes through the setter, which ignores the request when no points are available.
        EventDelegate.Set(reallocateButton.onClick,     () => { CurrentState = State.Reallocate; });
        // Cancel re-enters Upgrade or Locked, and the setter re-clones the slot, which discards
        // the grades picked during reallocation.
        EventDelegate.Set(reallocateCancelButton.onClick, () => { CurrentState = IsLocked ? State.Locked : State.Upgrade; });
        EventDelegate.Set(reallocateOKButton.onClick, ReallocateConfirm);
		EventDelegate.Set(showButton.onClick, ShowClick);

        scrollArrowRightListener = scrollArrowRight.gameObject.AddComponent<UIEventListener>();
        scrollArrowRightListener.onClick += ScrollRightClick;

        scrollArrowLeftListener = scrollArrowLeft.gameObject.AddComponent<UIEventListener>();
        scrollArrowLeftListener.onClick += ScrollLeftClick;
	}

    private void ScrollRightClick(GameObject owner)
    {
        // Moves to the next id in scrollIds and reloads the whole window through Set.
        int unitId = GetNextScrollId(unitID);

        var unlockedUnits = UserModel.Instance.GetUnlockedUnits();

        IsLocked = !unlockedUnits.Contains(unitId);

        Set(unitId);
    }

    private void ScrollLeftClick(GameObject owner)
    {
        int unitId = GetPreviousScrollId(unitID);

        var unlockedUnits = UserModel.Instance.GetUnlockedUnits();

        IsLocked = !unlockedUnits.Contains(unitId);

        Set(unitId);
    }

    private int GetNextScrollId(int id)
    {
        // Looks up the current id with a linear search over a fresh list copy on each click.
        int index = scrollIds.ToList().IndexOf(id);

        index++;

        // Wraps past the end. With four ids and the current one at index 3, the index becomes 4,
        // which equals Length, so scrollIds[0] is returned.
        if(index == scrollIds.Length)
        {
            index = 0;
        }

        return scrollIds[index];
    }

    private int GetPreviousScrollId(int id)
    {
        int index = scrollIds.ToList().IndexOf(id);

        // At index 0 the index jumps to Length so the decrement lands on the last id; with four
        // ids that is index 3.
        if (index == 0)
        {
            index = scrollIds.Length;
        }

        index--;

        return scrollIds[index];
    }
			
	private void OnEnable()
	{
		// Skips the call before the first Set, when no unit is loaded. Afterwards, re-enabling the
		// window reapplies the localized texts.
		if(unitID < 1)
			return;

        OnLocalize();
	}
		
	private void LateUpdate()
	{
        // Runs each frame after Update, so the slider and the pulse reflect that frame's timers
        // and tweens.
        UpdateUpgradeProgress();
	}

    private void UpdateUpgradeProgress()
	{
		if(unitID < 1)
			return;

        // Only the in-progress view needs per-frame work.
        if (CurrentState != State.UpgradeInProgress)
			return;

        // When the live slot's timer clears, the in-progress view ends; the setter then re-clones
        // and refreshes.
        if (unitSlotReal.StatUpgradeEndTime == null)
        {
            CurrentState = IsLocked ? State.Locked : State.Upgrade;
            return;
        }

        // While FinishUnitUpgrade's LerpSliderAnimation is attached, it owns the slider and the
        // label. The per-frame update stays off and the finish button stays disabled.
        if (upgradeProgressSlider.GetComponent<LerpSliderAnimation>() == null)
        {
            // Progress is elapsed seconds over total seconds of the building's upgrade; for
            // example, 900 of 3600 gives 0.25.
            float progress = (float)buildingSlot.CurrentUpgradeDurationSeconds / (float)buildingSlot.UpgradeDurationSeconds;

            upgradeProgressSlider.value = progress;
            upgradeProgressLabel.text = BuildingSlot.SecondsToStringTime(buildingSlot.UpgradeRemainedSeconds);
        }
        else
        {
            finishUpgradeButton.isEnabled = false;
        }

        // Only the stat being upgraded pulses. Its TweenColor step scales brightness by 1 - 0.3 *
        // step, so step 0 gives full white and step 1 gives 0.7 grey.
        float step = healthProgressBar.foregroundSprite.GetComponent<TweenColor>().step;

        if(unitSlotReal.CurrentUpgradingStat == 1)
        {
            step = healthProgressBar.foregroundSprite.GetComponent<TweenColor>().step;
            healthProgressBar.iconSprite.color = new Color(1f - 0.3f * step, 1f - 0.3f * step, 1f - 0.3f * step, 1f);
            healthProgressBar.iconBackgroundSprite.color = new Color(1f - 0.3f * step, 1f - 0.3f * step, 1f - 0.3f * step, 1f);
            // The mid sprite copies the animated foreground color so both parts of the bar pulse
            // together.
            healthProgressBar.midSprite.color = healthProgressBar.foregroundSprite.color;
            healthProgressBar.progressLabel.color = progressLabelColor * healthProgressBar.iconSprite.color;
            healthProgressBar.progressLabel2.color = progressLabelColor * healthProgressBar.iconSprite.color;
        }
        
        if(unitSlotReal.CurrentUpgradingStat == 2)
        {
            step = damageProgressBar.foregroundSprite.GetComponent<TweenColor>().step;
            damageProgressBar.iconSprite.color = new Color(1f - 0.3f * step, 1f - 0.3f * step, 1f - 0.3f * step, 1f);
            damageProgressBar.iconBackgroundSprite.color = new Color(1f - 0.3f * step, 1f - 0.3f * step, 1f - 0.3f * step, 1f);
            damageProgressBar.midSprite.color = damageProgressBar.foregroundSprite.color;
            damageProgressBar.progressLabel.color = progressLabelColor * damageProgressBar.iconSprite.color;
            damageProgressBar.progressLabel2.color = progressLabelColor * damageProgressBar.iconSprite.color;
        }
        
        if(unitSlotReal.CurrentUpgradingStat == 3)
        {
            step = speedProgressBar.foregroundSprite.GetComponent<TweenColor>().step;
            speedProgressBar.iconSprite.color = new Color(1f - 0.3f * step, 1f - 0.3f * step, 1f - 0.3f * step, 1f);
            speedProgressBar.iconBackgroundSprite.color = new Color(1f - 0.3f * step, 1f - 0.3f * step, 1f - 0.3f * step, 1f);
            speedProgressBar.midSprite.color = speedProgressBar.foregroundSprite.color;
            speedProgressBar.progressLabel.color = progressLabelColor * speedProgressBar.iconSprite.color;
            speedProgressBar.progressLabel2.color = progressLabelColor * speedProgressBar.iconSprite.color;
        }        
	}
		
	private void Refresh()
	{
		if(unitID < 1)
			return;

        // Colors are captured before any pulse has run, because every later Refresh restores them
        // from this list.
        if(progressInitialColors == null)
        {
            progressInitialColors = new List<Color[]>();
            progressInitialColors.Add(new Color[] { healthProgressBar.foregroundSprite.color, healthProgressBar.midSprite.color });
            progressInitialColors.Add(new Color[] { damageProgressBar.foregroundSprite.color, damageProgressBar.midSprite.color });
            progressInitialColors.Add(new Color[] { speedProgressBar.foregroundSprite.color, speedProgressBar.midSprite.color });            
        }		

        //Stops progress animation, when window is refreshed
        if (CurrentState != State.UpgradeInProgress && upgradeProgressSlider.GetComponent<LerpSliderAnimation>() != null)
            upgradeProgressSlider.GetComponent<LerpSliderAnimation>().StopAnimation();
       		
		bool isTower = UnitType.Tower == UnitModel.idToType[unitID];
        // Towers have five grades and a level cap of 7; units have six grades and a cap of 10.
        // maxLevel here only feeds the level label.
        statLimit = isTower ? 5 : 6;
        int maxLevel = isTower ? 7 : 10;
        bool maxLevelReached = unitSlot.IsMaxLevel;

        int currentHealthValue = unitModel.GetHealth(unitSlot.healthGrade);
        // Next values clamp the grade at 5. At grade 5 the next value equals the current one, so
        // the "+" label shows the zero difference.
        int nextHealthValue = unitModel.GetHealth(Mathf.Min(unitSlot.healthGrade + 1, 5));
		// The ranged period is used when positive, otherwise the melee period. The damage below is
		// scaled by that period.
		int attackPeriod = unitModel.rangePeriod > 0 ? unitModel.rangePeriod : unitModel.meleePeriod;
		int attackPower = Math.Abs (unitModel.GetMeleePower (unitSlot.attackGrade) + unitModel.GetRangePower (unitSlot.attackGrade) + unitModel.GetMagicalPower (unitSlot.attackGrade));
		int nextAttackPower = Math.Abs (unitModel.GetMeleePower (Mathf.Min (unitSlot.attackGrade + 1, 5)) + unitModel.GetRangePower (Mathf.Min (unitSlot.attackGrade + 1, 5)) + unitModel.GetMagicalPower (Mathf.Min (unitSlot.attackGrade + 1, 5)));
		// Shown damage is floor(attackPower * 300 / attackPeriod), with a minimum of 1. For
		// example, power 20 and period 60 give 100.
		float currentDamageValue = Mathf.Max(1f , Mathf.Floor(attackPower * 30f * 10f / attackPeriod));
        float nextDamageValue = Mathf.Max(1f, Mathf.Floor(nextAttackPower * 30f * 10f / attackPeriod));

        int currentSpeedValue = unitModel.GetSpeed(unitSlot.speedGrade);
        int nextSpeedValue = unitModel.GetSpeed(Mathf.Min(unitSlot.speedGrade + 1, 5));

        healthProgressBar.SetDividerSprite(statLimit);
		// Fill covers grade + 1 segments plus a small gap per passed divider. For example, grade 2
		// of 6 gives 3/6 + 0.007 = 0.507.
		healthProgressBar.slider.value = 1f * (unitSlot.healthGrade + 1) / statLimit + progressOffset * unitSlot.healthGrade;
        healthProgressBar.iconSprite.color = Color.white;
        healthProgressBar.iconBackgroundSprite.color = Color.white;
        healthProgressBar.foregroundSprite.color = progressInitialColors[0][0];
        healthProgressBar.midSprite.color = progressInitialColors[0][1];
        healthProgressBar.progressLabel.color = progressLabelColor;
        healthProgressBar.progressLabel2.color = progressLabelColor;
        healthProgressBar.foregroundSprite.GetComponent<TweenColor>().enabled = CurrentState == State.UpgradeInProgress && unitSlotReal.CurrentUpgradingStat == 1; //Sets tweencolor animation only when upgrading
		// The mid sprite previews the next segment. For example, grade 2 of 6 gives 4/6 + 0.0105,
		// about 0.677.
		healthProgressBar.midSprite.fillAmount = 1f * (unitSlot.healthGrade + 2) / statLimit + progressOffset * (unitSlot.healthGrade + 1);
		healthProgressBar.midSprite.enabled = CanStatBeUpgraded (1) || unitSlotReal.CurrentUpgradingStat == 1; //Makes mid sprite visible only when we are able to upgrade or when upgrade is in progress
		healthProgressBar.progressLabel.text = currentHealthValue.FormatNumber(true);
        healthProgressBar.progressLabel2.text = "+" + (nextHealthValue - currentHealthValue).FormatNumber(true);
        healthProgressBar.progressLabel2.gameObject.SetActive (healthProgressBar.midSprite.enabled);
        // RefreshLabel receives the current and next segment numbers, counted from one.
        healthProgressBar.RefreshLabel(1, unitSlot.healthGrade + 1);
        healthProgressBar.RefreshLabel(2, unitSlot.healthGrade + 2);
		healthProgressBar.upgradeButton.gameObject.SetActive (CanStatBeUpgraded (1)); //Enables upgrade button only when we are able to upgrade

		damageProgressBar.SetDividerSprite(statLimit);
		damageProgressBar.slider.value = 1f * (unitSlot.attackGrade + 1) / statLimit + progressOffset * unitSlot.attackGrade;        
        damageProgressBar.iconSprite.color = Color.white;
        damageProgressBar.iconBackgroundSprite.color = Color.white;
        damageProgressBar.foregroundSprite.color = progressInitialColors[1][0];
        damageProgressBar.midSprite.color = progressInitialColors[1][1];
        damageProgressBar.progressLabel.color = progressLabelColor;
        damageProgressBar.progressLabel2.color = progressLabelColor;
        damageProgressBar.foregroundSprite.GetComponent<TweenColor>().enabled = CurrentState == State.UpgradeInProgress && unitSlotReal.CurrentUpgradingStat == 2; //Sets tweencolor animation only when upgrading
        damageProgressBar.midSprite.fillAmount = 1f * (unitSlot.attackGrade + 2) / statLimit + progressOffset * (unitSlot.attackGrade + 1);
		damageProgressBar.midSprite.enabled = CanStatBeUpgraded (2) || unitSlotReal.CurrentUpgradingStat == 2; //Makes mid sprite visible only when we are able to upgrade or when upgrade is in progress
		damageProgressBar.progressLabel.text = currentDamageValue.FormatNumber(true);
        damageProgressBar.progressLabel2.text = "+" + ((float)(nextDamageValue - currentDamageValue)).FormatNumber(true);
        damageProgressBar.progressLabel2.gameObject.SetActive (damageProgressBar.midSprite.enabled);
        damageProgressBar.RefreshLabel(1, unitSlot.attackGrade + 1);
        damageProgressBar.RefreshLabel(2, unitSlot.attackGrade + 2);
        damageProgressBar.upgradeButton.gameObject.SetActive (CanStatBeUpgraded (2)); //Enables upgrade button only when we are able to upgrade

        speedProgressBar.SetDividerSprite(statLimit);
		speedProgressBar.slider.value = 1f * (unitSlot.speedGrade + 1) / statLimit + progressOffset * unitSlot.speedGrade;
        speedProgressBar.iconSprite.color = Color.white;
        speedProgressBar.iconBackgroundSprite.color = Color.white;
        speedProgressBar.foregroundSprite.color = progressInitialColors[2][0];
        speedProgressBar.midSprite.color = progressInitialColors[2][1];
        speedProgressBar.progressLabel.color = progressLabelColor;
        speedProgressBar.progressLabel2.color = progressLabelColor;
        speedProgressBar.foregroundSprite.GetComponent<TweenColor>().enabled = CurrentState == State.UpgradeInProgress && unitSlotReal.CurrentUpgradingStat == 3; //Sets tweencolor animation only when upgrading
        speedProgressBar.midSprite.fillAmount = 1f * (unitSlot.speedGrade + 2) / statLimit + progressOffset * (unitSlot.speedGrade + 1);
		speedProgressBar.midSprite.enabled = CanStatBeUpgraded (3) || unitSlotReal.CurrentUpgradingStat == 3; //Makes mid sprite visible only when we are able to upgrade or when upgrade is in progress
		speedProgressBar.progressLabel.text = currentSpeedValue.FormatNumber(true);
        speedProgressBar.progressLabel2.text = "+" + (nextSpeedValue - currentSpeedValue).FormatNumber(true);
        speedProgressBar.progressLabel2.gameObject.SetActive (speedProgressBar.midSprite.enabled);
        speedProgressBar.RefreshLabel(1, unitSlot.speedGrade + 1);
        speedProgressBar.RefreshLabel(2, unitSlot.speedGrade + 2);
        speedProgressBar.upgradeButton.gameObject.SetActive (CanStatBeUpgraded (3)); //Enables upgrade button only when we are able to upgrade
		
        // A positive food price marks a hireable unit; everything else falls to the tower branch.
        if (unitModel.battleFoodPrice != null && unitModel.battleFoodPrice > 0) //isTower == false
        {
			UnitModel buildingUnit = UnitModel.GetById (unitID);			
			int productionTime = buildingUnit.productionTime.Value;
			// Production seconds are split into minutes and seconds. For example, 95 gives "1"
			// MINUTES_SHORT " 35" SECONDS_SHORT, and 40 gives only the seconds part.
			int minutes = productionTime / 60;
			productionTime %= 60;

            costHireGoldStoneTimeLabel.text = minutes > 0 ? string.Format ("{0}{1} {2}{3}",
                                                                            minutes,
                                                                            Localization.Get ("MINUTES_SHORT"),
                                                                            productionTime,
                                                                            Localization.Get ("SECONDS_SHORT")) :
                                                           string.Format ("{0}{1}",
                                                                          productionTime,
                                                                          Localization.Get ("SECONDS_SHORT"));
            costHireFoodWoodLabel.text = PlayerTownStructure.GetUnitCostFood(unitID).FormatNumber();			

			costHireGoldStoneTimeLabel.transform.parent.localScale =  Vector3.one;
            // Both branches place the cost group at x = 187, keeping the label's own y and z.
            costHireGoldStoneTimeLabel.transform.parent.localPosition = new Vector3 (187f,
                                                                                     costHireGoldStoneTimeLabel.transform.localPosition.y,
                                                                                     costHireGoldStoneTimeLabel.transform.localPosition.z);
        }
        else //isTower == true
        {
            // Towers reuse the two hire labels for their stone and wood prices instead of time and
            // food.
            costHireGoldStoneTimeLabel.text = PlayerTownStructure.GetTowerCostStone(unitID).FormatNumber();
            costHireFoodWoodLabel.text = PlayerTownStructure.GetTowerCostWood(unitID).FormatNumber();

            costHireGoldStoneTimeLabel.transform.parent.localScale = Vector3.one;
            costHireGoldStoneTimeLabel.transform.parent.localPosition = new Vector3(187f,
                                                                                     costHireGoldStoneTimeLabel.transform.localPosition.y,
                                                                                     costHireGoldStoneTimeLabel.transform.localPosition.z);
        }
        
		costSpawnLabel.text = unitModel.spawnPrice.ToString();
        // The spawn cost row is hidden when the price is zero.
        costSpawnObject.SetActive(unitModel.spawnPrice != 0);
        // Arrow visibility follows whichever page is active, so a refresh keeps the page chosen by
        // ToggleUnitInfoDescription.
        descriptionArrowRight.gameObject.SetActive (statsGrid.gameObject.activeSelf);
        descriptionArrowLeft.gameObject.SetActive (descriptionLabel.transform.parent.gameObject.activeSelf);
		if(isTower)
		{
            goldCost = 0;
            // Price tables are indexed by current level, capped at 6 for towers and 9 for units,
            // so a unit at level 10 still reads index 9.
            stoneCost = unitModel.RankTowerPricesStone[Mathf.Min(6, unitSlot.CurrentLevel)];
            woodCost = unitModel.RankTowerPricesWood[Mathf.Min(6, unitSlot.CurrentLevel)];

			trainStoneLabel.text = stoneCost.FormatNumber();
			trainWoodLabel.text = woodCost.FormatNumber();
		}
		else
		{          
            stoneCost = 0;
            woodCost = 0;

            goldCost = unitModel.RankPricesGold[Mathf.Min(9, unitSlot.CurrentLevel)];
		}
        trainStoneLabel.text = stoneCost.FormatNumber();
        trainWoodLabel.text = woodCost.FormatNumber();
        trainGoldLabel.text = goldCost.FormatNumber();
        // The training row appears only in the Upgrade state below max level. Locked, Reallocate
        // and the in-progress view hide it.
        trainObject.gameObject.SetActive (CurrentState == State.Upgrade && !maxLevelReached);
		
		unitStats.gameObject.SetActive (true);		
        // During reallocation the label shows the points left to spend, availableUnitPoints -
        // CurrentLevel + 1. For example, 4 points with the copy at level 3 leaves 2. Otherwise it
        // shows the level over maxLevel.
        currentStatGradeLabel.text = CurrentState == State.Reallocate ? string.Format("{0} {1}", Localization.Get("UNIT_POINTS"), availableUnitPoints - unitSlot.CurrentLevel + 1) :
                                                                        string.Format("{0} {1}/{2}", Localization.Get("UNIT_LEVEL"), unitSlot.CurrentLevel, maxLevel);       
        unitLevelLabel.text = unitSlot.CurrentLevel.ToString ();
		
        if(isTower)
        {
            unitStats.SetStats(unitSlot.healthGrade, unitSlot.attackGrade);
        }
        else
        {
            unitStats.SetStats(unitSlot.healthGrade, unitSlot.attackGrade, unitSlot.speedGrade);
        }

        // The slider and the finish button exist only while upgrading. The button is re-enabled
        // here because UpdateUpgradeProgress disables it during the finish animation.
        upgradeProgressSlider.gameObject.SetActive (CurrentState == State.UpgradeInProgress);
        finishUpgradeButton.isEnabled = true;
        finishUpgradeButton.gameObject.SetActive (CurrentState == State.UpgradeInProgress);
        // The instant-finish crystal price is recalculated on every refresh from the building's
        // id.
        finishUpgradeCostLabel.text = PlayerTownStructure.thisStatic.RequiredCrystalForInnerUpgradeFinish(buildingSlot.id).FormatNumber();

        // The reset price follows the same split as training: towers pay stone and wood, units pay
        // gold.
        if(isTower)
        {
            resetCostGold = 0;
            resetCostStone = unitSlot.ResetStatsCostStone;
            resetCostWood = unitSlot.ResetStatsCostWood;
        }
        else
        {
            resetCostGold = unitSlot.ResetStatsCostGold;
            resetCostStone = 0;
            resetCostWood = 0;
        }
                       
        reallocateOKButton.gameObject.SetActive (CurrentState == State.Reallocate);
		reallocateCancelButton.gameObject.SetActive (CurrentState == State.Reallocate);
		// The reallocate button needs at least one point, no running upgrade and no open
		// reallocation.
		reallocateButton.gameObject.SetActive (CurrentState != State.Reallocate &&
                                               CurrentState != State.UpgradeInProgress &&
                                               availableUnitPoints > 0);
		// Confirm is enabled only once every point is placed, that is, when the copy's level is
		// back to availableUnitPoints + 1. ReallocateConfirm repeats this check.
		reallocateOKButton.isEnabled = availableUnitPoints + 1 == unitSlot.CurrentLevel;
        reallocateCancelButton.isEnabled = true;
        reallocateOKGoldLabel.text = resetCostGold.FormatNumber();
        reallocateOKStoneLabel.text = resetCostStone.FormatNumber();
        reallocateOKWoodLabel.text = resetCostWood.FormatNumber();
        // Each price label appears only with a complete allocation and a positive cost of the kind
        // this unit pays.
        reallocateOKGoldLabel.gameObject.SetActive(availableUnitPoints + 1 == unitSlot.CurrentLevel && resetCostGold > 0 && !isTower);
        reallocateOKStoneLabel.gameObject.SetActive(availableUnitPoints + 1 == unitSlot.CurrentLevel && resetCostStone > 0 && isTower);
        reallocateOKWoodLabel.gameObject.SetActive(availableUnitPoints + 1 == unitSlot.CurrentLevel && resetCostWood > 0 && isTower);
        // The OK caption moves up to y 13 when any price label sits under it; otherwise it is
        // centered at y -1.
        reallocateOKLabel.transform.localPosition = reallocateOKGoldLabel.gameObject.activeSelf
                                                    || reallocateOKStoneLabel.gameObject.activeSelf
                                                    || reallocateOKWoodLabel.gameObject.activeSelf
                                                   ? new Vector3(0, 13, 0) : new Vector3(0, -1, 0);

        // Texts are reapplied after every refresh because the train time and the header depend on
        // the level just drawn.
        OnLocalize ();
	}

    private void RefreshClone()
    {
        // Cloning keeps edits local, and availableUnitPoints counts every level beyond the first.
        unitSlot = UserModel.Instance.GetUnitById(unitID).Clone();
        availableUnitPoints = unitSlot.CurrentLevel - 1;
    }
		
	private void ReallocateConfirm()
	{
        //Checks conditions if you are able to apply changes of reallocation
        if (CurrentState != State.Reallocate)
			return;

        if (availableUnitPoints + 1 != unitSlot.CurrentLevel)
			return;

        ResetUnitStats ();
	}   

    private void RepositionTrainValues()
    {
        // Lays out the training row. Gold or stone starts 77 past the end of the time text, wood
        // starts 52 past stone, and the group is centered in an area 188 wide.
        trainStoneLabel.gameObject.SetActive(stoneCost > 0);
        trainWoodLabel.gameObject.SetActive(woodCost > 0);
        trainGoldLabel.gameObject.SetActive(goldCost > 0);
        // The width counts time plus gold for units, or time plus stone plus wood for towers.
        float totalTextWidth = goldCost > 0 ? trainTimeLabel.printedSize.x + trainGoldLabel.printedSize.x :
                                              trainTimeLabel.printedSize.x + trainStoneLabel.printedSize.x + trainWoodLabel.printedSize.x;
        
        trainGoldLabel.gameObject.transform.localPosition = new Vector3(trainTimeLabel.gameObject.transform.localPosition.x + trainTimeLabel.printedSize.x + 77f,
                                                                            trainGoldLabel.gameObject.transform.localPosition.y,
                                                                            trainGoldLabel.gameObject.transform.localPosition.z);
        trainStoneLabel.gameObject.transform.localPosition = new Vector3(trainTimeLabel.gameObject.transform.localPosition.x + trainTimeLabel.printedSize.x + 77f,
                                                                             trainStoneLabel.gameObject.transform.localPosition.y,
                                                                             trainStoneLabel.gameObject.transform.localPosition.z);
        trainWoodLabel.gameObject.transform.localPosition = new Vector3(trainStoneLabel.gameObject.transform.localPosition.x + trainStoneLabel.printedSize.x + 52f,
                                                                            trainWoodLabel.gameObject.transform.localPosition.y,
                                                                            trainWoodLabel.gameObject.transform.localPosition.z);        
        // For example, a time label 40 wide and gold 30 wide give (188 - 147) / 2 = 20.5. A wood
        // price shifts the group 26 further left.
        float pos = (188f - (totalTextWidth + 77f)) / 2;

        if (woodCost > 0) //if wood cost present, additional offset is needed due to icon
            pos -= 26;
        
        trainCost.transform.localPosition = new Vector3(pos, trainObject.transform.localPosition.y, trainObject.transform.localPosition.z);
    }

    private void FinishUnitUpgrade()
    {
        //If can't finish upgrade
        if (!buildingSlot.IsInnerUpgrading)
        {
            // Without a running inner upgrade on the building there is nothing to finish.
            return;
        }

        //Stores current upgrade end time in case we wont afford to pay for fast finishing the upgrade
        var endTime_ = buildingSlot.innerUpgradeEndTime;

        //Cost of finishing the upgrade instantly
        var required_crystals_ = PlayerTownStructure.thisStatic.RequiredCrystalForInnerUpgradeFinish(buildingSlot.id);

        //Amount of crystals user have left after finishing upgrade
        int diff_ = UserModel.Instance.wallet.crystal - required_crystals_;

        //Shows error message in case of lacking resources
        if (diff_ < 0)
        {
            // The shortfall goes to the buy-crystals dialog; for example, a price of 50 with 30
            // crystals passes 20.
            PlayerTownStructure.thisStatic.showMeHow.SetBuyCrystals (-diff_);
            return;
        }

        // The attached component is also how Refresh and UpdateUpgradeProgress detect the running
        // finish animation. Refresh stops it once the state leaves UpgradeInProgress.
        var animation = upgradeProgressSlider.gameObject.AddComponent<LerpSliderAnimation>();
        int time = buildingSlot.UpgradeRemainedSeconds;
        animation.StartTimeAnimation(upgradeProgressSlider, upgradeProgressLabel, time, 1.5f, null, null);

        //Finishes the inner upgrade instantly
        buildingSlot.FinishUpgradeNow (()=>
        {
            // The unit id is read from the building when the callback runs, so it names whichever
            // unit the building is upgrading. The analytics tower or unit split uses that id too.
            int unitIdToFinish = buildingSlot.innerUpgradeID;
            var command_ = new FinishUnitUpgradeCommand (unitIdToFinish, UserModel.Instance.GetUnitById(unitIdToFinish).CurrentUpgradingStat);
            command_.Run (

                delegate
                {
                    // The optimistic step clears the building timer and leaves the in-progress
                    // view right away.
                    buildingSlot.innerUpgradeEndTime = null;
                    CurrentState = IsLocked ? State.Locked : State.Upgrade;
                    return true;
                },

                delegate (FinishUnitUpgradeResult a)
                {
                    // On success the counters and the building menu are re-synced. Analytics is
                    // sent only outside the tutorial and for users who are not testers.
                    CurrentState = IsLocked ? State.Locked : State.Upgrade;
                    PlayerTownStructure.thisStatic.UpdateResources();
                    PlayerTownStructure.thisStatic.crystals.FinishAnimation();
                    PlayerTownStructure.thisStatic.ResourceCountUpdate (UserModel.Instance.wallet);

                    PlayerTownStructure.thisStatic.buildingMenu.LabelsRefresh();
                    PlayerTownStructure.thisStatic.buildingMenu.Refresh();

                    if(UserModel.Instance != null && !PlayerTownStructure.IsTutorial && !UserModel.Instance.tester)
                    {
                        bool unitIsTower = UnitModel.idToType[unitIdToFinish] == UnitType.Tower;

                        if(unitIsTower) //Tower IAP
                        {
                            DevToDevSDK.InAppPurchase("finish", "tower", 1, required_crystals_, "crystals");
                        }
                        else //Unit IAP
                        {
                            DevToDevSDK.InAppPurchase("finish", "unit", 1, required_crystals_, "crystals");
                        }
                    }

                },

                delegate (RestError error)
                {
                    // On error the saved end time is restored so the timer resumes, and the
                    // counters are reset to the wallet before the message is shown.
                    buildingSlot.innerUpgradeEndTime = endTime_;
                    buildingSlot.UpdateUpgradeProgress();
                    PlayerTownStructure.thisStatic.UpdateResources();
                    PlayerTownStructure.thisStatic.crystals.FinishAnimation();
                    PlayerTownStructure.thisStatic.ResourceCountUpdate (UserModel.Instance.wallet);
                    PlayerTownStructure.thisStatic.buildingMenu.LabelsRefresh();
                    PlayerTownStructure.thisStatic.buildingMenu.Refresh();
                    CurrentState = IsLocked ? State.Locked : State.Upgrade;
                    error.Show();
                }
            );
        });
    }

    private Boolean CanStatBeUpgraded(int statType)
    {
        // Shared by the bar buttons, the mid sprite and reallocation. Only the Upgrade and
        // Reallocate states allow an upgrade, and never at max level.
        if (CurrentState != State.Upgrade &&
            CurrentState != State.Reallocate)
        {
            return false;
        }
            
        if (unitSlot.IsMaxLevel)
        {
            return false;
        }

        // The top grade is statLimit - 1: with 6 segments grade 5 is final, with 5 segments grade
        // 4 is final.
        if (unitSlot.stats[statType-1].grade + 1 >= statLimit)
            return false;

        // In Reallocate a stat can grow only while points remain, that is, while the copy's level
        // minus one is below availableUnitPoints.
        if (CurrentState == State.Reallocate &&
            unitSlot.CurrentLevel - 1 >= availableUnitPoints)
        {
            return false;
        }

        return true;
    }

    private void ShowUpgradeUnitStatSMH(int statType)
    {
        if (CurrentState == State.UpgradeInProgress)
            return;

        if (CurrentState == State.Reallocate)
        {
            // In Reallocate a click only raises the copy's grade and redraws; nothing is sent
            // until Confirm.
            unitSlot.stats[statType - 1].grade += 1;
            Refresh();
        }
        else
            if (CurrentState == State.Upgrade)
            {

                // Reasons other than the two checked below fall through to the confirmation
                // dialog.
                if (!unitSlot.CanBeTrained) //If unit can't be trained show error windows and enhanced offers, otherwise show how many resources it will take to upgrade
                {
                    //If upgrade of the workshop is in progress
                    if (unitSlot.canNotBeTrainedReason == UnitSlot.CanNotBeFinishedReason.HireBuildingIsUpgraded)
                    {
                        PlayerTownStructure.thisStatic.showMeHow.SetUpgradeRestricted(Localization.Get("UNIT_BUILDING_UPGRADE_IN_PROGRESS"), ShowBuildingUpgradeInProgress);
                        return;
                    }

                    //If another upgrade in progress
                    if (unitSlot.canNotBeTrainedReason == UnitSlot.CanNotBeFinishedReason.AnotherUpgradeInProgress)
                    {
                        PlayerTownStructure.thisStatic.showMeHow.SetUpgradeRestricted(Localization.Get("ANOTHER_UPGRADE_IN_PROGRESS"), ShowAnotherUpgradeIsActive);
                        return;
                    }
                }
                
                // The costs are the ones computed by the last Refresh; on confirm, UpgradeUnitStat
                // checks them against the wallet.
                PlayerTownStructure.thisStatic.showMeHow.SetConfirmUpgrade(stoneCost, woodCost, goldCost, () => { UpgradeUnitStat(statType); });            
            }
    }

    private void ShowWorkshopRequired()
    {
        CoroutineHandler.StartCoroutine_Static(DbShowMeHow.UnitTraining_BuildingLevelRequired(13));
    }

    private void ShowAnotherUpgradeIsActive()
    {
        // Both restriction dialogs start the same coroutine for this unit's id.
        CoroutineHandler.StartCoroutine_Static(DbShowMeHow.UnitTraining_FinishCurrentUpgrade(unitSlot.id));
    }

    private void ShowBuildingUpgradeInProgress()
    {
        CoroutineHandler.StartCoroutine_Static(DbShowMeHow.UnitTraining_FinishCurrentUpgrade(unitSlot.id));
    }

    private void ToggleUnitInfoDescription(GameObject owner)
    {
        // Flips between the description page and the stats page; the stripes and arrows then
        // follow whichever page is active.
        descriptionLabel.transform.parent.gameObject.SetActive(!descriptionLabel.transform.parent.gameObject.activeSelf);
        statsGrid.gameObject.SetActive(!statsGrid.gameObject.activeSelf);
        statsStripes.gameObject.SetActive (statsGrid.gameObject.activeSelf);
        descriptionArrowRight.gameObject.SetActive(statsGrid.gameObject.activeSelf);
        descriptionArrowLeft.gameObject.SetActive(descriptionLabel.transform.parent.gameObject.activeSelf);
    }

    private void UpgradeUnitStat(int statType)
	{
        // Pays what the wallet holds and offers crystals for the rest. For example, goldCost 500
        // with 300 gold gives needGold 200 and spentGold 300.
        var wallet = UserModel.Instance.wallet;
        int currentGold = wallet.gold;
        int currentStone = wallet.stone;
        int currentWood = wallet.wood;

        //If there is not enough gold or cyrstals, show enough resources and convert crystals window
        if (goldCost > currentGold || stoneCost > currentStone || woodCost > currentWood)
        {
            int needGold = Math.Max (0, goldCost - currentGold);
            int needStone = Math.Max (0, stoneCost - currentStone);            
            int needWood = Math.Max (0, woodCost - currentWood);

            spentGold = goldCost - needGold;
            spentStone = stoneCost - needStone;
            spentWood = woodCost - needWood;
            // SetBuyResources takes gold, a zero slot, wood and then stone, and its return value
            // is kept as the crystal amount spent.
            spentCrystals = PlayerTownStructure.thisStatic.showMeHow.SetBuyResources (needGold,
                                                                                      0,
                                                                                      needWood,
                                                                                      needStone,
                                                                                      ()=>{ ConvertWindowCallback(needGold, needStone, needWood, statType, false); });
            return;
        }
        
        // The wallet covers the full price, so no crystals are used.
        spentGold = goldCost;
        spentStone = stoneCost;
        spentWood = woodCost;
        spentCrystals = 0;
           
		UpgradeUnitCommand (statType);
	}

    private void ResetUnitStats()
    {
        // Same partial-payment flow as UpgradeUnitStat, using the reset prices and ending in
        // ResetStatsCommand.
        var wallet = UserModel.Instance.wallet;
        int currentGold = wallet.gold;
        int currentStone = wallet.stone;
        int currentWood = wallet.wood;
        
        //If there is not enought gold or crystals show enough resources and convert crystals window
        if (resetCostGold > currentGold || resetCostStone > currentStone || resetCostWood > currentWood)
        {
            int needGold = Math.Max(0, resetCostGold - currentGold);
            int needStone=Math.Max(0, resetCostStone-currentStone);
            int needWood = Math.Max(0, resetCostWood - currentWood);

            spentGold = resetCostGold - needGold;
            spentStone = resetCostStone - needStone;
            spentWood = resetCostWood - needWood;
            spentCrystals = PlayerTownStructure.thisStatic.showMeHow.SetBuyResources(needGold,
                                                                                     0,
                                                                                     needWood,
                                                                                     needStone,
                                                                                     () => { ConvertWindowCallback(needGold, needStone, needWood, 0, true); });

            return;
        }

        spentGold = resetCostGold;
        spentStone = resetCostStone;
        spentWood = resetCostWood;
        spentCrystals = 0;

        ResetStatsCommand();
    }

    private void ConvertWindowCallback(int needGold, int needStone, int needWood, int statType, bool reset)
    {
        // Re-checks crystals after the exchange, using the same argument order as SetBuyResources.
        // A negative remainder opens buy-crystals with the shortfall; for example, -15 asks for
        // 15.
        int remainedCrystals = ProjectSettingsDbResources.GetRemainedCrystalsAfterExchange(needGold, 0, needWood, needStone);
                                                                                           
        if (remainedCrystals >= 0)
        {
            // statType is not used for resets.
            if (reset) //In case of resetting unit stats
            {
                ResetStatsCommand();
                return;
            }

            UpgradeUnitCommand(statType); //In case of upgrading unit stats
        }
        else
        {
            PlayerTownStructure.thisStatic.showMeHow.SetBuyCrystals(-remainedCrystals);
        }
    }

    private void UpgradeUnitCommand(int statType)
    {
        // Requests the copy's grade + 1 for this stat; for example, health at grade 2 requests 3.
        int initialLevel = unitSlot.stats[statType-1].grade;
        int nextlevel = initialLevel + 1;
        var upgradeCommand = new UnitUpgradeCommand (unitID, statType, nextlevel);
        upgradeCommand.Run (
		
			delegate
			{				
				//Updating client state before server is responding
				PlayerTownStructure.thisStatic.gold.AnimateByValue(-spentGold, 1.5f);
                PlayerTownStructure.thisStatic.stone.AnimateByValue(-spentStone, 1.5f);
                PlayerTownStructure.thisStatic.wood.AnimateByValue(-spentWood, 1.5f);
                PlayerTownStructure.thisStatic.crystals.AnimateByValue(-spentCrystals, 1.5f);               
                // Local end time in milliseconds: the rank time is in minutes times 60,000. For
                // example, 30 puts the end 1,800,000 ms after Server.Now.
                unitSlot.stats[statType - 1].upgradeEndTime = Server.Now + unitModel.RanksTimes[unitSlot.CurrentLevel] * 60 * 1000;
                PlayerTownStructure.thisStatic.buildingMenu.Refresh ();
				PlayerTownStructure.thisStatic.buildingMenu.UpgradeButtonDisable ();

				return true;
			},

			delegate (UnitUpgradeResult a)
			{
                // Success switches to the in-progress view and refreshes the town's unitInfo
                // reference, then re-syncs the counters to the wallet.
                CurrentState = State.UpgradeInProgress;
                PlayerTownStructure.thisStatic.unitInfo.Refresh ();
                var wallet = UserModel.Instance.wallet;
                				
				PlayerTownStructure.thisStatic.buildingMenu.Refresh ();
                PlayerTownStructure.thisStatic.ResourceCountUpdate (wallet);               

                // Analytics reports only the resource kinds actually paid, and is skipped in the
                // tutorial and for testers.
                if (UserModel.Instance != null && !PlayerTownStructure.IsTutorial && !UserModel.Instance.tester)
                {
                    bool unitIsTower = UnitModel.idToType[unitID] == UnitType.Tower;

                    if(unitIsTower)
                    {
                        Dictionary<string, int> data = new Dictionary<string, int>();
                        if (spentStone > 0)
                            data.Add("stone", spentStone);
                        if (spentWood > 0)
                            data.Add("wood", spentWood);
                        if (spentCrystals > 0)
                            data.Add("crystals", spentCrystals);

                        DevToDevSDK.InAppPurchase("upgrade", "tower", 1, data);
                    }
                    else
                    {
                        Dictionary<string, int> data = new Dictionary<string, int>();
                        if (spentGold > 0)
                            data.Add("gold", spentGold);
                        if (spentCrystals > 0)
                            data.Add("crystals", spentCrystals);

                        DevToDevSDK.InAppPurchase("upgrade", "unit", 1, data);
                    }
                }
			},

			delegate (RestError a)
			{
                // On error the counter animations end and the counters re-sync to the wallet
                // before the window returns to Upgrade or Locked.
                var wallet = UserModel.Instance.wallet;				
                PlayerTownStructure.thisStatic.gold.FinishAnimation();
                PlayerTownStructure.thisStatic.stone.FinishAnimation();
                PlayerTownStructure.thisStatic.wood.FinishAnimation();
                PlayerTownStructure.thisStatic.crystals.FinishAnimation();
                PlayerTownStructure.thisStatic.ResourceCountUpdate (wallet);               
                PlayerTownStructure.thisStatic.unitInfo.Refresh ();
                CurrentState = IsLocked ? State.Locked : State.Upgrade;
            }
		);
    }

    private void ResetStatsCommand()
    {
        // Sends the copy's grades: three for units, and only health and attack for towers, since
        // index 2 (speed) is skipped.
        bool isTower = UnitType.Tower == UnitModel.idToType[unitID];
        var grades = new List<int>();
        for (int i = 0; i < 3; ++i)
        {
            if (isTower && i == 2)
                continue;

            grades.Add(unitSlot.stats[i].grade);
        }
        var command = new UnitReallocateStatsCommand(unitSlot.id, grades);
        command.Run(

            delegate
            {
                // OK and Cancel stay disabled while the request is out and are re-enabled only on
                // error. Success leaves Reallocate, which hides them.
                reallocateOKButton.isEnabled = false;
                reallocateCancelButton.isEnabled = false;
                PlayerTownStructure.thisStatic.gold.AnimateByValue(-spentGold, 1.5f);
                PlayerTownStructure.thisStatic.stone.AnimateByValue(-spentStone, 1.5f);
                PlayerTownStructure.thisStatic.wood.AnimateByValue(-spentWood, 1.5f);
                PlayerTownStructure.thisStatic.crystals.AnimateByValue(-spentCrystals, 1.5f);

                return true;
            },

            delegate (UnitReallocateStatsResult a)
            {
                PlayerTownStructure.thisStatic.ResourceCountUpdate(UserModel.Instance.wallet);
                // Leaving Reallocate re-clones the slot from the user model.
                CurrentState = IsLocked ? State.Locked : State.Upgrade;

                if (UserModel.Instance != null && !PlayerTownStructure.IsTutorial && !UserModel.Instance.tester)
                {
                    if (isTower) //Tower IAP
                    {
                        Dictionary<string, int> data = new Dictionary<string, int>();
                        if (spentStone > 0)
                            data.Add("stone", spentStone);
                        if (spentWood > 0)
                            data.Add("wood", spentWood);
                        if (spentCrystals > 0)
                            data.Add("crystals", spentCrystals);

                        DevToDevSDK.InAppPurchase("reset", "tower", 1, data);
                    }
                    else //Unit IAP
                    {
                        Dictionary<string, int> data = new Dictionary<string, int>();
                        if (spentGold > 0)
                            data.Add("gold", spentGold);
                        if (spentCrystals > 0)
                            data.Add("crystals", spentCrystals);

                        DevToDevSDK.InAppPurchase("reset", "unit", 1, data);
                    }
                }
            },

            delegate (RestError a)
            {
                reallocateOKButton.isEnabled = true;
                reallocateCancelButton.isEnabled = true;
                PlayerTownStructure.thisStatic.gold.FinishAnimation();
                PlayerTownStructure.thisStatic.stone.FinishAnimation();
                PlayerTownStructure.thisStatic.wood.FinishAnimation();
                PlayerTownStructure.thisStatic.crystals.FinishAnimation();
                PlayerTownStructure.thisStatic.ResourceCountUpdate(UserModel.Instance.wallet);
            }
        );
    }
		
	private void OnLocalize()
	{
		// Writes every language-dependent text. It needs unitModel and unitSlot, so it runs only
		// after Set; OnEnable guards this.
		bool isTower = UnitType.Tower == UnitModel.idToType[unitID];
		bool isMaxLevel = unitSlot.IsMaxLevel;
        
        if(windowsPanel == null)
        {
            windowsPanel = FindObjectOfType<WindowsPanel>();
        }

        if (!isMaxLevel)
        {
			// The rank time index is capped at 6 for towers and 9 for units. The whole block is
			// skipped at max level.
			int maxLevel = isTower ? 6 : 9;
			int trainTime = unitModel.RanksTimes[Mathf.Min (maxLevel, unitSlot.CurrentLevel)];
			// Rank time is treated as minutes and shown as hours and minutes. For example, 90
			// gives "1" HOURS_SHORT " 30" MINUTES_SHORT, and 45 gives "45" MINUTES_SHORT.
			int minutes = trainTime / 60;
			trainTime %= 60;
            trainTimeLabel.text = minutes > 0 ? string.Format ("{0}{1} {2}{3}",  minutes,  Localization.Get ("HOURS_SHORT"), trainTime, Localization.Get ("MINUTES_SHORT")) :
                                                string.Format ("{0}{1}", trainTime, Localization.Get ("MINUTES_SHORT"));
            
            RepositionTrainValues();
        }

        // Locked or max-level units get the plain info caption. Others get the upgrade caption
        // with the next level, capped at 10.
        if (IsLocked || isMaxLevel) //if unit is locked
        {
            windowsPanel.sharedGroup.headerLabel.text = isTower ? Localization.Get("WINDOW_CAPTION_TOWER_INFO") : Localization.Get ("WINDOW_CAPTION_UNIT_INFO");
        }
        else
        {
            windowsPanel.sharedGroup.headerLabel.text = isTower ? string.Format(Localization.Get("WINDOW_CAPTION_TOWER_UPGRADE"), Math.Min(unitSlot.CurrentLevel + 1, 10)) :
                                                                  string.Format (Localization.Get ("WINDOW_CAPTION_UNIT_UPGRADE"), Math.Min(unitSlot.CurrentLevel + 1, 10));
        }		

		// Keys are built from the unit id and from uppercased enum names of the favoured enemy,
		// attack type and attack distance.
		unitLabel.text = Localization.Get (string.Format ("UNIT_CAPTION_{0}", unitSlot.id));
		descriptionLabel.text = Localization.Get (string.Format ("UNIT_DESCRIPTION_{0}", unitSlot.id));
		favoredEnemyLabel.text = Localization.Get (string.Format ("UNIT_TYPE_{0}", UnitModel.idToFavouredEnemy [unitSlot.id].ToString().ToUpper()));
		attackTypeLabel.text = Localization.Get (string.Format ("UNIT_ATTACK_TYPE_{0}", UnitModel.idToAttackType [unitSlot.id].ToString ().ToUpper ()));
		attackDistanceLabel.text = Localization.Get (string.Format ("UNIT_ATTACK_DISTANCE_{0}", UnitModel.idToAttackDistance [unitSlot.id].ToString ().ToUpper ()));
    }

	private void ShowClick()
	{			
		// The show button starts the building-level guidance coroutine for the current unit id.
		CoroutineHandler.StartCoroutine_Static (DbShowMeHow.UnitTraining_BuildingLevelRequired (unitID));
	}
}
