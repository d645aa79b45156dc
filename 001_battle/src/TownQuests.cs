/*
 * Owns the three town quest entries. On Awake it gives each one a reference back to itself,
 * decides from the user model which entries are visible, and lays them out in a UIGrid. The static
 * show and hide helpers fade an entry and reposition its parent grid; the quest classes call them
 * when a reward is collected or a request fails.
 */
using UnityEngine;
using models.user;

/// <summary>
/// Town quests.
/// </summary>
public class TownQuests : MonoBehaviour
{
    /// <summary>
    /// Tween state length.
    /// </summary>
    private const float tween_length = 1.0f;

    /// <summary>
    /// PvE quest.
    /// </summary>
    public TownQuestPve pve;
    
    /// <summary>
    /// PvP quest.
    /// </summary>
    public TownQuestPvp pvp;
    
    /// <summary>
    /// Spell tower quest.
    /// </summary>
    public TownQuestSpellTower spelltower;
    
    /// <summary>
    /// Set values of timestamp.
    /// </summary>
    public void InitTimeStamp()
    {
        
        long today = Server.Today;
        // A reward is collectable when its last collection timestamp is before Server.Today and
        // the town is not in the tutorial.
        pve.can_collect_today = models.user.UserModel.Instance.dailyPveReward < today && !PlayerTownStructure.IsTutorial;
        pvp.can_collect_today = models.user.UserModel.Instance.dailyPvpReward < today && !PlayerTownStructure.IsTutorial;
        
    }

    /// <summary>
    /// Show game object smoothly.
    /// </summary>
    /// <param name="gameObject">Game object.</param>
    public static void SmoothlyShowQuest(GameObject gameObject)
    {
        // The object is activated before the fade so it can be seen. Clearing onFinished drops any
        // pending hide callback on the reused tween, which would otherwise deactivate the entry
        // when the fade ends.
        gameObject.SetActive(true);
        TweenAlpha tween = TweenAlpha.Begin(gameObject, tween_length, 1.0f);
        tween.from = 0.0f;
        tween.onFinished.Clear();

        // The parent object must carry a UIGrid.
        UIGrid grid = gameObject.transform.parent.GetComponent<UIGrid>();
        grid.Reposition();
    }

    /// <summary>
    /// Hide game object smoothly.
    /// </summary>
    /// <param name="gameObject">Game object.</param>
    public static void SmoothlyHideQuest(GameObject gameObject)
    {
        TweenAlpha tween = TweenAlpha.Begin(gameObject, tween_length, 0.0f);
        tween.from = 1.0f;
        // Deactivation and grid repositioning wait until the 1-second fade ends, so the gap closes
        // only then.
        EventDelegate.Set(tween.onFinished, () => { 
                gameObject.SetActive(false); 
                tween.onFinished.Clear();
                UIGrid grid = gameObject.transform.parent.GetComponent<UIGrid>();
                grid.Reposition();
        });
    }

    /// <summary>
    /// Run this.
    /// </summary>
    private void Awake()
    {
        pve.parent = this;
        pvp.parent = this;
        spelltower.parent = this;
        InitTimeStamp();

        bool sTQuestDieNow = models.user.UserModel.Instance.questSpellTower;
        Debug.Log("Town Quest spellTowerQuestFinished " + sTQuestDieNow);
        // In the tutorial only the spell tower entry shows. Afterwards it shows until
        // questSpellTower is true, and only then do PvE and PvP appear, each when its reward is
        // collectable.
        if (PlayerTownStructure.IsTutorial)
        {
            pve.gameObject.SetActive(false);
            pvp.gameObject.SetActive(false);
            spelltower.gameObject.SetActive(true);
        } 
        else 
        {
            spelltower.gameObject.SetActive(!sTQuestDieNow);

            if (sTQuestDieNow)
            {
                pve.gameObject.SetActive(pve.can_collect_today);
                pvp.gameObject.SetActive(pvp.can_collect_today);
            }
            else 
            {
                pve.gameObject.SetActive(false);
                pvp.gameObject.SetActive(false);
            }
            
            UIGrid grid = GetComponent<UIGrid>();
            grid.Reposition();
        }
    }
}
