/*
 * Drives the daily PvP quest entry in the town. On enable it counts how many of the user's
 * dailyPvp timestamps fall on or after Server.Today and takes the array length as the number
 * required. A click then opens the collect panel when all are won and the condition panel
 * otherwise. The show button guides the player to the attack button and then to the PvP button on
 * the map window, and the collect button sends the daily PvP reward request. TownQuests sets
 * parent and can_collect_today.
 */
using DevToDev;
using UnityEngine;
using Command.user;
using System.Collections;
using System;
using models.user;

/// <summary>
/// Town quest PvP.
/// </summary>
public class TownQuestPvp : MonoBehaviour
{
    /// <summary>
    /// Condition text key.
    /// </summary>
    private const string condition_key = "QUEST_CONDITION_PVP";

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

    /// <summary>
    /// Sound played on collection unless sound is switched off.
    /// </summary>
    public AudioClip collectClip;
        
    /// <summary>
    /// How many battles I won this day.
    /// </summary>
    private int won_battles_today;

    /// <summary>
    /// Number of entries in dailyPvp, taken as the count of wins needed today.
    /// </summary>
    private int required_battles_today;

    /// <summary>
    /// Unscaled seconds counted by PlayBlinkAnimation between blinks.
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
        // Counts are computed only on enable, so wins after that are not reflected until the next
        // enable.
        long today = Server.Today;
        won_battles_today = 0;
        // Example: three timestamps with two at or after today give 2 of 3 and keep the condition
        // panel. An empty array gives 0 of 0, which counts as complete.
        foreach (long time in models.user.UserModel.Instance.dailyPvp)
        {
            if (time >= today)
            {
                won_battles_today++;
            }
        }
        required_battles_today = models.user.UserModel.Instance.dailyPvp.Length;
        
        OnLocalize();

        // Handlers are added here and removed in OnDisable, pairing each enable with one
        // registration.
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
        // A playing blink pauses the timer. A finished one is hidden on the next frame, and the
        // 6-second wait restarts, using unscaled time.
        if (blink.gameObject.activeSelf && blink.isPlaying)
        {
            return;
        }

        elapsed += Time.unscaledDeltaTime;
        if (elapsed < blink_length)
        {
            blink.gameObject.SetActive(false);
            return;
        }
        
        // Each blink is a single, non-looping play from the first frame.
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
    /// Wait until need go to the PvP battle.
    /// </summary>
    /// <returns>Coroutine.</returns>
    private IEnumerator OnShowCoroutine()
    {
        DbShowMeHow.PointAt("UI town scene/GUI/GUI camera/HUD panel/HUD bottom right/Attack button", Tutorial.TooltipArrowDirection.right, true);
        // This is polled once per frame with no time limit. The arrow moves to the PvP button when
        // either the loading progress bar or the map chooser window becomes visible.
        while (!ProjectSettingsSceneLoader.thisStatic.progressBar.gameObject.activeInHierarchy
               && !PlayerTownStructure.thisStatic.mapChooserWindow.gameObject.activeSelf)
        {
            yield return new WaitForEndOfFrame();
        }
        DbShowMeHow.RemoveArrows();
        DbShowMeHow.PointAt("UI town scene/GUI/GUI camera/Windows panel/Map/PVP Panel/PVP button", Tutorial.TooltipArrowDirection.down, true);
    }
    
    
    /// <summary>
    /// When user collects rewards it.
    /// </summary>
    private void OnCollect()
    {
        collect_message.Hide();
        if (!can_collect_today)
        {
            return;
        }
        
        // Get Resource
        int crystalBeforeCommand = models.user.UserModel.Instance.wallet.crystal;
        
        // The first delegate clears the flag and fades this quest out, returning whether all
        // required battles are won. The error delegate reverses both so the quest can be collected
        // again.
        DailyPvpCommand command = new DailyPvpCommand();
        command.Run(() => {
                if (!ProjectSettingsUser.soundOff) {
                    NGUITools.PlaySound (collectClip, 0.4f, 1.0f);
                }
                can_collect_today = false;
                TownQuests.SmoothlyHideQuest(gameObject);
                return won_battles_today >= required_battles_today; 
            },
                (DailyResult result) => { 
                PlayerTownStructure.thisStatic.ResourceCountUpdate (UserModel.Instance.wallet);
                    // Crystals gained are reported to analytics only outside the tutorial and for
                    // non-tester users, measured against the count read before the request.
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
        // Unlike the PvE quest there is no campaign check, so one of the two panels always opens.
        if (won_battles_today >= required_battles_today)
        {
            // Show collect message
            condition_message.gameObject.SetActive(false);
            collect_message.Show();
        } 
        else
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
        // The reward shown comes from dailyPVPReward at the castle's grade, so that grade must be
        // a valid index.
        models.user.building.BuildingSlot ts = models.user.UserModel.Instance.GetBuildingWithId((int)models.content.building.BuildingName.Castle);
        
        // Both panels show the same progress text, formatted with the wins so far and the number
        // required.
        condition_message.condition_label.text = string.Format(Localization.Get(condition_key), 
            won_battles_today, required_battles_today);
        condition_message.reward_label.text = string.Format(Localization.Get(condition_reward_key), 
            ProjectSettingsDbCastle.dailyPVPReward[ts.grade]);
        condition_message.show_label.text = Localization.Get(condition_show_key);
        
        collect_message.condition_label.text = string.Format(Localization.Get(condition_key), 
            won_battles_today, required_battles_today);
        collect_message.collect_label.text = string.Format(Localization.Get(collect_key), 
            ProjectSettingsDbCastle.dailyPVPReward[ts.grade]);
    }
}
