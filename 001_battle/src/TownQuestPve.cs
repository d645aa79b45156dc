/*
 * Drives the daily PvE quest entry in the town. On enable it reads from the user model whether a
 * PvE battle was won today and which campaign comes next, and a click then opens either the
 * collect panel or the condition panel. The condition panel's show button guides the player to the
 * attack button and then to that campaign's mission on the adventure map. The collect button sends
 * the daily PvE reward request. TownQuests sets parent and can_collect_today.
 */
using DevToDev;
using UnityEngine;
using Command.user;
using System.Collections;
using System;
using models.user;

/// <summary>
/// Town quest PvE.
/// </summary>
public class TownQuestPve : MonoBehaviour
{
    /// <summary>
    /// Condition text key.
    /// </summary>
    private const string condition_key = "QUEST_CONDITION_PVE";

    /// <summary>
    /// Reward text key.
    /// </summary>
    private const string condition_reward_key = "QUEST_REWARD";

    /// <summary>
    /// Show button text.
    /// </summary>
    private const string condition_show_key = "QUEST_SHOW";

    /// <summary>
    /// Collect button text.
    /// </summary>
    private const string collect_key = "QUEST_COLLECT";

    /// <summary>
    /// Blink animation length.
    /// </summary>
    private const float blink_length = 6.0f;

    /// <summary>
    /// Condition message.
    /// </summary>
    public TownQuestConditionMessage condition_message;

    /// <summary>
    /// Collect message.
    /// </summary>
    public TownQuestCollectMessage collect_message;

    /// <summary>
    /// Parent.
    /// </summary>
    [NonSerialized]
    public TownQuests parent;

    /// <summary>
    /// Button to blink.
    /// </summary>
    public UISpriteAnimation blink;

    /// <summary>
    /// Checks if can collect reward.
    /// </summary>
    [NonSerialized]
    public bool can_collect_today;

    public AudioClip collectClip;
    
    /// <summary>
    /// Did I won this day.
    /// </summary>
    private bool won_battle_today;

    /// <summary>
    /// Next campaign.
    /// </summary>
    private int next_campaign;

    /// <summary>
    /// Unscaled seconds counted by PlayBlinkAnimation while no blink plays; it is zeroed when a
    /// blink starts and kept across disable and enable.
    /// </summary>
    private float elapsed;
    
    /// <summary>
    /// Run.
    /// </summary>
    private void Awake()
    {
        condition_message.gameObject.SetActive(false);
        collect_message.gameObject.SetActive(false);
    }
    
    /// <summary>
    /// Register listeners.
    /// </summary>
    private void OnEnable()
    {
        long today = Server.Today;
        // These values are read only on enable. A dailyPve timestamp at or after Server.Today
        // counts as today's win, and later wins are not seen until the next enable.
        won_battle_today = models.user.UserModel.Instance.dailyPve >= today;
        next_campaign = models.user.UserModel.Instance.progress.nextCampaignId;
        OnLocalize();

        // Handlers are added here and removed in OnDisable, so each enabled period holds one
        // registration per button.
        EventDelegate.Add(condition_message.show_button.onClick, new EventDelegate.Callback(OnShow));
        EventDelegate.Add(collect_message.collect_button.onClick, new EventDelegate.Callback(OnCollect));

        blink.RebuildSpriteList();
        blink.ResetToBeginning();
        blink.gameObject.SetActive(false);
    }

    /// <summary>
    /// Unregister listeners.
    /// </summary>
    private void OnDisable()
    {
        EventDelegate.Remove(condition_message.show_button.onClick, new EventDelegate.Callback(OnShow));
        EventDelegate.Remove(collect_message.collect_button.onClick, new EventDelegate.Callback(OnCollect));
    }

    /// <summary>
    /// Blink this quest.
    /// </summary>
    private void Update()
    {
        PlayBlinkAnimation();
    }

    /// <summary>
    /// Play blink animation.
    /// </summary>
    private void PlayBlinkAnimation()
    {
        // While a blink plays, time is not counted, so the wait only starts once the blink stops.
        if (blink.gameObject.activeSelf && blink.isPlaying)
        {
            return;
        }

        // Until blink_length passes, the sprite stays hidden, which also hides a finished blink's
        // last frame on the next frame. Example: at 60 frames per second, about 360 idle frames
        // pass between blinks.
        elapsed += Time.unscaledDeltaTime;
        if (elapsed < blink_length)
        {
            blink.gameObject.SetActive(false);
            return;
        }

        elapsed = 0.0f;
        blink.loop = false;
        blink.gameObject.SetActive(true);
        blink.ResetToBeginning();
        blink.Play();
    }
    
    /// <summary>
    /// On show.
    /// </summary>
    private void OnShow()
    {
        condition_message.Hide();
        CoroutineHandler.StartCoroutine_Static(OnShowCoroutine());
    }

    /// <summary>
    /// Wait until need go to the tutorial battle.
    /// </summary>
    /// <returns>Coroutine.</returns>
    private IEnumerator OnShowCoroutine()
    {
        DbShowMeHow.PointAt("UI town scene/GUI/GUI camera/HUD panel/HUD bottom right/Attack button", Tutorial.TooltipArrowDirection.right, true);
        // The map is searched for once per frame for up to 60 unscaled seconds; if it never
        // appears, the guide stops here.
        AdventureMap map = null;
        float wait_map = 0.0f;

        while (map == null && wait_map < 60.0f)
        {
            yield return new WaitForEndOfFrame();
            wait_map += Time.unscaledDeltaTime;
            map = FindObjectOfType<AdventureMap>();
        }

        if (map == null)
        {
            yield break;
        }

        DbShowMeHow.RemoveArrows();
        // next_campaign indexes missionList. In this class, the panel with the show button opens
        // only for values 1 to 47.
        map.ScrollToMission(next_campaign);
        MockBattleOnTap mission = map.missionList[next_campaign];
        DbShowMeHow.PointAt(mission.gameObject, Tutorial.TooltipArrowDirection.down, true);
        // The mission arrow stays until the map is destroyed or deactivated.
        while (map != null && map.gameObject.activeSelf)
        {
            yield return new WaitForEndOfFrame();
        }

        DbShowMeHow.RemoveArrows();
    }

    /// <summary>
    /// When user collects rewards it.
    /// </summary>
    private void OnCollect()
    {
        collect_message.Hide();
        // The panel hides either way, but a request is sent only when TownQuests marked the reward
        // collectable.
        if (!can_collect_today)
        {
            return;
        }

        // Get Resource
        int crystalBeforeCommand = models.user.UserModel.Instance.wallet.crystal;
        
        // The first delegate plays the sound, clears the flag and fades this quest out, returning
        // today's win flag. The error delegate restores the flag and fades the quest back in so
        // collection can be retried.
        DailyPveCommand command = new DailyPveCommand();
        command.Run(() => { 
                if (!ProjectSettingsUser.soundOff) {
                    NGUITools.PlaySound(collectClip, 0.4f, 1.0f); 
                }
                can_collect_today = false; 
                TownQuests.SmoothlyHideQuest(gameObject);
                return won_battle_today; 
            },
                (DailyResult result) => { 
                PlayerTownStructure.thisStatic.ResourceCountUpdate (UserModel.Instance.wallet);
                    // Crystals go to analytics only outside the tutorial, for non-testers, and
                    // when the result's count exceeds the wallet's. The amount is measured from
                    // the count read before the request.
                    if(!PlayerTownStructure.IsTutorial && !UserModel.Instance.tester && result.crystal - models.user.UserModel.Instance.wallet.crystal > 0) {
                        DevToDevSDK.CurrencyAccrual(result.crystal - crystalBeforeCommand, "crystals", AccrualType.IN_GAME_PURCHASE);
                    }
                },
                        (RestError error) => { 
                can_collect_today = true; 
                TownQuests.SmoothlyShowQuest(gameObject); 
                    });
    }

    /// <summary>
    /// Show one of two blocks.
    /// </summary>
    private void OnClick()
    {
        // With no win, the condition panel opens only for next_campaign 1 to 47. For other values
        // neither panel changes, but the labels still refresh.
        if (won_battle_today)
        {
            // Show collect message
            condition_message.gameObject.SetActive(false);
            collect_message.Show();
        } 
        else if (next_campaign > 0 && next_campaign < 48)
        {
            // Show condition message
            condition_message.Show();
            collect_message.gameObject.SetActive(false);
        }

        OnLocalize();
    }

    /// <summary>
    /// Set localizations.
    /// </summary>
    private void OnLocalize()
    {
        // Rewards come from dailyPVEReward at the castle's grade, so the castle slot must exist
        // and its grade must be a valid index.
        models.user.building.BuildingSlot ts = models.user.UserModel.Instance.GetBuildingWithId((int)models.content.building.BuildingName.Castle);

        condition_message.condition_label.text = Localization.Get(condition_key);

        // Progress is formatted as 0 or 1 out of 1, and both panels get the same text.
        condition_message.condition_label.text = string.Format(Localization.Get(condition_key),
            won_battle_today ? 1 : 0, 1);
        condition_message.reward_label.text = string.Format(Localization.Get(condition_reward_key), 
            ProjectSettingsDbCastle.dailyPVEReward[ts.grade]);
        condition_message.show_label.text = Localization.Get(condition_show_key);

        collect_message.condition_label.text = string.Format(Localization.Get(condition_key), 
            won_battle_today ? 1 : 0, 1);
        collect_message.collect_label.text = string.Format(Localization.Get(collect_key), 
            ProjectSettingsDbCastle.dailyPVEReward[ts.grade]);
    }
}
