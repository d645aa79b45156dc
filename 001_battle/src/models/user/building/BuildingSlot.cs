/*
 * Holds one building owned by the user and derives its upgrade state for the town screen. Two
 * kinds of upgrade are tracked. The building's own grade upgrade is stored in upgradeEndTime. An
 * inner upgrade, for unit buildings, is a stat upgrade on one of their units and is read from and
 * written to that UnitSlot. End times are millisecond values compared with Server.Now.
 * UpdateUpgradeProgress drives the cycle: it calls UpgradeIfTimeHasCome, which sends a check
 * command once an end time passes, then redraws the map progress bar. FinishUpgradeNow plays a
 * fast-forward animation whose presence pauses that redraw, and CanBeUpgraded decides, in a fixed
 * order, whether a new grade upgrade may start.
 */
using System;
using System.Collections.Generic;
using Command.user;
using models.user.spell;
using JsonFx.Json;
using UnityEngine;
using models.content;
using models.content.building;

namespace models.user.building
{
	public class BuildingSlot
	{
        public int id;
        public int grade;
        /// <summary>
        /// Millisecond end time of the running grade upgrade; null when none runs, which is all
        /// IsBuildingUpgrading checks.
        /// </summary>
        public long? upgradeEndTime;
        /// <summary>
        /// Runtime-only flags, kept out of serialization, that stay true while a building or unit
        /// check command awaits its reply, so UpgradeIfTimeHasCome sends no second request
        /// meanwhile.
        /// </summary>
        [NonSerialized]
        [JsonIgnore]
        bool WaitForResponse_CheckBuildingUpgradeCommand;
        [NonSerialized]
        [JsonIgnore]
        bool WaitForResponse_CheckInnerUpgradeCommand;
        /// <summary>
        /// This reason and currentlyUpgrading below are runtime-only and written by CanBeUpgraded.
        /// currentlyUpgrading names the slot whose grade upgrade blocks this one (itself for reason
        /// 1, another building for reason 3). It is set to null once the check finds no building
        /// upgrading, and reason 2 leaves it unchanged.
        /// </summary>
        [NonSerialized]
        [JsonIgnore]
        public int canNotBeUpgradedReason; // 0 means you can do it 
                                    // 1 means the building is already upgrading
                                    // 2 means you already reached maximum grade
                                    // 3 means another building is upgrading
                                    // 4 means not unlocked (level)
                                    // 5 means not unlocked (castle)
                                    // 6 means not unlocked (quest)
                                    // 7 means an inner upgrade is running
        [NonSerialized]
        [JsonIgnore]
        public BuildingSlot currentlyUpgrading;
		
		public BuildingSlot () {
		}

        public BuildingSlot(int id)
        {
            this.id = id;
        }

        /// <summary>
        /// Same value as upgradeEndTime, marked JsonIgnore so it is not serialized alongside the
        /// field.
        /// </summary>
        [JsonIgnore]
        public long? buildingUpgradeEndTime
        {
            get 
            {
                return this.upgradeEndTime;
            }
        }

        /// <summary>
        /// Id of the unit whose stat upgrade counts as this building's inner upgrade, or 0 when
        /// there is none. Ids 6 and 11 always give 0. A unit building returns the first unit, in
        /// GetAllUnits order, whose CurrentUpgradingStat is above 0. Any other building gives 0.
        /// </summary>
        [JsonIgnore]
        public int innerUpgradeID
        {
            get
            {
                UserModel userModel = UserModel.Instance;

                switch (this.id)
                {
                    case 6: //spell tower
                        return 0;
                    case 11:
                        return 0;
                    default:
                        if (BuildingModel.unitBuildings.Contains(this.id))
                        {
                            int[] unitIds = GetAllUnits();
                            foreach (int unitId in unitIds)
                            {
                                UnitSlot unit = userModel.GetUnitById(unitId);
                                if (unit.CurrentUpgradingStat > 0)
                                {
                                    return unit.id;
                                }
                            }

                            return 0;
                        }
                        else
                        {
                            return 0;
                        }
                }
            }
        }

        /// <summary>
        /// Reads the end time from the unit named by innerUpgradeID; null when that id is 0 or the
        /// building is not a unit building.
        /// </summary>
        [JsonIgnore]
        public long? innerUpgradeEndTime
        {
            get
            {
                int innerId = this.innerUpgradeID;
                if (innerId == 0)
                    return null;

                switch (this.id)
                {
                    case 6: //spell tower
                        return null;
                    case 11:
                        return null;
                    default:
                        if (BuildingModel.unitBuildings.Contains(this.id))
                        {
                            UnitSlot unitSlot = UserModel.Instance.GetUnitById(innerId);
                            return unitSlot.StatUpgradeEndTime;
                        }
                        else
                        {
                            return null;
                        }
                }
            }
            // Writes the value into the first stat of that unit that already has an end time and
            // leaves other stats alone. Nothing is written when there is no inner upgrade or no
            // stat is running.
            set
            {
                int innerId = this.innerUpgradeID;
                if (innerId == 0)
                    return;

                switch (this.id)
                {
                    case 6: //spell tower
                        return;
                    case 11:
                        return;
                    default:
                        if (BuildingModel.unitBuildings.Contains(this.id))
                        {
                            UnitSlot unitSlot = UserModel.Instance.GetUnitById(innerId);
                            for (int i = 0; i < unitSlot.stats.Length; i++)
                            {
                                long? statUpgradeEndTime = unitSlot.stats[i].upgradeEndTime;
                                if (statUpgradeEndTime.HasValue)
                                {
                                    unitSlot.stats[i].upgradeEndTime = value;
                                    return;
                                }
                            }
                        }
                        return;
                }
            }
        }


        [JsonIgnore]
        public bool IsAnyUpgradeActive
        {
            get 
            {
                return this.IsBuildingUpgrading || this.IsInnerUpgrading;
            }
        }

        /// <summary>
        /// Counts only the grade upgrade; IsAnyUpgradeActive also includes inner upgrades.
        /// </summary>
        [JsonIgnore]
        public bool IsUpgrading
        {
            get { return this.IsBuildingUpgrading; }
        }

        [JsonIgnore]
        public bool IsBuildingUpgrading
        {
            get 
            {
                return this.buildingUpgradeEndTime.HasValue;
            }
        }

        
        
        [JsonIgnore]
        public bool IsInnerUpgrading
        {
            get
            {
                return this.innerUpgradeEndTime.HasValue;
            }
        }

        /// <summary>
        /// True while a LerpSliderAnimation added by FinishUpgradeNow sits on the map object. It is
        /// also true when the map UI, this building's entry or its object is missing, so
        /// UpdateUpgradeProgress skips its work in all of those cases.
        /// </summary>
        [JsonIgnore]
        public bool IsFinishingAnimationPlaying
        {
            get
            {
                if (UITownMapBuildingStructure.buildings == null)
                    return true;

                UITownMapBuildingStructure ui = UITownMapBuildingStructure.buildings[this.id];
                if (ui == null)
                    return true;

                if (ui.gameObject == null)
                    return true;

                return ui.gameObject.GetComponent<LerpSliderAnimation>() != null;
            }
        }

        /// <summary>
        /// A grade equal to grades.Count means fully upgraded, so below that, grades[grade] holds
        /// the data for the next upgrade.
        /// </summary>
        [JsonIgnore]
        public bool IsMaximumGrade
        {
            get
            {
                BuildingModel model = BuildingModel.GetById(id);
                return this.grade >= model.grades.Count;
            }
        }

        /// <summary>
        /// Total length of the running upgrade in seconds, or 0 when none runs. A grade upgrade is
        /// checked before an inner one. Both content tables give minutes, so e.g. an upgradeTime of
        /// 5 becomes 300.
        /// </summary>
        [JsonIgnore]
        public int UpgradeDurationSeconds
        {
            get 
            {
                if (!IsAnyUpgradeActive)
                    return 0;

                int durationSeconds = 0;

                if (IsBuildingUpgrading)
                {
                    BuildingModel buildingModel = BuildingModel.GetById(id);
                    Grade gradeModel = buildingModel.grades[this.grade];
                    durationSeconds = (int)gradeModel.upgradeTime * 60;
                }
                else if (IsInnerUpgrading)
                {
                    if (this.id == 11) {
                        return 0;
                    }
                    else if (BuildingModel.unitBuildings.Contains(this.id))
                    {
                        UnitModel unitModel = UnitModel.GetById(this.innerUpgradeID);
                        UnitSlot unitSlot = UserModel.Instance.GetUnitById(this.innerUpgradeID);
                        // The rank time is picked by the unit's CurrentLevel and converted from
                        // minutes to seconds.
                        durationSeconds = unitModel.RanksTimes[unitSlot.CurrentLevel] * 60;
                    }
                }

                return durationSeconds;
            }
        }

        /// <summary>
        /// Seconds already elapsed, found as total minus remaining; e.g. 300 - 120 = 180.
        /// </summary>
        [JsonIgnore]
        public int CurrentUpgradeDurationSeconds
        {
            get
            {
                return this.UpgradeDurationSeconds - this.UpgradeRemainedSeconds;
            }
        }

        /// <summary>
        /// Remaining seconds, taken from the millisecond gap to Server.Now; e.g. an end of
        /// 1,090,000 and a now of 1,000,000 give 90. As in UpgradeDurationSeconds, the grade
        /// upgrade is checked before the inner one.
        /// </summary>
        [JsonIgnore]
        public int UpgradeRemainedSeconds
        {
            get 
            {
                if (!IsAnyUpgradeActive)
                    return 0;

                if (IsBuildingUpgrading)
                {
                    long? value = this.upgradeEndTime - Server.Now;
                    return (int)value.Value / 1000;
                }
                else if (IsInnerUpgrading)
                {
                    long? value = this.innerUpgradeEndTime - Server.Now;
                    return (int)value.Value / 1000;
                }
                else
                {
                    return 0;
                }
            }
        }

        /// <summary>
        /// Refreshes the HUD, building menu, notifications and available-upgrade markers for any
        /// finished upgrade. The castle window, the spell tower handling and the tutorial event run
        /// only when innerUpgrade is false.
        /// </summary>
        public void UpgradeFinished(bool innerUpgrade = false)
        {
            ExperienceStructure.thisStatic.UpdateHUD();

            PlayerTownStructure.thisStatic.buildingMenu.Refresh();
            PlayerTownStructure.thisStatic.PlayBuildingUpgradeFinishSound();
            
            NotificationSystem.instance.Refresh();
            AvailableUpgradesChecker.thisStatic.RefreshAvailableUpgrades();

            if (innerUpgrade == false)
            {
                if (id == 1) //castle finished
                {
                    PlayerTownStructure.thisStatic.castleUpgradeFinishWindow.Show();
                }
                else if (id == 6)
                {
                    // Finishing the spell tower flags a new spell, and starts the spell tower
                    // quest coroutine only while questSpellTower is still false.
                    UserModel userModel = UserModel.Instance;
                    userModel.newSpell = true;
                    
                    Debug.Log("Building Slot check userModel.questSpellTower " + userModel.questSpellTower);
                    
                    if (userModel.questSpellTower == false)
                    {
                        CoroutineHandler.StartCoroutine_Static(DbShowMeHow.FinishSpellTowerQuest());
                    }
                }
            
                TutorialEvents.UpgradeEnded(id, grade);
            }
        }

        /// <summary>
        /// Asks the server to confirm an upgrade whose end time has passed. It does nothing during
        /// the offline tutorial, when no upgrade runs, or while either check still awaits a reply.
        /// The grade upgrade is checked first. The inner upgrade is checked only when the grade one
        /// is not due, and never for id 11.
        /// </summary>
        public void UpgradeIfTimeHasCome()
        {
            if (OfflineTutorial.enabled)
                return;

            if (!IsAnyUpgradeActive)
                return;

            if (this.WaitForResponse_CheckBuildingUpgradeCommand || this.WaitForResponse_CheckInnerUpgradeCommand)
                return;
            
            long now = Server.Now;

            if (buildingUpgradeEndTime != null && 
                buildingUpgradeEndTime != null && 
                now >= buildingUpgradeEndTime)
            {
                // The flag is set before Run so that calls during the wait return early. The
                // success and error delegates both clear it, and a reply without a building skips
                // the refresh.
                this.WaitForResponse_CheckBuildingUpgradeCommand = true;
                var command = new CheckBuildingUpgradeCommand(id);
                command.Run(null, 
                    delegate(CheckBuildingUpgradeResult result) {
                        WaitForResponse_CheckBuildingUpgradeCommand = false;
                        if (result.building == null)
                            return;
                        
                        PlayerTownStructure.thisStatic.buildingMenu.LabelsRefresh();
                        PlayerTownStructure.thisStatic.UpdateResources();
                    },
                    delegate(RestError error) {
                        WaitForResponse_CheckBuildingUpgradeCommand = false;
                    }
                );
            }
            else if (innerUpgradeEndTime != null &&
                     innerUpgradeEndTime != null && 
                     now >= innerUpgradeEndTime && 
                     this.id != 11)
            {
                this.WaitForResponse_CheckInnerUpgradeCommand = true;
                UnitSlot unit = UserModel.Instance.GetUnitById(this.innerUpgradeID);
                // The unit and the stat to check come from innerUpgradeID and that unit's
                // CurrentUpgradingStat.
                var command = new CheckUnitUpgradeCommand(unit.id, unit.CurrentUpgradingStat);
                command.Run(null, 
                    delegate(CheckUnitUpgradeResult result) {
                        WaitForResponse_CheckInnerUpgradeCommand = false;
                        if (result.unit == null)
                            return;

                        PlayerTownStructure.thisStatic.buildingMenu.LabelsRefresh();
                        PlayerTownStructure.thisStatic.UpdateResources();
                    },
                    delegate(RestError error) {
                        WaitForResponse_CheckInnerUpgradeCommand = false;
                    }
                );
            }
        }

        /// <summary>
        /// Updates one building's upgrade display. It stops early while a finish animation plays,
        /// holds the offline tutorial timer at half, and lets UpgradeIfTimeHasCome poll the server.
        /// It then redraws the menu buttons, progress bar, texture and upgrade icon.
        /// </summary>
        public void UpdateUpgradeProgress()
		{
            if (this.IsFinishingAnimationPlaying)
                return;

            // In the offline tutorial the end time is pushed back whenever less than half the
            // duration remains, so the bar stops at halfway. Here progress holds remaining
            // seconds; e.g. a duration of 600 s with 200 s left moves the end to now + 300,000 ms.
            if (OfflineTutorial.enabled)
            {
                int duration = this.UpgradeDurationSeconds;
                int progress = this.UpgradeRemainedSeconds;
                if (progress < duration/2)
                {
                    if (IsBuildingUpgrading)
                        upgradeEndTime = Server.Now + duration*1000/2;
                    else
                        innerUpgradeEndTime = Server.Now + duration*1000/2;
                }
            }

            this.UpgradeIfTimeHasCome();

            // Menu buttons are refreshed only when this building is the one selected in the
            // building menu.
            if (UITownBuildingMenu.selectedBuilding != null &&
                UITownBuildingMenu.selectedBuilding.buildingId == this.id)
            {
                PlayerTownStructure.thisStatic.buildingMenu.upgradeButton.Refresh();
                PlayerTownStructure.thisStatic.buildingMenu.finishUpgradeButton.Refresh();
            }

            UITownMapBuildingStructure ui = UITownMapBuildingStructure.buildings[this.id];
            
            if (ui == null)
                return;

            // The fraction done is elapsed over total; e.g. 180 / 300 puts the slider at 0.6.
            if (IsAnyUpgradeActive && ui.progressBar != null)
            {
                float progress = (float)this.CurrentUpgradeDurationSeconds / (float)this.UpgradeDurationSeconds;
                ui.progressBar.slider.value = progress;
                ui.progressBar.timeLabel.text = SecondsToStringTime(this.UpgradeRemainedSeconds);
            }

            if (ui.progressBar == null)
                return;

            if (ui.progressBar.gameObject == null)
                return;

            // The bar is hidden when no upgrade runs. SetUnit receives innerUpgradeID, which is 0
            // unless a unit stat upgrade is running.
            ui.progressBar.gameObject.SetActive(IsAnyUpgradeActive);
            ui.progressBar.SetUnit(this.innerUpgradeID);

            UITownMapBuildingStructure.RefreshTexture(this.id);
            // Reading CanBeUpgraded here also updates canNotBeUpgradedReason and
            // currentlyUpgrading.
            UITownMapBuildingStructure.SetUpgradeIconActive(this.id, this.CanBeUpgraded);
        }

        /// <summary>
        /// Starts the fast-forward for an active upgrade, and fires the tutorial start event only
        /// for a grade upgrade. The level-up checker stays disabled until FinishUpgradeNowCallback
        /// turns it back on and runs the caller's callback.
        /// </summary>
        public void FinishUpgradeNow(Action callback)
        {
            if (!IsAnyUpgradeActive)
                return;

            if (IsBuildingUpgrading)
            {
                TutorialEvents.UpgradeFinishStarted(this.id, this.grade);
            }

            UITownMapBuildingStructure ui = UITownMapBuildingStructure.buildings[this.id];
            // Adding this component makes IsFinishingAnimationPlaying true, which pauses
            // UpdateUpgradeProgress while the slider runs over the remaining seconds.
            LerpSliderAnimation lerp = ui.gameObject.AddComponent<LerpSliderAnimation>();
            int durationSeconds = this.UpgradeRemainedSeconds;
            lerp.StartTimeAnimation(ui.progressBar.slider, 
                                    ui.progressBar.timeLabel, 
                                    durationSeconds, 1.5f,
                                    FinishUpgradeNowCallback,
                                    callback);
            PlayerTownStructure.thisStatic.levelUpChecker.enabled = false;
        }

        /// <summary>
        /// The argument must be the Action that FinishUpgradeNow handed to the animation; it is
        /// cast back and invoked after the checker is re-enabled.
        /// </summary>
        public void FinishUpgradeNowCallback(object callback)
        {
            PlayerTownStructure.thisStatic.levelUpChecker.enabled = true;
            ((Action)callback).Invoke();
        }

        /// <summary>
        /// Checks run in the order of the reason codes 1 to 7. The first failing check sets its
        /// code and returns false, so when several conditions fail only the earliest is reported;
        /// success sets the code to 0.
        /// </summary>
        [JsonIgnore]
        public bool CanBeUpgraded 
        {
            get 
            {
                //1) This building is not upgrading
                if (IsBuildingUpgrading) {
                    this.currentlyUpgrading = this;
                    canNotBeUpgradedReason = 1;
                    return false;
                }

                //2) Check Grade
                BuildingModel buildingModel = BuildingModel.GetById(this.id);
                if (this.grade >= buildingModel.grades.Count)
                {
                    canNotBeUpgradedReason = 2;
                    return false;
                }

                //3) Any other building is upgrading?
                UserModel userModel = UserModel.Instance;
                // Only one grade upgrade may run across all buildings. This building cannot match
                // here, because check 1 already returned for it.
                foreach(var bs in userModel.buildings)
                {
                    if (!bs.IsBuildingUpgrading)
                        continue;
                    
                    this.currentlyUpgrading = bs;
                    canNotBeUpgradedReason = 3;
                    return false;
                }

                this.currentlyUpgrading = null;

                //------------------------------------------------
                //requirements
                Grade gradeModel = buildingModel.grades[this.grade];
                // Building id 1 is the castle, whose grade the castle requirement is compared
                // against.
                BuildingSlot castleSlot = userModel.GetBuildingWithId(1);

                // check player level
                if (gradeModel.requiredLevel != null &&
                    userModel.progress.level < gradeModel.requiredLevel.Value)
                {
                    canNotBeUpgradedReason = 4;
                    return false;
                }
                
                // check castle level
                if (gradeModel.requiredCastleLevel != null && 
                    castleSlot.grade < gradeModel.requiredCastleLevel.Value)
                {
                    canNotBeUpgradedReason = 5;
                    return false;
                }
                
                // check quest level
                if (gradeModel.requiredCampaignId != null && 
                    gradeModel.requiredCampaignId != null &&
                    gradeModel.requiredCampaignId >= userModel.progress.nextCampaignId)
                {
                    // Fails while the required id is not below nextCampaignId; e.g.
                    // requiredCampaignId 5 needs nextCampaignId 6, the same rule MissionInfo uses
                    // for finished missions.
                    canNotBeUpgradedReason = 6;
                    return false;
                }

                // Checked after all requirements, so a building that misses a requirement reports
                // that reason instead of 7.
                if (IsInnerUpgrading){
                    this.canNotBeUpgradedReason = 7;
                    return false;
                }

                canNotBeUpgradedReason = 0;
                return true;
            }
        }

        /// <summary>
        /// True when a recently unlocked unit can be trained. Building 10 looks at up to its last
        /// three unlocked units; every other building looks only at the last one. No unlocked units
        /// gives false.
        /// </summary>
        [JsonIgnore]
        public bool CanLastUnitBeUpgraded
        {
            get
            {
                int[] unlockedUnits = GetUnlockedUnits();
                if (unlockedUnits.Length < 1)
                    return false;

                UserModel userModel = UserModel.Instance;

                if (this.id == 10)
                {
                    if (userModel.GetUnitById(unlockedUnits[unlockedUnits.Length - 1]).CanBeTrained)
                        return true;
                    if (unlockedUnits.Length > 1 && userModel.GetUnitById(unlockedUnits[unlockedUnits.Length - 2]).CanBeTrained)
                        return true;
                    if (unlockedUnits.Length > 2 && userModel.GetUnitById(unlockedUnits[unlockedUnits.Length - 3]).CanBeTrained)
                        return true;
                }
                else
                {
                    if (userModel.GetUnitById(unlockedUnits[unlockedUnits.Length - 1]).CanBeTrained)
                        return true;
                }

                return false;
            }
        }



        /// <summary>
        /// Player level needed for the next grade, or -1 at maximum grade or when that grade sets
        /// no level requirement.
        /// </summary>
        [JsonIgnore]
        public int RequiredLevelToUpgrade
        {
            get
            {
                BuildingModel buildingModel = BuildingModel.GetById(id);
                if (this.grade > buildingModel.grades.Count - 1)
                    return -1;
                Grade gradeModel = buildingModel.grades[this.grade];
                if (gradeModel.requiredLevel != null)
                {
                    return (int)gradeModel.requiredLevel.Value;
                }
                return -1;
            }
        }

        /// <summary>
        /// These helpers forward to the building's content model, passing the current grade where
        /// the result depends on it.
        /// </summary>
        public int[] GetUnlockedUnits()
        {
            BuildingModel buildingModel = BuildingModel.GetById(id);
            return buildingModel.GetUnlockedUnitsUpToGrade(grade);
        }

        public int[] GetAllUnits()
        {
            BuildingModel buildingModel = BuildingModel.GetById(id);
            return buildingModel.GetAllUnits();
        }

        public HashSet<int> GetUnlockedSpells()
        {
            BuildingModel buildingModel = BuildingModel.GetById(id);
            return buildingModel.GetUnlockedSpellsUpToGrade(grade);
        }

        public int[] GetAllSpells()
        {
            BuildingModel buildingModel = BuildingModel.GetById(id);
            return buildingModel.GetAllSpells();
        }

        public int GetResource()
        {
            BuildingModel buildingModel = BuildingModel.GetById(id);
            return buildingModel.GetResourceForGrade(grade);
        }

        public int GetLimit()
        {
            BuildingModel buildingModel = BuildingModel.GetById(id);
            return buildingModel.GetLimitForGrade(grade);
        }

        /// <summary>
        /// Unit lengths in seconds, from weeks down to seconds, each matched by index with the
        /// localization key in symbols.
        /// </summary>
        static int[] durations = 
        {
            7 * 24 * 60 * 60, // 7 days
            1 * 24 * 60 * 60, // 1 day
            1 * 60 * 60, // 1 hour
            1 * 60, // 1 min
            1 // 1 sec
        };
        
        static string[] symbols = 
        {
            "WEEKS_SHORT",
            "DAYS_SHORT",
            "HOURS_SHORT",
            "MINUTES_SHORT",
            "SECONDS_SHORT"
        };
        

        /// <summary>
        /// Formats seconds as at most two adjacent units, starting at the largest nonzero one. Each
        /// part is zero-padded to two digits and followed by its localized symbol, plus a space
        /// unless it is the seconds part. E.g. 3725 gives 01 hours and 02 minutes, and the last 5
        /// seconds are dropped.
        /// </summary>
        public static string SecondsToStringTime(int seconds)
        {
            int secondsReamined = seconds;
            string timeString = string.Empty;

            for (int d = 0, sc = 0; d < durations.Length && sc < 2; d++) {
                int dur = durations[d];
                int strPart = secondsReamined / dur;

                // sc counts printed parts. After the first part, the next unit prints even when
                // zero, so 3605 gives 01 hours 00 minutes; the loop stops after two parts.
                if (strPart != 0 || sc != 0) {
                    string tmpStr = strPart.ToString();
                    if (strPart < 10) 
                    {
                        tmpStr = "0" + strPart;
                    }
                    timeString += tmpStr + Localization.Get(symbols[d]);
                    if (d < durations.Length - 1) 
                    {
                        timeString += " ";
                    }
                    secondsReamined -= strPart * dur;
                    sc++;
                }
            }
            return timeString;
        }
	}
}
