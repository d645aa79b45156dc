/*
 * Drives the spell tower quest entry in the town, which TownQuests shows in place of the daily
 * quests until this quest is done. A click opens the collect panel once the spell tower's grade is
 * above zero, and the condition panel otherwise. If the tower is upgrading, the show button points
 * the player at the tower and then at the finish upgrade button. Collecting sends the spell tower
 * quest request and swaps this entry for the PvE quest through the parent TownQuests, which must
 * be set before OnCollect runs.
 */
using UnityEngine;
using System.Collections;
using models.user;

/// <summary>
/// Town quest spell tower.
/// </summary>
public class TownQuestSpellTower : MonoBehaviour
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
    [System.NonSerialized]
    public TownQuests parent;

    /// <summary>
    /// Button to blink.
    /// </summary>
    public UISpriteAnimation blink;
    
    /// <summary>
    /// Unscaled seconds counted between blinks by PlayBlinkAnimation.
    /// </summary>
    private float elapsed;

    public AudioClip collectClip;
    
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
        OnLocalize();

        // Handlers added here are removed in OnDisable, so each enable registers them once.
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
        // Same blink cycle as the other quests: hidden for 6 unscaled seconds, then one
        // non-looping play.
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
        // The guide only starts while the spell tower is upgrading; otherwise the show button just
        // closes the panel.
        models.user.building.BuildingSlot ts = models.user.UserModel.Instance.GetBuildingWithId((int)models.content.building.BuildingName.SpellTower);
        if (ts.IsBuildingUpgrading)
        {
            CoroutineHandler.StartCoroutine_Static(OnShowCoroutine());
        }
    }
    
    /// <summary>
    /// Wait until need go to the finish upgrade button.
    /// </summary>
    /// <returns>Coroutine.</returns>
    private IEnumerator OnShowCoroutine()
    {
        // The camera is focused with 0.3, a zero vector and the far zoom before the arrow points
        // at the tower's map object by name.
        UITownCamera.thisStatic.Focus(0.3f, Vector3.zero, UITownCamera.thisStatic.CalculateFarZoom ());
        DbShowMeHow.PointAt(ProjectSettingsDbBuildings.GetMapName(models.content.building.BuildingName.SpellTower), Tutorial.TooltipArrowDirection.down, true);
        // This is polled once per frame with no time limit, until the loading progress bar or the
        // building menu's finish upgrade button is visible.
        while (!ProjectSettingsSceneLoader.thisStatic.progressBar.gameObject.activeInHierarchy
               && !PlayerTownStructure.thisStatic.buildingMenu.finishUpgradeButton.gameObject.activeInHierarchy) 
        {
            yield return new WaitForEndOfFrame ();
        }
        DbShowMeHow.RemoveArrows();
        DbShowMeHow.PointAt("Finish upgrade button", Tutorial.TooltipArrowDirection.down, true);
    }

    /// <summary>
    /// When user collects rewards it.
    /// </summary>
    private void OnCollect()
    {
        // Unlike the daily quests there is no can_collect_today check, so every click of the
        // collect button sends the request.
        collect_message.Hide();

        QuestSpellTowerCommand command = new QuestSpellTowerCommand();
        command.Run(() => {    
                if (!ProjectSettingsUser.soundOff) {
                    NGUITools.PlaySound(collectClip, 0.4f, 1.0f); 
                }
                // In the first delegate this entry fades out and the PvE entry fades in, and it
                // returns true. The error delegate reverses the swap.
                TownQuests.SmoothlyHideQuest(gameObject);
                TownQuests.SmoothlyShowQuest(parent.pve.gameObject);
                return true; }, 
                    (QuestSpellTowerResult result) => {
            
            // Only the resource display is refreshed on success; no analytics event is sent here.
            PlayerTownStructure.thisStatic.ResourceCountUpdate(models.user.UserModel.Instance.wallet);
        },
                (RestError error) => { 
            TownQuests.SmoothlyHideQuest(parent.pve.gameObject);
            TownQuests.SmoothlyShowQuest(gameObject); 
        });
    }

    /// <summary>
    /// Show one of two blocks.
    /// </summary>
    private void OnClick()
    {
        models.user.building.BuildingSlot ts = models.user.UserModel.Instance.GetBuildingWithId((int)models.content.building.BuildingName.SpellTower);
        // Any grade above zero counts as built and opens the collect panel.
        if (ts.grade > 0)
        {
            // Show collect message
            collect_message.Show();
            condition_message.gameObject.SetActive(false);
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
        // The reward and collect texts are formatted with a fixed 1; the condition labels are not
        // set here.
        condition_message.reward_label.text = string.Format(Localization.Get(condition_reward_key), 
            1);
        condition_message.show_label.text = Localization.Get(condition_show_key);
        collect_message.collect_label.text = string.Format(Localization.Get(collect_key), 
            1);
    }
}
