/*
 * Fetches the player's defense log from the server and turns it into the unread-attacks badge on
 * the town defense log button. The log list lives in ProjectSettingsUser, so it outlives this
 * component, and the unread count is kept in PlayerPrefs across sessions. logsChecked becomes true
 * once the request finishes on every path, including the tutorial and error paths.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using models.user;

public class AttackLogChecker : MonoBehaviour
{
	public static AttackLogChecker	thisStatic;
	
	[HideInInspector]
	public long 	defenseLogCheckTime;
	
    [HideInInspector]
    public bool logsChecked;
    private int unreadCount = 0;
    
    public List<DefenseLogModel> defenseLogList
    {
        get
        {
            return ProjectSettingsUser.defenseLogList;
        }
        set
        {
            ProjectSettingsUser.defenseLogList = value;
        }
    }

    public List<DefenseLogModel> attackLogList
    {
        get
        {
            return ProjectSettingsUser.attackLogList;
        }
        set
        {
            ProjectSettingsUser.attackLogList = value;
        }
    }

    /// <summary>
    /// Counts log entries dated after defenseLogCheckTime, which Awake copies from the user model;
    /// for example, dates 5, 9 and 12 with a check time of 8 give 2.
    /// </summary>
    public int AttackCount
    {
        get
        {
            int attackCount = 0;
            foreach (DefenseLogModel log in defenseLogList)
            {
                if (log.date > defenseLogCheckTime)
                {
                    attackCount++;
                }
            }
            return attackCount;
        }
    }
    
    /// <summary>
    /// Resets the stored unread count to zero; PlayerPrefs is written only when the count was not
    /// already zero.
    /// </summary>
    public void MarkLogAsRead()
    {
        if (unreadCount == 0)
        {
            return;
        }
        unreadCount = 0;
        PlayerPrefs.SetInt("Defense log unread count", unreadCount);
        PlayerPrefs.Save();
    }

    void Awake()
    {
        // Initialization runs only while the shared list is still null, so a later Awake finds it
        // set and does nothing, including not reassigning thisStatic.
        if (defenseLogList == null)
        {
			defenseLogCheckTime = UserModel.Instance.defenseLogCheckTime;
			
			thisStatic	= this;
            
            // логи атаки обновляются на экране атаки
            defenseLogList = new List<DefenseLogModel>();
            unreadCount = PlayerPrefs.GetInt("Defense log unread count", 0);
            
            GetDefenseLogs();
        }
    }
    
    void GetDefenseLogs()
    {
        var defenseLogCommand = new DefenseLogCommand();
        defenseLogCommand.Run(
            null,
            result =>
            {
                defenseLogList = result.defenseLog;
				
				if( PlayerTownStructure.IsTutorial)
                {
                    //Никаких лого атаки и не надо.
                    PlayerTownStructure.thisStatic.defenseLogButton.SetBadgeValue(0);
                    logsChecked = true;
                    return;
                }
                // Adds new attacks to the count carried over from PlayerPrefs and caps the sum at
                // the log size; for example, 3 stored plus 4 new with 5 entries gives 5.
                unreadCount += AttackCount;
                unreadCount = Mathf.Min(unreadCount, defenseLogList.Count);
                PlayerTownStructure.thisStatic.defenseLogButton.SetBadgeValue(unreadCount);
                PlayerPrefs.SetInt("Defense log unread count", unreadCount);
                PlayerPrefs.Save();
                
                if (AttackCount > 0)
                {
                    var wallet = UserModel.Instance.wallet;
                    PlayerTownStructure.thisStatic.ResourceCountUpdate(wallet);
                    PlayerTownStructure.thisStatic.CollectCountUpdate(wallet);
                    ExperienceStructure.thisStatic.UpdateHUD();
                    PlayerTownStructure.thisStatic.AddGUIEvent(GUIEvent.YouHaveBeenAttacked);
                }
                logsChecked = true;
            },
            error =>
            {
                // A failed request still marks the check done, so logsChecked does not stay false.
                logsChecked = true;
            });
    }
}
