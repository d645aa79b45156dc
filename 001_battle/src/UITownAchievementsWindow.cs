
/*
 * Achievements window that keeps one entry per achievement group, created lazily from a prefab
 * under the grid and indexed both by group id and in a list sorted by group id. Tabs choose which
 * groups are active. Each tab remembers its scroll offset, and the first visit to a tab scrolls to
 * its first claimable entry. Static wrappers reach the live instance through thisStatic, and calls
 * made while the window is inactive change nothing.
 */
using models.content;
using models.user;

using System;
using System.Collections;
using System.Collections.Generic;

using UnityEngine;


public class UITownAchievementsWindow : MonoBehaviour {
    public UITownAchievementsWindowEntry entryPrefab;

    public UITownAchievementsWindowTab[] tabs;

    public UIGrid grid = null;

    public static bool IsCommandInProgress {
        get { return false; }
    }

    /// <summary>
    /// Achievement id whose claim is running, or -1 when none is.
    /// </summary>
    public static int claimInProgressID = -1;

    public static bool serverUpgradeSuccess;

    public static bool upgradeAnimationFinished;

    public static UITownAchievementsWindow thisStatic;

    void Awake () {
        thisStatic = this;
        // scrollView is taken from the inspector-assigned grid's parent before grid is replaced by
        // the first UIGrid found among the children.
        scrollView = grid.transform.parent.GetComponent<UIScrollView>();
        grid = GetComponentInChildren<UIGrid>();
        tabsLastPosition = new Vector3[tabs.Length];
        tabsVisited = new bool[tabs.Length];
        for (int i = 0; i < tabs.Length; ++i) {
            tabs[i].index = i;
            tabs[i].window = this;
        }
    }

    void OnEnable() {
        // Resetting to -1 ensures the next SelectTab never returns early, and every tab starts
        // unvisited at y 120.
        current_tab = -1;
        for (int i = 0; i < tabs.Length; ++i) {
            tabsLastPosition[i] = Vector3.up * 120f;
            tabsVisited[i] = false;
        }
        RefreshEntries();

        UITownAchievementsWindowEntry firstUnclaimedAchievement = null;
        // Tabs are searched in order and entries in group id order, so the first claimable entry
        // of the lowest tab wins; with none, tab 0 is used.
        for (int i = 0; i < ProjectSettingsDbAchievements.tabs.Length; ++i) {
            foreach (var entry in entriesList) {
                if (i != entry.tab || !entry.claimButton.gameObject.activeSelf) {
                    continue;
                }
                firstUnclaimedAchievement = entry;
                break;
            }
            if (null != firstUnclaimedAchievement) {
                break;
            }
        }
        var tab = (null != firstUnclaimedAchievement)
            ? firstUnclaimedAchievement.tab
            : 0;
        var tabToggle = tabs[tab].GetComponent<UIToggle>();
        // SelectTab is called here only when that tab's toggle is already on; otherwise this
        // method selects nothing.
        if (tabToggle.value) {
            SelectTab(tab);
        }
    }

    public void SelectTab(int tab) {
        if (current_tab == tab) {
            return;
        }

        thisStatic.RefreshEntries();

        var panel = scrollView.GetComponent<UIPanel>();
        var springPanel = panel.GetComponent<SpringPanel>();
        // A running spring is destroyed so it cannot keep pulling the panel after the switch.
        if (null != springPanel) {
            springPanel.enabled = false;
            Destroy(springPanel);
        }

        // The outgoing tab's offset is saved only when a tab was selected, not right after
        // OnEnable's reset.
        if (current_tab >= 0) {
            tabsLastPosition[current_tab] = panel.cachedTransform.localPosition;
            tabsVisited[current_tab] = true;
        }
        
        current_tab = tab;
        var visibleEntries = ProjectSettingsDbAchievements.tabs[tab];
        foreach (var kv in entries) {
            kv.Value.gameObject.SetActive(visibleEntries.Contains(kv.Key));
        }

        // This replaces any earlier handler, and scrolling waits until the grid has laid out the
        // newly active entries.
        grid.onReposition = delegate {
            CoroutineHandler.StartCoroutine_Static(Readjust(true));
        };
        grid.Reposition();
    }

    public static void RefreshEntries_Static() {
        if (null != thisStatic) {
            thisStatic.RefreshEntries();
        }
    }

    public static void RefreshEntry_Static(ProjectSettingsDbAchievements.Display display, bool force = false) {
        if (null != thisStatic) {
            thisStatic.RefreshEntry(display, force);
        }
    }

    public static void Readjust_Static(bool changedTab) {
        if (null != thisStatic) {
            CoroutineHandler.StartCoroutine_Static(thisStatic.Readjust(changedTab));
        }
    }

    /// <summary>
    /// Requires thisStatic to be set; returns null when the group has no entry.
    /// </summary>
    public static UITownAchievementsWindowEntry GetEntryForDisplay(ProjectSettingsDbAchievements.Display display) {
        UITownAchievementsWindowEntry window;
        thisStatic.entries.TryGetValue(display.model.achievementGroup, out window);
        return window;
    }

    private IEnumerator Readjust(bool changedTab) {
        if (!gameObject.activeSelf) {
            yield break;
        }

        // Waiting for the end of the frame lets the grid layout settle before positions are read.
        yield return new WaitForEndOfFrame();

        if (changedTab) {
            // A strength of int.MaxValue makes the spring reach the saved offset almost at once,
            // and the bounds then keep it inside the content.
            SpringPanel.Begin(
                scrollView.gameObject,
                tabsLastPosition[current_tab],
                2147483647f
            );
            scrollView.RestrictWithinBounds(true);
        }

        // A tab seen before keeps its saved offset; only a first visit scrolls to a claimable
        // entry.
        if (tabsVisited[current_tab]) {
            yield break;
        }
        
        UITownAchievementsWindowEntry unclaimedEntry = null;
        foreach (var entry in entriesList) {
            if (!entry.gameObject.activeSelf) {
                continue;
            }
            if (!entry.claimButton.gameObject.activeSelf) {
                continue;
            }
            unclaimedEntry = entry;
            break;
        }

        if (null != unclaimedEntry) {
            // Puts the entry at the top offset of 120, capped so the view does not pass the
            // content end. For example, an entry at y -300 gives 420, and with content 700 high
            // the cap of 334 wins.
            var unclaimedPosition = Vector3.up*120f - unclaimedEntry.transform.localPosition;
            var bounds = NGUIMath.CalculateRelativeWidgetBounds(scrollView.transform);
            unclaimedPosition.y = Mathf.Min(unclaimedPosition.y, bounds.size.y - 366f);
            SpringPanel.Begin(scrollView.gameObject, unclaimedPosition, 4f);
        }
    }

    private void RefreshEntry(ProjectSettingsDbAchievements.Display display, bool force) {
        if (!gameObject.activeSelf) {
            return;
        }

        UITownAchievementsWindowEntry entry;
        // Missing entries are created even in non-forced calls. They are positioned at zero with
        // unit scale and named by the group padded to three digits, for example Entry 007.
        if (!entries.TryGetValue(display.model.achievementGroup, out entry)) {
            entry = Instantiate(entryPrefab) as UITownAchievementsWindowEntry;
            entry.groupId = display.model.achievementGroup;
            entry.name = string.Format("Entry {0}", display.model.achievementGroup.ToString("d3"));
            entry.transform.parent = grid.transform;
            entry.transform.localPosition = Vector3.zero;
            entry.transform.localRotation = Quaternion.identity;
            entry.transform.localScale = Vector3.one;
            entries.Add(display.model.achievementGroup, entry);
            entriesList.Add(entry);
        }

        // A non-forced refresh is ignored until both the server success and the finished animation
        // have been flagged; then both flags are cleared.
        if (!force) {
            if (!(entry.serverUpgradeSuccess && entry.upgradeAnimationFinished)) {
                return;
            }
        }

        entry.serverUpgradeSuccess = false;
        entry.upgradeAnimationFinished = false;

        entry.id = display.model.achievementId;
        entry.prerequisitesValue = display.model.metricValue;
        entry.OnLocalize();

        var firstInvalidStarIndex = -1;
        for (var i = 0; i < entry.stars.Length; ++i) {
            var ts = entry.stars[i].GetComponent<TweenScale>();
            if (null != ts) {
                ts.enabled = false;
                Destroy(ts);
            }
            entry.stars[i].transform.localScale = Vector3.one;
            // Stars below the current level are shown, or all of them when done. For example,
            // level 2 shows only the first star, so the first hidden index is 1 and that star is
            // the one the claim animation pops in.
            entry.stars[i].SetActive(display.type == ProjectSettingsDbAchievements.DisplayType.DONE || i+1 < display.model.levelId);
            if (firstInvalidStarIndex == -1 && !entry.stars[i].activeSelf) {
                firstInvalidStarIndex = i;
            }
        }
        if (firstInvalidStarIndex == -1) {
            firstInvalidStarIndex = 2;
        }

        entry.claimButton.gameObject.SetActive(ProjectSettingsDbAchievements.DisplayType.AVAILABLE_TO_REWARD == display.type);
        var claimReward = entry.claimButton.GetComponent<UITownAchievementClaimReward>();
        claimReward.achievementId = display.model.achievementId;
        claimReward.crystalReward = display.model.crystalReward;
        claimReward.currentStar = entry.stars[firstInvalidStarIndex];
        claimReward.claimCrystalsWidget.alpha = 0;

        entry.progressSlider.gameObject.SetActive(ProjectSettingsDbAchievements.DisplayType.PROGRESS == display.type);
        if (entry.progressSlider.gameObject.activeSelf) {
            entry.progressLabel.text = string.Format(
                "{0}/{1}",
                display.metric,
                display.model.metricValue
            );
            // A metric of 30 out of 50 shows 30/50 and a slider value of 0.6.
            entry.progressSlider.value = (float)display.metric/display.model.metricValue;
        }
        
        entry.rewardsObject.SetActive(ProjectSettingsDbAchievements.DisplayType.DONE != display.type);
        entry.finishedLabel.gameObject.SetActive(ProjectSettingsDbAchievements.DisplayType.DONE == display.type);
        
        entry.crystalsLabel.text = display.model.crystalReward.ToString();
    }

    private void RefreshEntries() {
        if (!gameObject.activeSelf) {
            return;
        }

        List<ProjectSettingsDbAchievements.Display> achievements,
            progresses, dones;
        ProjectSettingsDbAchievements.GetListsToDisplay(out achievements, out progresses, out dones);
        var entriesToDisplay = new List<ProjectSettingsDbAchievements.Display>();
        entriesToDisplay.AddRange(achievements);
        entriesToDisplay.AddRange(progresses);
        entriesToDisplay.AddRange(dones);
        foreach (var display in entriesToDisplay) {
            RefreshEntry(display, true);
        }

        // Comparing by difference keeps the list in ascending group id order, which the
        // first-claimable searches rely on.
        entriesList.Sort((x, y) => {
            return x.groupId - y.groupId;
        });


        // A group listed in several tabs ends up with the last such tab.
        for (int i = 0; i < ProjectSettingsDbAchievements.tabs.Length; ++i) {
            var visible = ProjectSettingsDbAchievements.tabs[i];
            foreach (var kv in entries) {
                if (visible.Contains(kv.Key)) {
                    kv.Value.tab = i;
                }    
            }
        }
    }

	private Dictionary<int, UITownAchievementsWindowEntry> entries
        = new Dictionary<int, UITownAchievementsWindowEntry>();

    private List<UITownAchievementsWindowEntry> entriesList
        = new List<UITownAchievementsWindowEntry>();

    private UIScrollView scrollView = null;

    private Vector3[] tabsLastPosition;

    private bool[] tabsVisited;

    private int current_tab;

}
