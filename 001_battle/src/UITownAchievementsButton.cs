/*
 * Achievements button showing a count badge that blinks while the count is positive. When tapped,
 * it opens the achievements window through the scene's WindowsPanel.
 */
using models.content;
using models.user;

using System;
using UnityEngine;


public class UITownAchievementsButton : MonoBehaviour {
    public UISprite badge;

    public UILabel badgeLabel;

    public BlinkAnimation blinkAnimation;

    public void SetBadgeValue(int value) {
        badgeLabel.text = value.ToString();
        badge.cachedGameObject.SetActive(value > 0);
        if (value <= 0) {
            blinkAnimation.Stop();
        }
        // At zero or below, the badge hides and blinking stops and stays stopped.
        blinkAnimation.stop = value <= 0;
    }

    void Awake() {
        blinkAnimation.Stop();
    }

    void OnClick() {
        var wp = UnityEngine.Object.FindObjectOfType<WindowsPanel>();
        wp.Activate(PlayerTownStructure.thisStatic.achievementsWindow.GetComponent<Window>(), null);
    }
}
