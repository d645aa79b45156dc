/*
 * Drives the town building info window. Set loads a building's user slot and content model, hides
 * every widget, fills the building's entry through one of the Refresh methods, picks a State,
 * shows only that state's widgets, and then lets OnLocalize write the texts. OpenWindow and Scroll
 * show the window or move to a neighbouring building, then start UpdateTexture, which fades in
 * pictures of the current and next grade once the camera and panel have settled. Each LateUpdate
 * advances the upgrade progress bar and recomputes the crystal cost that FinishBuildingUpgrade
 * checks before it finishes an upgrade through a command that keeps or rolls back a local grade
 * bump. Slot grades count built levels, so grades[grade - 1] describes the current level and
 * grades[grade] describes the next one.
 */
using DevToDev;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;
using System.Linq;
using models;
using models.content;
using models.content.building;
using models.content.town;
using TownModel = models.content.town.TownModel;
using models.user;
using models.user.building;

/// <summary>
/// Until Set has run, slot, model and entry are null. UpdateUpgradeProgress waits for a non-zero
/// buildingId and OnLocalize waits for a non-null entry before touching them.
/// </summary>
public class UITownBuildingInfoWindow : MonoBehaviour
{
    /// <summary>
    /// Duration in seconds for every progress bar animation the Refresh methods start. The
    /// finish-upgrade slider animation uses its own 1.5 seconds instead.
    /// </summary>
    private const float ANIMATION_TIME = .9f;

    //texture containers
    public UITexture buildingTexture;
    /// <summary>
    /// Holds the next grade's picture beside buildingTexture. At maximum grade it stays empty and
    /// transparent.
    /// </summary>
    public UITexture buildingNextTexture;

    //buttons
    public UITownBuildingInfoWindowUpgradeButton upgradeButton;
    public UITownBuildingInfoWindowShowButton showButton;

    //labels
    public GameObject upgradeTimeContainer;
    public UILabel upgradeTimeCaption;
    public UILabel upgradeTimeLabel;
    /// <summary>
    /// Shows the lock reason, which OnLocalize fills from slot.canNotBeUpgradedReason. It is only
    /// visible in the UpgradeNotAvailable state.
    /// </summary>
    public UILabel castleUpgradeLabel;
    public UILabel infoLabel;
    public UILabel maxLevelLabel;
    /// <summary>
    /// UpdateUpgradeProgress rewrites this price every frame while an upgrade is running.
    /// </summary>
    public UILabel finishUpgradeCrystalCostLabel;
    /// <summary>
    /// Countdown text under progressSlider, written per frame by UpdateUpgradeProgress unless a
    /// slider animation is attached.
    /// </summary>
    public UILabel upgradeTimeRemainsLabel;

    //lock upgrade objects
    public UISprite redBackground;
    
    //arrows
    public UISprite scrollArrowLeft;
    public UISprite scrollArrowRight;

    //building upgraging objects
    public UIButton finishUpgradeButton;
    /// <summary>
    /// Filled with elapsed upgrade time divided by total upgrade time. FinishBuildingUpgrade also
    /// animates it.
    /// </summary>
    public UISlider progressSlider;

    //building entries
    private UITownBuildingInfoWindowEntry entry;

    /// <summary>
    /// Set indexes this list by building id minus one, so element k serves building k + 1. Null
    /// elements are allowed; they are skipped when hiding and leave the window without a detail
    /// entry.
    /// </summary>
    public List<UITownBuildingInfoWindowEntry> entries;

    /// <summary>
    /// Shared grid of units already unlocked. It is shown for unit buildings and the workshop, and
    /// at maximum grade it widens to fill the space of the hidden next-level entry.
    /// </summary>
    public UITownBuildingInfoWindowEntry unitsEntry;

    /// <summary>
    /// Replaces entries[id - 1] as the detail entry when the workshop (id 10) is shown.
    /// </summary>
    public UITownBuildingInfoWindowEntry towersEntry;

    /// <summary>
    /// Grid of spells unlocked so far, shown only by RefreshSpell.
    /// </summary>
    public UITownBuildingInfoWindowEntry spellsEntry;

    //window
    [HideInInspector]
    public State thisState = State.UpgradeAvailable;

    /// <summary>
    /// Fetched lazily from this object the first time OpenWindow runs.
    /// </summary>
    private Window window;

	/// <summary>
	/// Found lazily by OpenWindow or OnLocalize. UpdateTexture reads its UIPanel alpha, so one of
	/// those must have run before the coroutine reaches that point.
	/// </summary>
	private WindowsPanel windowsPanel;

    [HideInInspector]
    public BuildingSlot slot = null;
    [HideInInspector]
    public BuildingModel model = null;

    /// <summary>
    /// These flags are recomputed from the model's building id on every Set.
    /// </summary>
    private bool isSpellTower = false;
    private bool isEmbassy = false;
    private bool isWorkshop = false;

    //
    private Grade buildingGrade;
    /// <summary>
    /// Set to -1 when the next grade record has no castle requirement. Only the OnLocalize lock
    /// message prints it.
    /// </summary>
    private int requiredCastleLevel;
    /// <summary>
    /// Set to -1 when there is no player level requirement. Like the castle level, it is only shown
    /// in the lock message.
    /// </summary>
    private int requiredPlayerLevel;

    /// <summary>
    /// Set chooses the state from the slot's flags, and the state decides which widget group is
    /// switched on.
    /// </summary>
    public enum State
    {
        UpgradeAvailable,
        UpgradeNotAvailable,
        UpgradeInProgress,
        MaximumGrade
    }

    /// <summary>
    /// Stays zero until the first Set, which keeps UpdateUpgradeProgress idle before any building
    /// has been loaded.
    /// </summary>
    private int buildingId = 0;

    /// <summary>
    /// RefreshResource assigns the PlayerTownStructure collect marker that matches the building's
    /// resource type.
    /// </summary>
    private UITownMapBuildingStructureResource collectResource;

    /// <summary>
    /// Created in Awake by adding listener components to the arrow sprites.
    /// </summary>
    UIEventListener scrollArrowRightListener;
    UIEventListener scrollArrowLeftListener;

    /// <summary>
    /// The finish price last shown on the button. It is refreshed each frame while upgrading;
    /// FinishBuildingUpgrade compares the wallet against it and reports it to analytics.
    /// </summary>
    private int requiredCrystalLabelValue;

    /// <summary>
    /// Index 0 places the current picture on the left so the next grade's picture fits beside it.
    /// Index 1 centres it when there is no next grade.
    /// </summary>
    private Vector3[] currentBuildingTexturePositions = new []
    {
        new Vector3(-214, 140, 0),
        new Vector3(0, 140, 0)
    };

    /// <summary>
    /// Activates the window through the windows panel only if it is inactive, so a repeat call just
    /// updates the header and back-button flags and restarts the texture coroutine.
    /// </summary>
    public void OpenWindow(bool showBackButton = false)
    {
        if (window == null)
        {
            window = GetComponent<Window>();
        }
        window.useHeader = false;
        window.useBackButton = showBackButton;
        
        if (!window.gameObject.activeSelf)
        {
            if (windowsPanel == null)
            {
                windowsPanel = FindObjectOfType<WindowsPanel>();
            }
            windowsPanel.Activate(window, null);
        }
        
        //coroutine
        CoroutineHandler.StartCoroutine_Static(UpdateTexture());
    }

    /// <summary>
    /// Rebuilds the whole window for a building id. Scroll, both finish-upgrade callbacks and
    /// UpdateUpgradeProgress call it when the building changes or its upgrade ends. The id must be
    /// known to UserModel and BuildingModel and, except for the workshop, must index entries at id
    /// - 1.
    /// </summary>
    public void Set(int id)
    {
        buildingId = id;

        //providing button's buildingid
        upgradeButton.buildingID = id;
        showButton.buildingID = id;

        
        for (int i = 0; i < entries.Count; i++)
        {
            // Every entry is stamped with the building id cast to BuildingName, not only the entry
            // that will be shown.
            entries[i].buildingName = (BuildingName) id;
        }

        //updating local values
        slot = UserModel.Instance.GetBuildingWithId(id);
        model = BuildingModel.GetById(id);
        // This is the next level's record, clamped at the top. With 5 records, grade 2 picks
        // grades[2] (level 3) and grade 5 is clamped to grades[4].
        buildingGrade = model.grades[Mathf.Min(model.grades.Count-1, slot.grade)];
        requiredCastleLevel = buildingGrade.requiredCastleLevel ?? -1;
        requiredPlayerLevel = buildingGrade.requiredLevel ?? -1;

        //disabling all gameobjects into windows (prefab has all)
        upgradeButton.gameObject.SetActive(false);
        // Everything, including upgradeButton just above, is hidden first. That way each state and
        // building type below only has to switch on its own widgets, and nothing carries over from
        // the previously shown building.
        upgradeTimeLabel.gameObject.SetActive(false);
        infoLabel.gameObject.SetActive(false);
        maxLevelLabel.gameObject.SetActive(false);
        redBackground.gameObject.SetActive(false);
        castleUpgradeLabel.gameObject.SetActive(false);
        showButton.gameObject.SetActive(false);
        progressSlider.gameObject.SetActive(false);
        finishUpgradeButton.gameObject.SetActive(false);

        //disabling all entries
        for (int i = 0; i < entries.Count; i++)
        {
            if (entries[i] != null)
            {
                entries[i].gameObject.SetActive(false);
            }

        }
        unitsEntry.gameObject.SetActive(false);
        spellsEntry.gameObject.SetActive(false);
        towersEntry.gameObject.SetActive(false);

        // 6 is the same spell tower id that RefreshSpell and OnLocalize look up directly.
        isSpellTower = model.buildingId == 6;
        isEmbassy = BuildingModel.embassies.Contains(model.buildingId);
        isWorkshop = model.buildingId == 10;
        var isUnitBuilding = BuildingModel.unitBuildings.Contains(model.buildingId);

        // The workshop uses towersEntry as its detail panel. Every other id reads entries[id - 1],
        // which throws if the id falls outside the list.
        if(isWorkshop)
        {
            entry = towersEntry;
        } else
        {
            entry = entries[id - 1];
        }

        //switching entering type
        if (entry != null)
        {
            // Ids 1 to 11 choose the Refresh method. A null entry skips all of them, and an id
            // without a case fills nothing.
            switch (id)
            {
                case 1:
                    RefreshCastle();
                    break;
                case 2:
                case 3:
                case 4:
                case 5:
                    RefreshResource();
                    break;
                case 6:
                    RefreshSpell();
                    break;
                case 7:
                case 8:
                case 9:
                case 10:
                    RefreshUnit();
                    break;
                case 11: 
                    RefreshGarrison();
                    break;
            }
        }


        //mapping states
        if (slot.IsBuildingUpgrading)
        {
            // These checks run in order and the later match wins: an upgradable slot becomes
            // UpgradeAvailable even if it also reports upgrading, and a grade equal to the record
            // count overrides both. The last test catches every remaining combination, so
            // thisState is always rewritten.
            thisState = State.UpgradeInProgress;
        }
        if (slot.CanBeUpgraded)
        {
            thisState = State.UpgradeAvailable;
        }
        if (slot.grade == model.grades.Count)
        {
            thisState = State.MaximumGrade;
        }
        if (!slot.CanBeUpgraded &&
            !slot.IsBuildingUpgrading &&
            slot.grade != model.grades.Count)
        {
            thisState = State.UpgradeNotAvailable;
        }

        //updating upgrade prices
        var itemGrade = model.grades[Mathf.Min(model.grades.Count-1, (slot.grade < 1) ? 0 : slot.grade)];
        var woodPrice = itemGrade.upgradeWoodPrice.Value;
        var stonePrice = itemGrade.upgradeStonePrice.Value;
        
        upgradeButton.SetValues(stonePrice, woodPrice);

        //enabling objects using buttons
        switch (thisState)
        {
            case State.UpgradeAvailable:
                upgradeButton.gameObject.SetActive(true);
                upgradeTimeLabel.gameObject.SetActive(true);
                // Only the available state marks the building as seen in the upgrade checker.
                AvailableUpgradesChecker.thisStatic.MarkBuildingRead(id);
                break;
            case State.UpgradeInProgress:
                
                // The slider and crystal price for this state are filled every frame by
                // UpdateUpgradeProgress, not here.
                progressSlider.gameObject.SetActive(true);
                finishUpgradeButton.gameObject.SetActive(true);

                break;
            case State.UpgradeNotAvailable:
                redBackground.gameObject.SetActive(true);
                castleUpgradeLabel.gameObject.SetActive(true);
                showButton.gameObject.SetActive(true);
                break;
            case State.MaximumGrade:
                infoLabel.gameObject.SetActive(true);
                maxLevelLabel.gameObject.SetActive(true);
                break;
        }

        // Runs last because the texts depend on the slot, model, entry and required levels set
        // above.
        OnLocalize();
    }

    /// <summary>
    /// Wires the scroll arrows and the finish button once. EventDelegate.Set replaces any handlers
    /// already on the button's onClick list.
    /// </summary>
    void Awake()
    {
        scrollArrowRightListener = scrollArrowRight.gameObject.AddComponent<UIEventListener>();
        scrollArrowRightListener.onClick += ScrollRightClick;

        scrollArrowLeftListener = scrollArrowLeft.gameObject.AddComponent<UIEventListener>();
        scrollArrowLeftListener.onClick += ScrollLeftClick;

         EventDelegate.Set(finishUpgradeButton.onClick, () =>
         {
             FinishBuildingUpgrade();
         });
    }

    private void ScrollRightClick(GameObject owner)
    {
        Scroll(true);
    }

    private void ScrollLeftClick(GameObject owner)
    {
        Scroll(false);
    }

    /// <summary>
    /// Moves the window to the neighbouring building id that UITownMapBuildings supplies, then
    /// restarts the picture coroutine for it.
    /// </summary>
    void Scroll(bool next)
    {
        int newBuildingId = next 
            ? UITownMapBuildings.thisStatic.GetNextBuildingId(buildingId) 
            : UITownMapBuildings.thisStatic.GetPreviousBuildingId(buildingId);
        slot = UserModel.Instance.GetBuildingWithId(newBuildingId);
        // Uses the old buildingId to find the map building that scrolls the view, so this call
        // must come before Set overwrites buildingId.
        UITownMapBuildings.thisStatic.GetBuilding(buildingId).ScrollToBuilding(newBuildingId, true);
        Set(newBuildingId);
        PlayerTownStructure.thisStatic.buildingMenu.ToggleScrollArrows(false);

        //coroutine
        CoroutineHandler.StartCoroutine_Static(UpdateTexture());
    }

    /// <summary>
    /// Spends crystals to end the running upgrade at once. It checks the wallet against the cost
    /// UpdateUpgradeProgress last computed and plays a 1.5 second slider animation. It then gives
    /// slot.FinishUpgradeNow a callback that runs FinishBuildingUpgradeCommand with an apply step,
    /// a success step and an error step.
    /// </summary>
    private void FinishBuildingUpgrade()
	{
		if (!slot.IsBuildingUpgrading)
		{
			return;
		}
		
		// Kept so the error step can restore the slot's upgrade end time.
		var previousUpgradeEndTime = slot.upgradeEndTime;

		var r = this.requiredCrystalLabelValue;
        var crystalsRemained = UserModel.Instance.wallet.crystal - r;
		// Example: a wallet of 10 against a cost of 25 leaves -15, so the buy-crystals prompt is
		// asked for 15 and the method stops.
		if (crystalsRemained < 0)
		{
			PlayerTownStructure.thisStatic.showMeHow.SetBuyCrystals(-crystalsRemained);
			return;
		}

		// While this component sits on the slider, UpdateUpgradeProgress stops writing the slider
		// and countdown, so the animation is not overwritten each frame.
		var timeAnimation = this.progressSlider.gameObject.AddComponent<LerpSliderAnimation>();
		var upgradeSeconds = slot.UpgradeRemainedSeconds;
		timeAnimation.StartTimeAnimation(this.progressSlider, this.upgradeTimeRemainsLabel, upgradeSeconds, 1.5f, null, null);

        // Filled inside the apply step with the grade from before the bump, so the error step can
        // put it back.
        var previousGrade = 0;
		this.slot.FinishUpgradeNow(() =>
		{
		    var command = new FinishBuildingUpgradeCommand(buildingId);
			command.Run(
				() =>
				{
					if (crystalsRemained < 0)
					{
						PlayerTownStructure.thisStatic.showMeHow.SetBuyCrystals(-crystalsRemained);
						return false;
					}
		
		            // The apply step changes the slot locally before the command's result arrives.
		            // It records the grade, clears the end time and raises the grade by one.
		            previousGrade = this.slot.grade;

					this.slot.upgradeEndTime = null;
					this.slot.grade += 1;

				    return true;
				},
				(a) =>
				{
					// Success step: refresh town resources, the crystal counter and the building
					// menu, then rebuild this window and its pictures for the new grade.
					PlayerTownStructure.thisStatic.UpdateResources();
					PlayerTownStructure.thisStatic.crystals.FinishAnimation();
					PlayerTownStructure.thisStatic.ResourceCountUpdate(UserModel.Instance.wallet);
					
					PlayerTownStructure.thisStatic.buildingMenu.LabelsRefresh();
					PlayerTownStructure.thisStatic.buildingMenu.Refresh();

				    // The spend is reported to DevToDev only outside the tutorial and for users
				    // not flagged as testers.
				    if (UserModel.Instance != null && (!PlayerTownStructure.IsTutorial && !UserModel.Instance.tester))
				    {
				        DevToDevSDK.InAppPurchase("finish", "building", 1, requiredCrystalLabelValue,
				            "crystals");
				    }
				    Set(this.buildingId);
                    
                    //coroutine
                    CoroutineHandler.StartCoroutine_Static(UpdateTexture());
				},
				error =>
				{
					// Error step: undo the apply step's end time and grade, recompute the slot's
					// progress, refresh the same town displays as on success, show the error, then
					// rebuild the window.
					this.slot.upgradeEndTime = previousUpgradeEndTime;
					this.slot.grade = previousGrade;
					this.slot.UpdateUpgradeProgress();
					
					PlayerTownStructure.thisStatic.UpdateResources();
					PlayerTownStructure.thisStatic.crystals.FinishAnimation();
					PlayerTownStructure.thisStatic.ResourceCountUpdate(UserModel.Instance.wallet);
					
					PlayerTownStructure.thisStatic.buildingMenu.LabelsRefresh();
					PlayerTownStructure.thisStatic.buildingMenu.Refresh();
					
					error.Show();

				    Set(this.buildingId);
				}
			);
		});
	}

    /// <summary>
    /// Coroutine that fades in the current-grade picture and then the next-grade picture. Both are
    /// cleared and made transparent first, so a scroll never shows the previous building's images
    /// while it waits.
    /// </summary>
    private IEnumerator UpdateTexture()
    {
        buildingTexture.mainTexture = null;
        buildingTexture.alpha = 0;

        buildingNextTexture.mainTexture = null;
        buildingNextTexture.alpha = 0;

        //waiting for motion to complete
        while (UITownCamera.thisStatic.inMotion)
        {
            yield return new WaitForEndOfFrame();
        }

        //waiting for panel to have some opacity
        var windowsUiPanel = this.windowsPanel.GetComponent<UIPanel>();
        // The camera-motion wait above and this wait for 70% panel opacity hold off grabbing until
        // the window has settled.
        while (windowsUiPanel.alpha < .7f)
        {
            yield return new WaitForEndOfFrame();
        }

        var grade = slot.grade;
        // At maximum grade there is no next picture, so the current one is moved to the centre
        // position.
        var isMaxGrade = (slot.grade >= model.grades.Count);

        buildingTexture.transform.localPosition = (isMaxGrade) 
            ? currentBuildingTexturePositions[1] 
            : currentBuildingTexturePositions[0];

        //Main Texture request
        RenderTextureGrabber.RequestGrabTexture(slot.id, grade, (buildingId, buildingGrade, texture) =>
        {
            // Only the texture argument of the grab callback is used; the id and grade it passes
            // back are ignored.
            this.buildingTexture.mainTexture = texture;

            var tweenAlpha = TweenAlpha.Begin(this.buildingTexture.cachedGameObject, .4f, 1);
            // The next-grade grab starts only after the current picture finishes its 0.4 second
            // fade. The true flag makes this handler run once. slot and model are read when the
            // fade ends.
            EventDelegate.Add(tweenAlpha.onFinished, () =>
            {
                //if there's more grades to come, update the texture
                if (slot.grade != model.grades.Count)
                {
                    //next grade
                    var nextGrade = slot.grade + 1;
                    //grab thy texture
                    RenderTextureGrabber.RequestGrabTexture(slot.id, nextGrade,
                        (buildingNextId, buildingNextGrade, textureNext) =>
                        {
                            this.buildingNextTexture.mainTexture = textureNext;

                            TweenAlpha.Begin(this.buildingNextTexture.cachedGameObject, .4f, 1);
                        });
                }
            }, true);
        });
    }

    /// <summary>
    /// Re-applies the texts whenever the window is shown. OnLocalize returns early until Set has
    /// chosen an entry.
    /// </summary>
    void OnEnable()
    {
        OnLocalize();
    }

    /// <summary>
    /// Fills the castle entry's three bars: level progress, resource limit on a log scale, and unit
    /// queue size on a linear scale. Each bar is set directly at maximum grade, or otherwise
    /// animated from the current level's value to the next level's value.
    /// </summary>
    void RefreshCastle()
    {
        var progressBar0 = entry.progressBars[0];
        var progressBar1 = entry.progressBars[1];
        var progressBar2 = entry.progressBars[2];
        // Current level record. Grade 2 reads grades[1], and grade 0 also reads grades[0] so the
        // bars have a starting value.
        var itemGrade = model.grades[((slot.grade < 1) ? 0 : slot.grade - 1)];
        var maxItemGrade = model.grades[model.grades.Count - 1];


        if (slot.grade == model.grades.Count)
        {
            
            progressBar0.midSprite.fillAmount = 1;
            // At maximum grade this works out to count / count, so the bar is full.
            progressBar0.slider.value = (float) (1.0*(slot.grade < 1 ? 0 : slot.grade)/model.grades.Count);
            progressBar0.progressLabel.text = model.grades.Count.ToString();
        }
        else
        {
            // Example: grade 2 of 5 shows "3 / 5" and the bar animates from 0.4 to 0.6.
            progressBar0.progressLabel.text = string.Format("{0} / {1}",
                Mathf.Min(slot.grade + 1, model.grades.Count), model.grades.Count);

            var startValue =
                (float) (1.0*(slot.grade < 1 ? 0 : slot.grade)/model.grades.Count);
            var endValue =
                (float) (1.0*Mathf.Min(slot.grade + 1, model.grades.Count)/model.grades.Count);

            //animation
            var progressBar0LSA = progressBar0.GetComponent<LerpSliderAnimation>();
            // An animation already on the bar is stopped before a new one is added, so the earlier
            // one no longer drives the bar after a repeated Set.
            if (progressBar0LSA != null)
            {
                progressBar0LSA.StopAnimation();
            }
            progressBar0LSA = progressBar0.gameObject.AddComponent<LerpSliderAnimation>();
            progressBar0LSA.StartTownProgressBarAnimation(
                progressBar0, true, startValue, endValue,
                0, 0, 
                ANIMATION_TIME);
        }

        //#2 Town resource Limit

        var currentResourceLimit = itemGrade.resourceLimit.Value;
        // The bar value is log base (max × 0.001) of (value × 0.001), which equals 1 at the
        // maximum. Example: a limit of 10,000 against a maximum of 1,000,000 gives log base 1000
        // of 10, about 0.33.
        var maxResourceLimit = maxItemGrade.resourceLimit.Value;

        if (slot.grade == model.grades.Count)
        {
             
            progressBar1.midSprite.fillAmount = 1;
            progressBar1.slider.value = (float) Math.Log(currentResourceLimit*.001, maxResourceLimit*.001);
            progressBar1.progressLabel.text = UnityExtensions.FormatNumber(currentResourceLimit, false);
        }
        else
        {
            // grades[grade] is the next level's record, used as the animation's end value.
            var nextItemGrade = model.grades[((slot.grade < 1) ? 0 : slot.grade)];

            var nextResourceLimit = nextItemGrade.resourceLimit.Value;

            var startValue =
                (float) Math.Log(currentResourceLimit*.001,
                    maxResourceLimit*.001);
            var endValue = (float) Math.Log(nextResourceLimit*.001,
                maxResourceLimit*.001);

            //animation
            var progressBar1LSA = progressBar1.GetComponent<LerpSliderAnimation>();
            if (progressBar1LSA != null)
            {
                progressBar1LSA.StopAnimation();
            }
            progressBar1LSA = progressBar1.gameObject.AddComponent<LerpSliderAnimation>();
            progressBar1LSA.StartTownProgressBarAnimation(
                progressBar1, true, startValue, endValue,
                currentResourceLimit, nextResourceLimit, 
                ANIMATION_TIME);
        }

        //#3 Unit Queue Limit

        var currentUnitQueueLimitSize = itemGrade.unitQueueTotalUnits.Value;
        var maxUnitQueueLimitSize = maxItemGrade.unitQueueTotalUnits.Value;

        if (slot.grade == model.grades.Count)
        {
            progressBar2.midSprite.fillAmount = 1;
            // Linear share of the maximum: 20 of 40 queued units gives 0.5.
            progressBar2.slider.value = 1f*currentUnitQueueLimitSize/maxUnitQueueLimitSize;
            progressBar2.progressLabel.text = UnityExtensions.FormatNumber(currentUnitQueueLimitSize, false);
        }
        else
        {
            var nextItemGrade = model.grades[((slot.grade < 1) ? 0 : slot.grade)];

            var nextUnitQueueLimitSize = nextItemGrade.unitQueueTotalUnits.Value;

            // When the next level keeps the same queue size, the animation is skipped and the bar
            // and label are set directly.
            if (nextUnitQueueLimitSize == currentUnitQueueLimitSize)
            {
                // Skip animation
                progressBar2.slider.value = 1f*currentUnitQueueLimitSize/maxUnitQueueLimitSize;
                progressBar2.progressLabel.text = UnityExtensions.FormatNumber(currentUnitQueueLimitSize, false);
            }
            else
            {
                var startValue = 1f*
                                 currentUnitQueueLimitSize/maxUnitQueueLimitSize;
                var endValue = 1f*
                               nextUnitQueueLimitSize/maxUnitQueueLimitSize;

                //animation
                var progressBar2LSA = progressBar2.GetComponent<LerpSliderAnimation>();
                if (progressBar2LSA != null)
                {
                    progressBar2LSA.StopAnimation();
                }
                progressBar2LSA = progressBar2.gameObject.AddComponent<LerpSliderAnimation>();
                progressBar2LSA.StartTownProgressBarAnimation(
                    progressBar2, true, startValue, endValue,
                    currentUnitQueueLimitSize, nextUnitQueueLimitSize, 
                    ANIMATION_TIME);
            }
        }

        entry.gameObject.SetActive(true);
    }

    /// <summary>
    /// Fills a resource building's entry (ids 2 to 5) with upgrade progress, storage limit and
    /// production rate. It follows the same set-or-animate pattern as RefreshCastle, with different
    /// log scaling.
    /// </summary>
    void RefreshResource()
    {
        var progressBar0 = entry.progressBars[0];
        var progressBar1 = entry.progressBars[1];
        var progressBar2 = entry.progressBars[2];
        //0: Upgrades monument (restriction)
        //1: Current storage (resource)
        //2: Tick accumulation (resource)
        switch (BuildingModel.GetResourceTypeForBuildingId(slot.id).Value)
        {
            // Each resource type picks its collect marker and the icon shown on bar 1.
            case ResourceType.Gold:
                collectResource = PlayerTownStructure.thisStatic.goldToCollect;
                progressBar1.iconSprite.spriteName = "circleIcon_gold";
                break;
            case ResourceType.Food:
                collectResource = PlayerTownStructure.thisStatic.ironToCollect;
                progressBar1.iconSprite.spriteName = "circleIcon_food";
                break;
            case ResourceType.Wood:
                collectResource = PlayerTownStructure.thisStatic.woodToCollect;
                progressBar1.iconSprite.spriteName = "circleIcon_wood";
                break;
            case ResourceType.Stone:
                collectResource = PlayerTownStructure.thisStatic.stoneToCollect;
                progressBar1.iconSprite.spriteName = "circleIcon_stones";
                break;
        }

        // Current level record. Grade 0 also reads grades[0].
        var itemGrade = model.grades[((slot.grade < 1) ? 0 : slot.grade - 1)];
        var maxItemGrade = model.grades[model.grades.Count - 1];


        if (slot.grade == model.grades.Count)
        {
            
            progressBar0.midSprite.fillAmount = 1;
            // Unlike in RefreshCastle, the level bar here is set straight to 1 at maximum grade.
            progressBar0.slider.value = 1;
			progressBar0.progressLabel.text = model.grades.Count.ToString();
        }
        else
        {
            progressBar0.progressLabel.text = string.Format("{0} / {1}",
                Mathf.Min(slot.grade + 1, model.grades.Count), model.grades.Count);

            var startValue =
                (float) (1.0*(slot.grade < 1 ? 0 : slot.grade)/model.grades.Count);
            var endValue =
                (float) (1.0*Mathf.Min(slot.grade + 1, model.grades.Count)/model.grades.Count);

            //animation
            var progressBar0LSA = progressBar0.GetComponent<LerpSliderAnimation>();
            if (progressBar0LSA!=null)
            {
                progressBar0LSA.StopAnimation();
            }
            progressBar0LSA = progressBar0.gameObject.AddComponent<LerpSliderAnimation>();
            progressBar0LSA.StartTownProgressBarAnimation(
                progressBar0, true, startValue, endValue,
                0, 0, 
                ANIMATION_TIME);
        }

        //#2 Town resource Limit

        var currentResourceLimit = itemGrade.resourceLimit.Value;
        var maxResourceLimit = maxItemGrade.resourceLimit.Value;

        if (slot.grade == model.grades.Count)
        {
            
            progressBar1.midSprite.fillAmount = 1;
            progressBar1.slider.value = 1;
            progressBar1.progressLabel.text = UnityExtensions.FormatNumber(currentResourceLimit, false);
        }
        else
        {
            var nextItemGrade = model.grades[((slot.grade < 1) ? 0 : slot.grade)];

            var nextResourceLimit = nextItemGrade.resourceLimit.Value;

            // Grade 0 has no current level, so the bar grows from 0 to the first level's value and
            // the label shows that level's limit.
            if (slot.grade == 0)
            {
                progressBar1.progressLabel.text = UnityExtensions.FormatNumber(nextResourceLimit, false);
                var startValue =
                    0;
                // This bar uses a scale factor of 0.02. Example: a limit of 5,000 against a
                // maximum of 250,000 gives log base 5000 of 100, about 0.54.
                var endValue =
                    (float) Math.Log(nextResourceLimit*.02, maxResourceLimit*.02);

                //animation
                var progressBar1LSA = progressBar1.GetComponent<LerpSliderAnimation>();
                if (progressBar1LSA != null)
                {
                    progressBar1LSA.StopAnimation();
                }
                progressBar1LSA = progressBar1.gameObject.AddComponent<LerpSliderAnimation>();
                progressBar1LSA.StartTownProgressBarAnimation(
                    progressBar1, true, startValue, endValue,
                    0, 0, 
                    ANIMATION_TIME);
            }
            else
            {
                var startValue =
                    (float) Math.Log(currentResourceLimit*.02,
                        maxResourceLimit*.02);
                var endValue =
                    (float) Math.Log(nextResourceLimit*.02, maxResourceLimit*.02);

                //animation
                var progressBar1LSA = progressBar1.GetComponent<LerpSliderAnimation>();
                if (progressBar1LSA != null)
                {
                    progressBar1LSA.StopAnimation();
                }
                progressBar1LSA = progressBar1.gameObject.AddComponent<LerpSliderAnimation>();
                progressBar1LSA.StartTownProgressBarAnimation(
                    progressBar1, true, startValue, endValue,
                    currentResourceLimit, nextResourceLimit,
                    ANIMATION_TIME
                    );
            }
        }

        //#3 Resource Tick

        const float timeInHour = 3600;
        // The rate is 3600 divided by the grade's resourceTick. The label shows it times 100, and
        // the bar shows log base (max rate × 4) of (rate × 4). Example: ticks of 36 and 9 give
        // rates 100 and 400, a label value of 10000, and a bar of log base 1600 of 400, about
        // 0.81.
        var currentResourceTick = timeInHour / itemGrade.resourceTick.Value;
        var maxResourceTick = timeInHour / maxItemGrade.resourceTick.Value;

        if (slot.grade == model.grades.Count)
        {
            progressBar2.midSprite.fillAmount = 1;
            progressBar2.slider.value = (float) Math.Log(currentResourceTick*4, maxResourceTick*4);
            progressBar2.progressLabel.text = UnityExtensions.FormatNumber(currentResourceTick*100, false);
        }
        else
        {
            var nextItemGrade = model.grades[((slot.grade < 1) ? 0 : slot.grade)];

            var nextResourceTick = timeInHour / nextItemGrade.resourceTick.Value;

            if (slot.grade == 0)
            {
                progressBar2.progressLabel.text = UnityExtensions.FormatNumber(nextResourceTick*100, false);
                var startValue =
                    0;
                var endValue =
                    (float) Math.Log(nextResourceTick*4, maxResourceTick*4);

                //animation
                var progressBar2LSA = progressBar2.GetComponent<LerpSliderAnimation>();
                if (progressBar2LSA != null)
                {
                    progressBar2LSA.StopAnimation();
                }
                progressBar2LSA = progressBar2.gameObject.AddComponent<LerpSliderAnimation>();
                // At grade 0 both label values are the first level's rate × 100, so the label does
                // not count up from a previous value.
                progressBar2LSA.StartTownProgressBarAnimation(
                    progressBar2, true, startValue, endValue,
                    nextResourceTick*100, nextResourceTick*100, //label
                    ANIMATION_TIME);
            }
            else
            {
                var startValue =
                    (float) Math.Log(currentResourceTick*4, maxResourceTick*4);
                var endValue =
                    (float) Math.Log(nextResourceTick*4, maxResourceTick*4);

                //animation
                var progressBar2LSA = progressBar2.GetComponent<LerpSliderAnimation>();
                if (progressBar2LSA != null)
                {
                    progressBar2LSA.StopAnimation();
                }
                progressBar2LSA = progressBar2.gameObject.AddComponent<LerpSliderAnimation>();
                progressBar2LSA.StartTownProgressBarAnimation(
                    progressBar2, true,
                    startValue, endValue,
                    currentResourceTick*100, nextResourceTick*100, //label
                    ANIMATION_TIME);
            }
        }

        entry.gameObject.SetActive(true);
    }

    /// <summary>
    /// Shows the spells unlocked so far and, below maximum grade, the portrait of the spell the
    /// next level brings.
    /// </summary>
    void RefreshSpell()
    {
        spellsEntry.gameObject.SetActive(true);

        // Grid cell i holds spell id i + 1 and is visible only once the tower grade reaches that
        // spell's required grade. The local model inside the loop is the spell's, so this.model is
        // used for the building afterwards.
        for(int i = 0; i < spellsEntry.spells.Length; i++)
        {
            var spellId = i + 1;
            var model = SpellModel.GetById(spellId);
            var isCurrentlyUnlocked = slot.grade >= model.RequiredSpellTowerGrade;
            spellsEntry.spells[i].gameObject.name = "Spell " + model.RequiredSpellTowerGrade;
            spellsEntry.spells[i].gameObject.SetActive(isCurrentlyUnlocked);
            spellsEntry.spells[i].SetID(spellId);
        }
        
        // Asks the grid to lay out again now that cells have been shown or hidden.
        spellsEntry.spellGrid.repositionNow = true;
        
        
        var isMaxSlotGrade = slot.grade >= this.model.grades.Count;

		// Centred at maximum grade, where no next-spell entry is shown; otherwise shifted left to
		// make room for it.
		this.spellsEntry.transform.localPosition = isMaxSlotGrade 
            ? new Vector3(60, -179, 0) 
            : new Vector3(-142, -179, 0);
            this.spellsEntry.gameObject.SetActive(true);
        
        if (slot.grade != this.model.grades.Count)
        {
            var SPELLTOWER_ID = 6;
            // Reads the spell tower slot by id again. Index grade picks the spell of the next
            // level, and grade 0 maps to index 0.
            var currentSpellTowerBuildingSlot = UserModel.Instance.GetBuildingWithId(SPELLTOWER_ID);
            var spellIDArray = currentSpellTowerBuildingSlot.GetAllSpells(); 
            var spellID = spellIDArray[(slot.grade < 1 ? 0 : slot.grade)];
            this.entry.portrait.spriteName = ProjectSettingsDbSpells.spriteSquare[spellID];
            this.entry.gameObject.SetActive(true);
        }
    }

    /// <summary>
    /// Fills the shared units grid with every unit unlocked up to the current grade. Below maximum
    /// grade, it also fills the detail entry with what the next level adds.
    /// </summary>
    void RefreshUnit()
    {
        unitsEntry.gameObject.SetActive(true);

        var units = model.GetUnlockedUnitsUpToGrade(slot.grade);
        // The grid is resized to the unit count first, then ids are written into unitsInGrid in
        // the same order as the array.
        unitsEntry.UpdateUnitsCount(units.Length);
        var idx = 0;
        foreach (var unitId in units)
        {
            unitsEntry.unitsInGrid[idx].SetID(unitId);
            idx++;
        }

        if (slot.grade != model.grades.Count)
        {
            // The workshop lists every unit of the next grade in towersEntry's grid. Other
            // buildings show one portrait for the unit unlocked by grades[grade], the next level's
            // record.
            if (isWorkshop)
            {
                var nextLevel = slot.grade + 1;
                units = model.GetUnitsOfGrade(nextLevel);
                entry.UpdateUnitsCount(units.Length);
                idx = 0;
                foreach (var unitId in units)
                {
                    entry.unitsInGrid[idx].SetID(unitId);
                    idx++;
                }
            }
            else
            {
                var itemGrade = model.grades[(slot.grade)];
                var currentUnlockingUnit = itemGrade.unlockUnit.Value;
                entry.portrait.spriteName = ProjectSettingsDbUnits.sprites[currentUnlockingUnit];
                entry.unitType.spriteName = ProjectSettingsDbUnits.spritesTypes[currentUnlockingUnit];
                entry.id = currentUnlockingUnit;
            }            
            
            entry.gameObject.SetActive(true);
        }

        // At maximum grade the units grid takes the full width (728, clip width 700) because no
        // next-level entry sits beside it; otherwise it is 367 wide with clip width 342.
        var isMaxSlotGrade = slot.grade >= model.grades.Count;

        unitsEntry.gameObject.transform.localPosition =
            isMaxSlotGrade ? new Vector3(-160, -148, 0) : new Vector3(-373, -148, 0);
        unitsEntry.unitGridBackground.width = isMaxSlotGrade 
            ? 728
            : 367;
        var scrollView = unitsEntry.unitsGrid.GetComponent<UIPanel>();
        scrollView.clipRange = isMaxSlotGrade 
            ? new Vector4(scrollView.clipRange.x, scrollView.clipRange.y, 700, scrollView.clipRange.w) 
            : new Vector4(scrollView.clipRange.x, scrollView.clipRange.y, 342, scrollView.clipRange.w);

        // Sets up horizontal scrolling only for detail entries that carry their own grid.
        if (entry.unitsGrid != null)
        {
            var panel = entry.unitsGrid.GetComponent<UIPanel>();
            panel.SetHorizontalScroll(entry.unitsGrid.cellWidth, entry.unitsInGrid.Length);
        }
    }

    /// <summary>
    /// Fills the garrison entry's bars for castle health, tower count and barrier count.
    /// itemPreviousGrade is read from grades[grade], clamped to the last record, so here it holds
    /// the next level's values.
    /// </summary>
    void RefreshGarrison()
    {
        var progressBar0 = entry.progressBars[0];
        var progressBar1 = entry.progressBars[1];
        var progressBar2 = entry.progressBars[2];

        var itemGrade = model.grades[((slot.grade < 1) ? 0 : slot.grade - 1)];
        var itemPreviousGrade = model.grades[((slot.grade < 1) ? 0 : Mathf.Min(slot.grade, model.grades.Count - 1))];
        var maxItemGrade = model.grades[model.grades.Count-1];

        #region Castle Progress Bar
        //#0 Castle Progress Bar
        var currentCastleHP = itemGrade.nexusHealth ?? 0;
        var maxCastleHP = maxItemGrade.nexusHealth ?? 0;

        if (slot.grade == model.grades.Count)
        {
            progressBar0.midSprite.fillAmount = 1;
            // Health uses the 0.02 log scale. Example: 2,000 against a maximum of 50,000 gives log
            // base 1000 of 40, about 0.53.
            progressBar0.slider.value = (float) Math.Log(currentCastleHP*.02, maxCastleHP*.02);
            progressBar0.progressLabel.text = UnityExtensions.FormatNumber(currentCastleHP, false);
        }
        else
        {
            var previousCastleHP = itemPreviousGrade.nexusHealth ?? 0;
            // At grade 0 the bar starts at log base (max × 0.02) of 1.2 rather than 0, and the
            // label shows the first level's health.
            if (slot.grade == 0)
            {
                progressBar0.progressLabel.text = UnityExtensions.FormatNumber(previousCastleHP, false);

                var startValue = (float) Math.Log(1.2f, maxCastleHP*.02);;
                var endValue = (float) Math.Log(previousCastleHP*.02, maxCastleHP*.02);;

                //animation
                var progressBar0LSA = progressBar0.GetComponent<LerpSliderAnimation>();
                if (progressBar0LSA != null)
                {
                    progressBar0LSA.StopAnimation();
                }
                progressBar0LSA = progressBar0.gameObject.AddComponent<LerpSliderAnimation>();
                progressBar0LSA.StartTownProgressBarAnimation(
                    progressBar0, true, startValue, endValue,
                    0, 0,
                    ANIMATION_TIME);
            }
            else
            {
                var startValue =
                    (float) Math.Log(currentCastleHP*.02, maxCastleHP*.02);
                var endValue = (float) Math.Log(previousCastleHP*.02, maxCastleHP*.02);

                //animation
                var progressBar0LSA = progressBar0.GetComponent<LerpSliderAnimation>();
                if (progressBar0LSA != null)
                {
                    progressBar0LSA.StopAnimation();
                }
                progressBar0LSA = progressBar0.gameObject.AddComponent<LerpSliderAnimation>();
                progressBar0LSA.StartTownProgressBarAnimation(
                    progressBar0, true, startValue, endValue,
                    currentCastleHP, previousCastleHP,
                    ANIMATION_TIME);
            }
        }
        #endregion

        #region Towers Progress Bar
        var currentTowersCount = itemGrade.towersCount;

        if (slot.grade == model.grades.Count)
        {
            progressBar1.midSprite.fillAmount = 1;
            // Integer division: grade / count is 1 only when the two are equal, which always holds
            // in this branch.
            progressBar1.slider.value = 1 * ((int) ((slot.grade < 1) ? 0 : slot.grade) / model.grades.Count);
            progressBar1.progressLabel.text = currentTowersCount.ToString();
        }
        else
        {
            var previousTowersCount = itemPreviousGrade.towersCount;

            if (slot.grade == 0)
            {
                progressBar1.progressLabel.text = previousTowersCount.ToString();
                var startValue =
                    0f;
                var endValue =
                    1f*
                    Mathf.Min(slot.grade + 1, model.grades.Count) / model.grades.Count;

                //animation
                var progressBar1LSA = progressBar1.GetComponent<LerpSliderAnimation>();
                if (progressBar1LSA != null)
                {
                    progressBar1LSA.StopAnimation();
                }
                progressBar1LSA = progressBar1.gameObject.AddComponent<LerpSliderAnimation>();
                progressBar1LSA.StartTownProgressBarAnimation(
                    progressBar1, true, startValue, endValue,
                    0, 0,
                    ANIMATION_TIME);
            }
            else
            {
                // The label shows the current count plus the gain; 2 towers now and 3 next reads
                // "2 + 1".
                progressBar1.progressLabel.text = string.Format("{0} + {1}", currentTowersCount,
                    (previousTowersCount - currentTowersCount));
                // The bar follows level progress, not the tower count. Grade 2 of 5 moves it from
                // 0.4 to 0.6.
                var startValue =
                    1f*((int) ((slot.grade < 1) ? 0 : slot.grade)) / model.grades.Count;
                var endValue =
                    1f*
                    Mathf.Min(slot.grade + 1, model.grades.Count) / model.grades.Count;

                //animation
                var progressBar1LSA = progressBar1.GetComponent<LerpSliderAnimation>();
                if (progressBar1LSA != null)
                {
                    progressBar1LSA.StopAnimation();
                }
                progressBar1LSA = progressBar1.gameObject.AddComponent<LerpSliderAnimation>();
                progressBar1LSA.StartTownProgressBarAnimation(
                    progressBar1, true, startValue, endValue,
                    0, 0,
                    ANIMATION_TIME);
            }
        }
        #endregion

        #region Barriers Progress Animation
        var currentBarriersCount = itemGrade.barriersCount;

        if (slot.grade == model.grades.Count)
        {
            progressBar2.midSprite.fillAmount = 1;
            progressBar2.slider.value = 1 * ((int)((slot.grade < 1) ? 0 : slot.grade) / model.grades.Count);
            progressBar2.progressLabel.text = currentBarriersCount.ToString();
        }
        else
        {
            var previousBarriersCount = itemPreviousGrade.barriersCount;

            if (slot.grade == 0)
            {
                progressBar2.progressLabel.text = previousBarriersCount.ToString();
                var startValue =
                    0f;
                var endValue =
                    1f *
                    Mathf.Min(slot.grade + 1, model.grades.Count) / model.grades.Count;

                //animation
                var progressBar2LSA = progressBar2.GetComponent<LerpSliderAnimation>();
                if (progressBar2LSA != null)
                {
                    progressBar2LSA.StopAnimation();
                }
                progressBar2LSA = progressBar2.gameObject.AddComponent<LerpSliderAnimation>();
                progressBar2LSA.StartTownProgressBarAnimation(
                    progressBar2, true, startValue, endValue,
                    0, 0,
                    ANIMATION_TIME);
            }
            else
            {
                progressBar2.progressLabel.text = string.Format("{0} + {1}", currentBarriersCount,
                    (previousBarriersCount - currentBarriersCount));

                var startValue =
                    1f * (int) ((slot.grade < 1) ? 0 : slot.grade) / (float) model.grades.Count;
                var endValue =
                    1f *
                    Mathf.Min(slot.grade + 1, model.grades.Count) / model.grades.Count;

                //animation
                var progressBar2LSA = progressBar2.GetComponent<LerpSliderAnimation>();
                if (progressBar2LSA != null)
                {
                    progressBar2LSA.StopAnimation();
                }
                progressBar2LSA = progressBar2.gameObject.AddComponent<LerpSliderAnimation>();
                progressBar2LSA.StartTownProgressBarAnimation(
                    progressBar2, true, startValue, endValue,
                    0, 0,
                    ANIMATION_TIME);
            }
        }
        #endregion
        
        entry.gameObject.SetActive(true);
    }

    /// <summary>
    /// Runs after every Update so the countdown reflects slot changes made earlier in the frame.
    /// </summary>
    void LateUpdate()
    {
        UpdateUpgradeProgress();
    }

    /// <summary>
    /// Per-frame refresh of the upgrade countdown and finish price. It does nothing before the
    /// first Set.
    /// </summary>
    void UpdateUpgradeProgress()
    {
        if (buildingId < 1)
        {
            return;
        }

        if (slot.IsBuildingUpgrading)
        {
            if (progressSlider.GetComponent<LerpSliderAnimation>() == null)
            {
                // Example: 900 of 3600 seconds elapsed gives 0.25.
                var upgradeDurationProgress =
                    (float) slot.CurrentUpgradeDurationSeconds/(float) slot.UpgradeDurationSeconds;
                progressSlider.value = upgradeDurationProgress;
                upgradeTimeRemainsLabel.text = BuildingSlot.SecondsToStringTime(slot.UpgradeRemainedSeconds);

                // Integer division rounds the remaining time down to whole minutes, so 299 seconds
                // counts as 4 minutes.
                var remainingMinutes = slot.UpgradeRemainedSeconds/60;
                var requiredCrystal = GetRequiredCrystal(remainingMinutes);
                finishUpgradeCrystalCostLabel.text = requiredCrystal.ToString();
                this.requiredCrystalLabelValue = requiredCrystal;
            }
        }
        else if (finishUpgradeButton.gameObject.activeSelf)
        {
            // The finish button is still visible but the slot no longer reports an upgrade, so Set
            // rebuilds the window into its new state and hides the button.
            Set(buildingId);
        }
    }

    /// <summary>
    /// Turns remaining minutes into a finish price by piecewise linear interpolation between the
    /// four breakpoints in TownModel.upgradeTime and the matching upgradePrice values.
    /// </summary>
    public static int GetRequiredCrystal(int remainingMinutes)
    {
        var requiredCrystal = 1;
        var townModel = TownModel.Instance;
        // At or below the first breakpoint the price stays at 1. A value exactly equal to
        // upgradeTime[0] matches no segment either, because the inner test is strict.
        if (remainingMinutes >= townModel.upgradeTime[0])
        {
            for (var i = 0; i < 3; i++)
			{
				if (remainingMinutes > townModel.upgradeTime[i])
				{
					// Segment i covers values above time[i] up to time[i+1]; the last segment also
					// takes every value above time[3] by extending its slope. Example: if
					// upgradeTime were {10, 60, 120, 240} and upgradePrice {5, 30, 50, 90}, 90
					// minutes falls in segment 1 and gives floor(30 + 20 / 60 × 30) = 40.
					if (i == 2 || remainingMinutes <= townModel.upgradeTime[i + 1])
					{
						requiredCrystal =
							(int)
							Mathf.Floor(
							1.0f*(townModel.upgradePrice[i + 1] - townModel.upgradePrice[i])/
							(townModel.upgradeTime[i + 1] - townModel.upgradeTime[i])*(remainingMinutes -
							                                                           townModel.upgradeTime[i]) +
							
							townModel.upgradePrice[i]);
                        break;
					}
				}
			}
        }

        // Flooring or a low price table can give 0 or less, so the result is raised to at least 1.
        if (requiredCrystal < 1)
        {
            requiredCrystal = 1;
        }

        return requiredCrystal;
    }

    /// <summary>
    /// Writes every localized text: the description, the time caption and duration, the lock
    /// reason, the window header, and the entry captions that depend on building type.
    /// </summary>
    void OnLocalize()
    {
        if (entry == null)
            return;
        //info
        var infoTerm = string.Format("BUILDING_DESCRIPTION_{0}", ProjectSettingsDbBuildings.GetTypeString(model.buildingId).ToUpper());
        infoLabel.text = Localization.Get(infoTerm);

        // Grade 0 means the building is not built yet, so the caption reads as build time.
        upgradeTimeCaption.text = (slot.grade < 1) ? Localization.Get("BUILD_TIME") : Localization.Get("UPGRADE_TIME");

        //time
        var itemGrade = model.grades[(int) Mathf.Min(model.grades.Count - 1, ((slot.grade < 1) ? 0 : slot.grade))];
        var upgradeTime = itemGrade.upgradeTime.Value;
        // The duration is split into hours and minutes: 135 becomes 2 hours and 15 minutes with
        // the localized suffixes, and 45 shows only the minutes.
        var hours = (upgradeTime/60);
        upgradeTime %= 60;
        upgradeTimeLabel.text = hours > 0
            ? string.Format("{0}{1} {2}{3}", hours, Localization.Get("HOURS_SHORT"), upgradeTime,
                Localization.Get("MINUTES_SHORT"))
            : string.Format("{0}{1}", upgradeTime, Localization.Get("MINUTES_SHORT"));

        // Reasons without a case leave the label's previous text in place.
        switch (slot.canNotBeUpgradedReason)
        {
            case 3: // BuildingUpgradeInProgress:
                castleUpgradeLabel.text = Localization.Get("BUILDING_UPGRADE_IN_PROGRESS");
                break;
            case 4: // InsufficientLevel:
                castleUpgradeLabel.text = string.Format(Localization.Get("REQUIRES_NTH_LEVEL"), requiredPlayerLevel);
                break;
            case 5: // InsufficientCastleLevel:
                castleUpgradeLabel.text = string.Format(Localization.Get("REQUIRES_NTH_LEVEL_OF_CASTLE"),
                    requiredCastleLevel);
                break;
            case 6: // TutorialNotVictory:
                castleUpgradeLabel.text = Localization.Get("CAMPAIGN_LEVEL_REQUIRED");
                break;
            case 7: // ManyBuildingUpgradesInProgress:
                castleUpgradeLabel.text = Localization.Get("ANOTHER_UPGRADE_IN_PROGRESS");
                break;
        }

        if (windowsPanel == null)
        {
            windowsPanel = FindObjectOfType<WindowsPanel>();
        }
        var type = ProjectSettingsDbBuildings.GetTypeString(model.buildingId).ToUpper();

        // Header: the full caption with the grade at maximum grade, the build caption at grade 0,
        // and otherwise the upgrade caption with the target level grade + 1.
        if (slot.grade == model.grades.Count)
        {
            var term = string.Format("BUILDING_CAPTION_{0}_FULL", type);
            windowsPanel.sharedGroup.headerLabel.text = string.Format(Localization.Get("WINDOW_CAPTION_BUILDING_INFO"),
                Localization.Get(term), slot.grade);
        }
        else
        {
            var term = string.Format("BUILDING_CAPTION_{0}_ACCUSATIVE", type);

            if (slot.grade < 1)
            {
                windowsPanel.sharedGroup.headerLabel.text = string.Format(Localization.Get("WINDOW_CAPTION_BUILDING_BUILD"),
                    Localization.Get(term));
            }
            else
            {
                windowsPanel.sharedGroup.headerLabel.text = string.Format(Localization.Get("WINDOW_CAPTION_BUILDING_UPGRADE"),
                    Localization.Get(term), slot.grade + 1);
            }
        }

        // The cases compare slot.id against BuildingName values.
        switch (slot.id)
        {
            case (int) BuildingName.GoldMine:
            case (int) BuildingName.Farm:
            case (int) BuildingName.Sawmill:
            case (int) BuildingName.Quarry:
                entry.progressBars[1].captionLabel.text = Localization.Get("STORAGE_LIMIT");
                break;
            case (int) BuildingName.SpellTower:
                if (slot.grade != model.grades.Count)
                {
                    var SPELLTOWER_ID = 6;
                    var currentSpellTowerBuildingSlot = UserModel.Instance.GetBuildingWithId(SPELLTOWER_ID);
                    var spellIDArray = currentSpellTowerBuildingSlot.GetAllSpells(); 
                    // Same spell index as in RefreshSpell, so the caption and description match
                    // the portrait shown there.
                    var spellID = spellIDArray[(slot.grade < 1 ? 0 : slot.grade)];
                    
                    var spellName = ((SpellName) spellID).ToString().ToUpper();
                    var spellCaptionTerm = string.Format("SPELL_CAPTION_{0}", spellName);
                    entry.label.text = Localization.Get(spellCaptionTerm);
                    var spellDescriptionTerm = string.Format("SPELL_DESCRIPTION_{0}", spellName);
                    var unitText = Localization.Get(spellDescriptionTerm);
                    entry.description.text = unitText;

                    entry.id = spellID;
                }
                break;
            case (int) BuildingName.Warriors:
            case (int) BuildingName.Archers:
            case (int) BuildingName.Mages:
            case (int) BuildingName.Workshop:
                unitsEntry.captionLabel.text = isWorkshop ? Localization.Get("AVAILABLE_TOWERS") : Localization.Get("AVAILABLE_TROOPS");
                if (slot.grade != model.grades.Count)
                {
                    // Embassies and the workshop skip the single-unit texts. Other buildings read
                    // the unit unlocked by the next level's record.
                    if (!isEmbassy && !isWorkshop)
                    {
                        var unitId = 1;

                        if (slot.id != 10)
                        {
                            itemGrade = model.grades[(slot.grade < 1 ? 0 : slot.grade)];
                            unitId = itemGrade.unlockUnit.Value;
                        }

                        var unitCaptionTerm = string.Format("UNIT_CAPTION_{0}", unitId);
                        entry.label.text = Localization.Get(unitCaptionTerm);
                        var unitDescriptionTerm = string.Format("UNIT_DESCRIPTION_{0}", unitId);
                        var unitText = Localization.Get(unitDescriptionTerm);
                        entry.description.text = unitText;
                    }
                    entry.captionLabel.text = isWorkshop ? Localization.Get("TOWERS_WILL_BE_AVAILABLE") : Localization.Get("UNITS_WILL_BE_AVAILABLE");
                }
                break;

        }
    }
}
