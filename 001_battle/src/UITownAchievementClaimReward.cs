/*
 * Claims an achievement's crystal reward through AchievementClaimCommand and animates the star and
 * the crystal label. The entry is rebuilt only after both the crystal fade finishes and the server
 * reports success. Each of these sets its own flag on the entry before asking for a non-forced
 * refresh, so whichever happens second triggers the rebuild. claimInProgressID marks the claim
 * until success or error resets it to -1.
 */
using DevToDev;
using models.user;
using Command.user;
using models.content;
using UnityEngine;


public class UITownAchievementClaimReward : MonoBehaviour {
    public UIWidget claimCrystalsWidget;

    public UILabel claimCrystalsLabel;

    public GameObject rewardObject;

    public UITownAchievementsWindowEntry entry;

    [HideInInspector]
    public GameObject currentStar;

    [HideInInspector]
    public int achievementId;

    [HideInInspector]
    public int crystalReward;

    private void OnClick() {
        // Set before the command runs, so the label already reads, for example, +25 when it fades
        // in.
        claimCrystalsLabel.text = "+" + crystalReward.ToString();

        var command = new AchievementClaimCommand(achievementId);
        command.Run(
            () => {
                UITownAchievementsWindow.claimInProgressID = achievementId;
                gameObject.SetActive(false);
                rewardObject.SetActive(false);
                currentStar.transform.localScale = Vector3.zero;
                currentStar.SetActive(true);
                entry.PlayClaimSound();
                var tweenScaleStar = TweenScale.Begin(currentStar, 1f, Vector3.one);
                // The star grows from zero, overshoots to 1.1 halfway through its one second, and
                // settles at 1.
                tweenScaleStar.animationCurve = new AnimationCurve(
                    new Keyframe(0f, 0f),
                    new Keyframe(0.5f, 1.1f),
                    new Keyframe(0.95f, 1f),
                    new Keyframe(1f, 1f)
                );
                var claimCrystalFader = TweenAlpha.Begin(claimCrystalsWidget.gameObject, 2f, 1f);
                // The crystal label reaches full opacity 30 percent into its two seconds and stays
                // there.
                claimCrystalFader.animationCurve = new AnimationCurve(
                    new Keyframe(0f, 0f),
                    new Keyframe(0.3f, 1f),
                    new Keyframe(1f, 1f)
                );
                // Added as one-shot, so it runs only for this fade.
                EventDelegate.Add(claimCrystalFader.onFinished, () => {
                    var ad = AchievementModel.GetById(achievementId);
                    var display = ProjectSettingsDbAchievements.GetRelevantDisplay(ad.achievementGroup);
                    UITownAchievementsWindow.GetEntryForDisplay(display).upgradeAnimationFinished = true;
                    UITownAchievementsWindow.RefreshEntry_Static(display);
                }, true);

                return true;
            },
            result => {
                PlayerTownStructure.thisStatic.ResourceCountUpdate(UserModel.Instance.wallet);
                UITownAchievementsWindow.claimInProgressID = -1;
                var ad = AchievementModel.GetById(achievementId);
                var display = ProjectSettingsDbAchievements.GetRelevantDisplay(ad.achievementGroup);
                UITownAchievementsWindow.GetEntryForDisplay(display).serverUpgradeSuccess = true;
                UITownAchievementsWindow.RefreshEntry_Static(display);
                SharingSystem.thisStatic.Share(ProjectSettingsSocial.SocialEvents.AchievementClaim, achievementId.ToString());

                // Accrual is reported only outside the tutorial, for non-tester users, and when
                // the result's crystal count exceeds the wallet's.
                if (!PlayerTownStructure.IsTutorial && !UserModel.Instance.tester && (result.crystal - UserModel.Instance.wallet.crystal > 0)) {
                    DevToDevSDK.CurrencyAccrual(crystalReward, "crystals", AccrualType.Earned);
                }
            },
            error => {
                // On error, the claim marker is cleared and every entry is force-refreshed from
                // current data.
                UITownAchievementsWindow.claimInProgressID = -1;
                UITownAchievementsWindow.RefreshEntries_Static();
            }
        );
    }
}
