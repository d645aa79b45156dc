/*
 * Drives the unit training window. It holds a unit grid built once from three buildings' unlock
 * lists, the queue slots, hand slots that mirror the hired units, and bars for the current unit's
 * progress and the camp's occupancy. Each frame Update finds the queued entry with the earliest
 * end time and shows its remaining time, the whole queue's time and the crystal price to finish.
 * When that time runs out it asks PlayerTownStructure to update the queue; LateUpdate then
 * switches between the training and idle panels. SpeedUp charges crystals and sends a finish
 * command. Buffered queue edits are sent before that command and whenever the window is disabled.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using models;
using models.content;
using models.content.building;
using models.user;
using models.user.building;
using models.user.queue;

public class UITownSquareWindow : MonoBehaviour 
{
    public UITownSquareWindowUnit unitPrefab;
    public UITownSquareWindowQueueUnit[] queue;
    public UITownSquareWindowHandUnit[] handUnitList;
    
    public UIGrid unitGrid;
    public UIGrid queueGrid;
    public UISlider unitProgress;
    public UISlider occuProgress;

    public UILabel unitProgressLabel;
    public UILabel queueTimeLabel;
    public UILabel timeLeftLabel;
    public UILabel speedUpLabel;
    public UILabel occuProgressLabel;
    public UIButton speedUpButton;

    public GameObject trainingObject;
    public GameObject idleObject;

    public UILabel idleLabel;
    public UISprite idleArrowSprite;
    
    public GameObject speedUpThrobber;
    
	/// <summary>
	/// Filled only by LoadUnits. Once it is non-empty, RefreshUnits refreshes the existing entries
	/// instead of building new ones.
	/// </summary>
	List<UITownSquareWindowUnit> unitList = new List<UITownSquareWindowUnit>();
	
    private bool isQueueEmpty;
    
    /// <summary>
    /// Hired units last written to the hand slots. Hand slots are rewritten when the hired units change.
    /// </summary>
    private List<int> shownHand = new List<int>();
    
    /// <summary>
    /// The grid's scroll position, read from its panel's clip offset on x.
    /// </summary>
    public float scrollHorizontalPosition { 
        get { 
            return unitGrid.GetComponent<UIPanel>().clipOffset.x; 
        } 
    }
    
    /// <summary>
    /// The finish button counts as shown while the throbber is inactive; ToggleFinishButton always
    /// sets the two to opposite states.
    /// </summary>
    public bool IsFinishButtonShown { 
        get {
            return !speedUpThrobber.gameObject.activeSelf;
        }
    }

	public void Show() {
		FindObjectOfType<WindowsPanel>().Activate(GetComponent<Window>());
		RefreshUnits();  
		CenterScrollOnUnit();
		
		int sizeOfQueue = PlayerTownStructure.thisStatic.GetQueueSize();
        isQueueEmpty = sizeOfQueue == 0;
		trainingObject.SetActive(!isQueueEmpty);
		idleObject.SetActive(isQueueEmpty);

	    // Resetting the bar to 0 before RefreshOccupancy makes a rise above the previous target
	    // animate from empty. Otherwise the bar is set straight to the current ratio.
	    occuProgress.value = 0;
        RefreshOccupancy();

	    RefreshHand();
	}
	
	public void ClearPressed(int unitID) {
        // Every grid entry with a matching unitID is cleared, not just the first.
        foreach(var unit in unitList)
        {
            if (unit.unitID == unitID)
            {
                unit.ClearPressed();
            }
        }
    }

    public void RefreshHand()
    {
        // Update calls this every frame. Comparing a copy with shownHand means the slots are
        // rewritten only when the hired list changes.
        List<int> handUnits = new List<int>(UserModel.Instance.GetHiredUnits());
        // Slots past the hired units are hidden; hired units past the last slot are not shown.
        if (!handUnits.SequenceEqual(shownHand))
        {
            shownHand = handUnits;

            for (int i = 0; i < handUnitList.Length; i++)
            {
                handUnitList[i].gameObject.SetActive(i < handUnits.Count);
                if (i < handUnits.Count) handUnitList[i].SetUnitID(handUnits[i]);
            }
        }
    }

	public void RefreshUnits() {
        if (unitList.Count < 1)
        {
            LoadUnits();
        }
        else
        {
            for (int i = 0; i < unitList.Count; i++)
            {
                unitList[i].Refresh();
            }
        }
    }

	
	/// <summary>
	/// With id below 1 the target is the highest grid index holding one of the user's top units;
	/// otherwise it is the index of id. It stays 0 when nothing matches.
	/// </summary>
	public void CenterScrollOnUnit(int id = 0) 
	{
		int currentUnit = 0;
		if (id < 1)
        {
            var lastUnitsIds = UserModel.Instance.GetTopUnits();
           
	        for (var i = 0; i < unitList.Count; i++)
            {
                if (Array.IndexOf(lastUnitsIds, unitList[i].unitID) >= 0 && i > currentUnit)
                {
                    currentUnit = i;
                }
            }
		}
		else
        {
            for (var i = 0; i < unitList.Count; i++)
            {
                if (unitList[i].unitID != id) continue;
                currentUnit = i;
                break;
            }
        }

		// Clamping to Count - 3 keeps the last three cells in view. With fewer than three units
		// this goes negative, which leaves the offset at 0.
		currentUnit = Math.Min(currentUnit, unitList.Count - 3);

	    var scrollOffsetX = 0f;
	    // With cellWidth 100 and currentUnit 6, the offset is -(6-3)*100 + 50 = -250. Index 3 or
	    // below keeps the grid at its start.
	    if (currentUnit > 3)
	    {
	        scrollOffsetX = -1 * (currentUnit - 3) * unitGrid.cellWidth + 50;
	    }

	    var panel = unitGrid.GetComponent<UIPanel>();
	    panel.SetHorizontalScroll(unitGrid.cellWidth, unitList.Count, true, scrollOffsetX);
	    unitGrid.repositionNow = true;
	}
	
	private void Awake() 
	{
        for (int i = 0; i < queue.Length; i++)
        {
            queue[i].window         = this;
            // Slot indexes run in reverse. With five slots the array elements get 4, 3, 2, 1, 0,
            // so the last element shows queue index 0.
            queue[i].index          = queue.Length - i - 1;
            queue[i].countLabel.text = string.Empty;
            queue[i].unitSprite.cachedGameObject.SetActive(true);
            queue[i].removeButton.gameObject.SetActive(true);
        }

        queueGrid.Reposition();
        
		// The prefab is only a template that LoadUnits clones, so it is hidden.
		unitPrefab.gameObject.SetActive(false);
	}

	void OnEnable() 
	{
		// The SpeedUp handler is added here and removed in OnDisable, so repeated enabling does
		// not stack handlers.
		EventDelegate.Add(speedUpButton.onClick, SpeedUp);
		RefreshUnits();
        occuProgress.value = 0;
    }
    
    void OnDisable() 
    {
        EventDelegate.Remove(speedUpButton.onClick, SpeedUp);
        PlayerTownStructure.thisStatic.SendUnitQueueActionBuffer();
    }

	void Update() 
	{
        RefreshHand();

        // While the tween runs, its step from 0 to 1 is the animation clock. For example, going
        // from 0.2 to 0.6 at step 0.5 puts the bar at 0.4.
        if (tweenObject != null && tweenObject.GetComponent<TweenAlpha>().step < 1f)
        {
            var occuProgressValue = fromOccupancy + (toOccupancy - fromOccupancy) * tweenObject.GetComponent<TweenAlpha>().step;

            occuProgress.value = occuProgressValue;
        }
        
		var nearestUnitInQueueId = -1;
        var nearestFinishTime = long.MaxValue;
        foreach (var entityProduction in UserModel.Instance.unitTrainQueue)
        {
            // Only a strictly earlier end time replaces the candidate, so on ties the first entry
            // wins. An empty queue leaves the id at -1.
            if (nearestFinishTime <= entityProduction.productionEndTime) continue;
            nearestUnitInQueueId    = entityProduction.id;
            nearestFinishTime       = entityProduction.productionEndTime;
        }

        var nearestUnitInQueueSize = PlayerTownStructure.thisStatic.GetQueueSizeForId(nearestUnitInQueueId);
	    
        if (nearestUnitInQueueId < 0 || nearestUnitInQueueSize == 0)
		{
			unitProgress.gameObject.SetActive(false);
			unitProgress.value = 0;
			unitProgressLabel.text = string.Empty;
			speedUpLabel.text = string.Empty;
            queueTimeLabel.text = string.Empty;
			RefreshOccupancy();
            // This hides the finish button and, through ToggleFinishButton, shows the throbber.
            ToggleFinishButton(false);
            timeLeftLabel.gameObject.SetActive(false);
		} 
		else 
		{
			var nearestUnit = UnitModel.GetById(nearestUnitInQueueId);
          
            // End times and Server.Now are treated as milliseconds; dividing by 1000 gives
            // seconds.
            var unitTimeLeft = (nearestFinishTime - Server.Now) / 1000f;
           
            var commandUnitTimeLeftCeiled = (int)Mathf.Ceil( unitTimeLeft);
            unitProgress.gameObject.SetActive(commandUnitTimeLeftCeiled >= 0);
            // With a productionTime of 20 and 5 seconds left, the bar shows 0.75. The label is
            // capped at productionTime.
            unitProgress.value      = (nearestUnit.productionTime.Value - unitTimeLeft) / nearestUnit.productionTime.Value;
            unitProgressLabel.text  = commandUnitTimeLeftCeiled > 0 ? 
                                                    ((int)Math.Min(commandUnitTimeLeftCeiled, nearestUnit.productionTime.Value)).SecondsToStringTime() : 
                                                    string.Empty;
            
            var timeArray               = PlayerTownStructure.thisStatic.GetQueueTime();
            // The current unit's full productionTime is swapped for its remaining whole seconds.
            // With a queue time of 60, a productionTime of 20 and 5 seconds left, this gives 45.
            var unitQueueTimeLeftFloor  = timeArray - nearestUnit.productionTime.Value + commandUnitTimeLeftCeiled;
            var queueSize               = PlayerTownStructure.thisStatic.GetQueueSize();
            timeLeftLabel.gameObject.SetActive(true);
            queueTimeLabel.text     = unitQueueTimeLeftFloor > 0 ? 
                                                    ((int)unitQueueTimeLeftFloor).SecondsToStringTime() : 
                                                    "0" + Localization.Get("SECONDS_SHORT");
            
            // The price is based on whole minutes, so 45 seconds counts as 0 minutes. In the
            // old-player tutorial it is always 0.
            var crystalsPrice = UITownBuildingMenuFinishUpgradeButton.GetRequiredCrystal((int)(unitQueueTimeLeftFloor / 60));
            if (PlayerTownStructure.IsOldPlayerTutorial) crystalsPrice = 0;
            speedUpLabel.text       = crystalsPrice.ToString();
            speedUpLabel.gameObject.SetActive(true);
            
            ToggleFinishButton(true);
            RefreshOccupancy();
            
            // Once the current unit's time reaches zero, the queue update is requested. It repeats
            // every frame until the nearest entry changes.
            if (commandUnitTimeLeftCeiled <= 0)
            {
                PlayerTownStructure.thisStatic.UpdateUnitTrainQueue();
            }
        }
    }

	
    void LateUpdate()
    {
        int sizeOfQueue = PlayerTownStructure.thisStatic.GetQueueSize();
        isQueueEmpty = sizeOfQueue == 0;
        RefreshMiddlePanel();
    }

    private void RefreshMiddlePanel()
    {
        trainingObject.SetActive(!isQueueEmpty);
        idleObject.SetActive(isQueueEmpty);
    }

    /// <summary>
    /// tweenObject is a bare GameObject created on the first rise; only its TweenAlpha step is
    /// used, as a 0..1 clock. fromOccupancy and toOccupancy are the endpoints of the animation.
    /// </summary>
    private GameObject tweenObject;
    private float fromOccupancy;
    private float toOccupancy;
    
	private void RefreshOccupancy() 
	{
        // This returns while an animation runs, so its endpoints are not overwritten partway
        // through.
        if (tweenObject != null && tweenObject.GetComponent<TweenAlpha>().step < 1f)
        {
            return;
        }

        var hiredUnitsCount = UserModel.Instance.GetHiredUnitsCount();
        var queueCount = PlayerTownStructure.thisStatic.GetQueueSize();
        var unitCamp = UserModel.Instance.GetBuildingWithId(1);

        var unitCampModel = BuildingModel.GetById(1);
        
        // The user's grade starts at 1 and grades is indexed from 0, hence grade - 1.
        var unitCampGrade = unitCampModel.grades[unitCamp.grade - 1];
        
        var unitQueueTotal = unitCampGrade.unitQueueTotalUnits;
        
	    // Only a rise animates, over 0.5 seconds. For example, 4 hired plus 2 queued out of 10
	    // gives 0.6; if the last target was 0.4 the bar tweens to 0.6. The label is written only
	    // in the else branch, so it updates on the first call after the tween ends.
	    if ((float)(hiredUnitsCount + queueCount) / unitQueueTotal.Value > toOccupancy)
	    {
           fromOccupancy = occuProgress.value;
	       toOccupancy = (float)(hiredUnitsCount + queueCount) / unitQueueTotal.Value;
           if(tweenObject == null)
	       {
	           tweenObject = new GameObject();
	       }
	       TweenAlpha.Begin(tweenObject, 0.5f, 1f).from = 0f;
	    }
	    else
	    {
            occuProgress.value = (float)(hiredUnitsCount + queueCount) / unitQueueTotal.Value;
            fromOccupancy = occuProgress.value;
            toOccupancy = occuProgress.value;
            occuProgressLabel.text = string.Format("{0}/{1}", hiredUnitsCount + queueCount,unitQueueTotal);
	    }
        
        // The idle hint compares only hired units, not queued ones, with the camp total.
        idleLabel.text = unitQueueTotal.HasValue && hiredUnitsCount < unitQueueTotal.Value ? Localization.Get("PRESS_UNIT_TO_TRAIN") : Localization.Get("CAMP_IS_FULL_GO_TO_BATTLE");
        idleArrowSprite.gameObject.SetActive(unitQueueTotal.HasValue && hiredUnitsCount < unitQueueTotal.Value);
	}
	
	private void SpeedUp() 
	{
        if (UserModel.Instance.unitTrainQueue.Count == 0) return;
        
	    var lastUnitTrainEndTime = UserModel.GetLastTrainEndTime(UserModel.Instance.unitTrainQueue);
        // The millisecond difference is cast to int and then divided, which truncates. For
        // example, 150000 ms gives 2 minutes until the last queued unit finishes.
        var lastUnitTrainTimeLeftMins = (int)(lastUnitTrainEndTime - Server.Now) / 60000;
        var crystalsPrice = UITownBuildingMenuFinishUpgradeButton.GetRequiredCrystal(lastUnitTrainTimeLeftMins);
        if (PlayerTownStructure.IsOldPlayerTutorial) crystalsPrice = 0;
        
	    if (UserModel.Instance.wallet.crystal >= crystalsPrice)
	    {
			PlayerTownStructure.thisStatic.crystals.AnimateByValue(-crystalsPrice);
            SendCommand_UnitTrainFinish();
	    }
	    else
	    {
            // Opens the crystal purchase prompt for the missing amount.
            PlayerTownStructure.thisStatic.showMeHow.SetBuyCrystals(crystalsPrice - UserModel.Instance.wallet.crystal);
            RefreshOccupancy();
        }
    }

	private void SendCommand_UnitTrainFinish() 
	{
		PlayerTownStructure.thisStatic.SendUnitQueueActionBuffer();
		
		var command = new UnitTrainFinishCommand();

		// The first callback hides the finish button before the request. On success the square,
		// resources and panels switch to idle. On error the button returns and the crystal counter
		// is reset to the wallet value, which undoes the deduction animated in SpeedUp.
		command.Run(() => 
		{
            ToggleFinishButton(false);
			return true;
        }, (result) => 
		{
            PlayerTownStructure.thisStatic.townSquare.Refresh();
            PlayerTownStructure.thisStatic.ResourceCountUpdate(UserModel.Instance.wallet);
            timeLeftLabel.gameObject.SetActive(false);
            queueTimeLabel.text = string.Empty;
            speedUpLabel.gameObject.SetActive(false);
            ToggleFinishButton(true);
            trainingObject.SetActive(false);
            idleObject.SetActive(true);
		}, (error) => 
		{
            ToggleFinishButton(true);
            PlayerTownStructure.thisStatic.crystals.CurrentValue = UserModel.Instance.wallet.crystal;
        });
    }
    
    private void ScrollToLeft() 
    {
        var panel = unitGrid.GetComponent<UIPanel>();
        panel.SetHorizontalScroll(unitGrid.cellWidth, unitList.Count);
        unitGrid.repositionNow = true;
    }
    
    private void ToggleFinishButton(bool on)
    {
        // The collider is turned off along with the alpha, so the invisible button cannot be
        // clicked.
        speedUpButton.GetComponent<BoxCollider>().enabled = on;
        speedUpButton.GetComponent<UISprite>().alpha      = on ? 1f : 0f;
        speedUpThrobber.SetActive(!on);
    }

	private void LoadUnits() 
	{
        int index = 0;
		
		var barrack = BuildingModel.GetById(7);
		var stable = BuildingModel.GetById(8);
		var workshop = BuildingModel.GetById(9);

        // Each building's unlock list is taken up to its last grade (grades.Count), covering every
        // unit it can unlock.
        var unitsByUnitCamp = barrack.GetUnlockedUnitsUpToGrade(barrack.grades.Count);
        var unitsByStable = stable.GetUnlockedUnitsUpToGrade(stable.grades.Count);
        var unitsByWorkshop = workshop.GetUnlockedUnitsUpToGrade(workshop.grades.Count);
        
        var unlocked = new int[unitsByUnitCamp.Length + unitsByStable.Length + unitsByWorkshop.Length];
        unitsByUnitCamp.CopyTo(unlocked, 0);
        unitsByStable.CopyTo(unlocked, unitsByUnitCamp.Length);
        unitsByWorkshop.CopyTo(unlocked, unitsByUnitCamp.Length + unitsByStable.Length);
        
	    // Concatenated in the order 7, 8, 9 and sorted by Tier. OrderBy is stable, so units of
	    // equal tier keep that building order.
	    foreach (var id in unlocked.OrderBy(x => UnitModel.GetById(x).Tier))
        {
            var entry = Instantiate(unitPrefab.gameObject) as GameObject;

            // Names look like "Entry 03, id = 12", with the index zero-padded to two digits.
            entry.name = string.Format("Entry {0}, id = {1}", index++.ToString("D2"), id);
            entry.transform.parent      = unitGrid.transform;
            // The scale is reset after reparenting under the grid.
            entry.transform.localScale  = Vector3.one;

            var unit = entry.GetComponent<UITownSquareWindowUnit>();
            unit.window = this;
            unit.SetUnitID(id);
            
            unitList.Add(unit);
        }
	}
}
