
/*
 * One row of the achievements window, showing the caption, a description filled with the target
 * value, the reward, progress and stars. It also plays the claim sound and carries the two flags
 * that let the window rebuild it after a claim. The window sets its fields; this component mostly
 * localizes and cleans up.
 */
using models.content;

using UnityEngine;


public class UITownAchievementsWindowEntry : MonoBehaviour {
    [HideInInspector]
    public int id;

    [HideInInspector]
    public int groupId;

    [HideInInspector]
    public int prerequisitesValue;

    [HideInInspector]
    public int tab;

    public UILabel captionLabel;

    public UILabel prerequisitesLabel;

    public UILabel progressLabel;

    public GameObject rewardsObject;

    public UILabel rewardsCaptionLabel;

    public UILabel crystalsLabel;

    public UISprite crystalsSprite;

    public UILabel finishedLabel;

    public UISlider progressSlider;

    public UIButton claimButton;

    public GameObject[] stars;

    public UILabel claimButtonLabel;

    public UILabel throbberLabel;

    /// <summary>
    /// Set by the claim reward's callbacks and cleared by the window's RefreshEntry once both this
    /// flag and upgradeAnimationFinished are true.
    /// </summary>
    [HideInInspector]
    public bool serverUpgradeSuccess;

    [HideInInspector]
    public bool upgradeAnimationFinished;

    void Awake() {
        claimSound = GetComponent<UIPlaySoundDW>();
        throbberLabel.enabled = false;
    }

    void LateUpdate() {
    }

    void OnEnable() {
        OnLocalize();
    }

    void OnDisable() {
        // When hidden, any crystal fade is jumped to its end and removed, and the label is made
        // transparent. A non-forced refresh is then requested for the group's current display.
        var claimComponent = claimButton.GetComponent<UITownAchievementClaimReward>();
        var tweenAlpha = claimComponent.claimCrystalsWidget.GetComponent<TweenAlpha>();
        if (tweenAlpha != null) {
            tweenAlpha.Sample(1f, true);
            tweenAlpha.enabled = false;
            Destroy(tweenAlpha);
        }
        claimComponent.claimCrystalsWidget.alpha = 0f;
        var display = ProjectSettingsDbAchievements.GetRelevantDisplay(groupId);
        
        UITownAchievementsWindow.RefreshEntry_Static(display);
    }

    public void OnLocalize() {
        var ci = string.Format("ACHIEVEMENT_CAPTION_ID_{0}", id);
        captionLabel.text = Localization.Get(ci);
        var cdi = string.Format("ACHIEVEMENT_DESCRIPTION_ID_{0}", id);
        var cd = Localization.Get(cdi);
        var prerequisitesValueString = prerequisitesValue.FormatNumber(false);
        // The description text is a format string whose {0} receives the formatted target value.
        prerequisitesLabel.text = string.Format(cd, prerequisitesValueString);
    }
    
	public void PlayClaimSound() {
        claimSound.Play();
    }

    private UIPlaySoundDW claimSound;
}
