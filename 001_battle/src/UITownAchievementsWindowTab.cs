/*
 * Forwards a tab toggle switching on to its window's SelectTab. Index and window are filled in by
 * the window's Awake, and switching off is ignored.
 */
using UnityEngine;


public class UITownAchievementsWindowTab : MonoBehaviour {
    [HideInInspector]
    public int index;

    [HideInInspector]
    public UITownAchievementsWindow window;

    void Awake() {
        toggle = GetComponent<UIToggle>();
        EventDelegate.Add(toggle.onChange, StateChange);
    }

    void OnDestroy() {
        EventDelegate.Remove(toggle.onChange, StateChange);
    }

    private void StateChange() {
        if (UIToggle.current.value) {
            window.SelectTab(index);
        }
    }

    private UIToggle toggle;
}
