/*
 * Lists the player's battle logs in two tabs. Tab 0 shows defenses from the attack log checker and
 * marks them read. Tab 1 shows the player's own attacks, fetched by a command while the checker
 * holds no list and then cached on the checker. Each tab switch destroys the old entries and
 * creates new ones from a hidden prefab in a scroll grid. Enabling loads tab 0 the first time and
 * hooks drag and fade-click handlers that disabling removes; clicks, drags and disabling all hide
 * the shared player popup menu.
 */
using System.Collections.Generic;
using models.user;
using UnityEngine;
using models;
using System.Linq;

public class UITownDefenseLogWindow : MonoBehaviour
{
  public UITownDefenseLogWindowEntry entryDefensePrefab;
  public UIScrollView entryScrollView;
  public UILabel noAttacksLabel;

  private List<UITownDefenseLogWindowEntry> entryList;
  private UIGrid entryGrid;

  /// <summary>
  /// -1 means no tab has been loaded yet. SelectTab ignores a request for the tab already shown.
  /// </summary>
  private int current_tab;
  public UITownDefenseLogWindowTab[] tabs;

  private WindowsPanel windowsPanel;
  private UIEventTrigger fadeTrigger;

  int ratingConstant = 10;
  int ratingMultiplier = 2;

  public void SelectTab(int tab)
  {
    if (current_tab == tab)
      return;

    PopUps.instance.playerMenu.gameObject.SetActive(false);
    PopUps.instance.playerMenu.target = null;

    current_tab = tab;

    ClearList();
    FillList(tab);

    noAttacksLabel.text = tab == 0 ? Localization.Get("NO_RECENT_ATTACKS") : Localization.Get("YOU_DIDNT_ATTACK");

    // Springs the list to its top position; the int.MaxValue strength makes the move immediate.
    SpringPanel.Begin(entryScrollView.gameObject, new Vector3(0, 115), 0x7FFFFFFF);
  }

  void OnScrollViewDrag()
  {
    PopUps.instance.playerMenu.gameObject.SetActive(false);
    PopUps.instance.playerMenu.target = null;
  }

  void OnClick()
  {
    PopUps.instance.playerMenu.gameObject.SetActive(false);
    PopUps.instance.playerMenu.target = null;
  }

  void OnDragEnd()
  {
    PopUps.instance.playerMenu.gameObject.SetActive(false);
    PopUps.instance.playerMenu.target = null;
  }

  void OnFadeClick()
  {
    PopUps.instance.playerMenu.gameObject.SetActive(false);
    PopUps.instance.playerMenu.target = null;
  }

  void Awake()
  {
    windowsPanel = FindObjectOfType(typeof(WindowsPanel)) as WindowsPanel;
    fadeTrigger = windowsPanel.sharedGroup.fade.GetOrAddComponent<UIEventTrigger>();

    entryList = new List<UITownDefenseLogWindowEntry>();
    entryGrid = entryScrollView.gameObject.GetComponent<UIGrid>();

    // The prefab stays inactive; AddEntry activates each copy after filling it.
    entryDefensePrefab.gameObject.SetActive(false);

    for (int i = 0; i < tabs.Length; i++)
    {
      tabs[i].index = i;
      tabs[i].window = this;
    }

    current_tab = -1;
  }

  void OnEnable()
  {
    if (current_tab == -1)
    {
      SelectTab(0);
    }
    else
    {
      UIToggle tgl = tabs[current_tab].GetComponent<UIToggle>();
      if (tgl.value)
        SelectTab(current_tab);
    }

    entryScrollView.onDragFinished = OnScrollViewDrag;
    // Added on each enable and removed in OnDisable, so the handler is registered once while the
    // window is shown.
    EventDelegate.Add(fadeTrigger.onClick, OnFadeClick);
  }

  void OnDisable()
  {
    PopUps.instance.playerMenu.gameObject.SetActive(false);
    PopUps.instance.playerMenu.target = null;
    
    foreach (UITownDefenseLogWindowTab tab in tabs)
    {
      tab.GetComponent<UIToggle>().value = false;
    }
    
    entryScrollView.onDragFinished = null;
    EventDelegate.Remove(fadeTrigger.onClick, OnFadeClick);
  }

  void ClearList()
  {
    foreach (UITownDefenseLogWindowEntry entry in entryList)
    {
      Destroy(entry.gameObject);
    }

    entryList.Clear();
  }

  /// <summary>
  /// Example: at my level 12 against enemy level 10, a win gives 10 - 2*2 = 6, floored at 0, and a
  /// loss gives -10 - 4 = -14. Losses are not clamped, so losing to an enemy 10 levels higher gives
  /// -10 + 20 = 10.
  /// </summary>
  int GetRating(int enemyLevel, bool isWin)
  {
    int myLevel = UserModel.Instance.progress.level;
    int result = 0;
    
    if (isWin)
    {
      result = ratingConstant - ((myLevel - enemyLevel) * ratingMultiplier);
      result = Mathf.Max(result, 0);
    }
    else
    {
      result = (-1 * ratingConstant) - ((myLevel - enemyLevel) * ratingMultiplier);
    }
      
    return result;
  }

  void AddEntry(DefenseLogEntry logEntry)
  {
    UITownDefenseLogWindowEntry entry = Instantiate(entryDefensePrefab) as UITownDefenseLogWindowEntry;
    entry.window = this;
    // Names are zero-padded to three digits, such as Entry 007, so name order matches insertion
    // order up to 999 entries.
    entry.name = "Entry " + entryList.Count.ToString("d3");
    // The local transform is reset after parenting, so the grid alone places and scales each
    // entry.
    entry.transform.parent = entryGrid.transform;
    entry.transform.localPosition = Vector3.zero;
    entry.transform.localRotation = Quaternion.identity;
    entry.transform.localScale = Vector3.one;
    
    entry.defenceLog = logEntry;

    //set enemy and battle info
    entry.SetEnemy(logEntry.log.enemyName, logEntry.log.enemyLevel, logEntry.log.enemyRating, logEntry.log.enemyUnits, logEntry.log.enemySpells);
    // starsCount.Value relies on SetEntries having already filled any null star count.
    entry.SetResult(logEntry.isWin, logEntry.log.rating, logEntry.isDefense, logEntry.log.starsCount.Value, logEntry.log.damagePercent);
    entry.SetTime(logEntry.log.date);
    entry.SetResources(logEntry.log.gold, logEntry.log.stone, logEntry.log.wood);

    entryList.Add(entry);
    entry.gameObject.SetActive(true);

    // Fades each new entry in from transparent over 0.2 seconds.
    TweenAlpha tweenAlpha = TweenAlpha.Begin(entry.gameObject, 0.2f, 1.0f);
    tweenAlpha.from = 0;
    tweenAlpha.style = UITweener.Style.Once;

  }

  private void FillList(int tab)
  {
      switch (tab)
      {
          case 0:

              // Opening the defense tab marks the logs read and sets the town button's badge to
              // zero.
              AttackLogChecker.thisStatic.MarkLogAsRead();
              PlayerTownStructure.thisStatic.defenseLogButton.SetBadgeValue(0);
              SetEntries(AttackLogChecker.thisStatic.defenseLogList, true);
              break;

          case 1:

              // A null list means attacks were never fetched; an empty list is shown with the
              // no-attacks label.
              if (AttackLogChecker.thisStatic.attackLogList == null)
              {
                  GetAttackLogList();
              }
              else
              {
                  SetEntries(AttackLogChecker.thisStatic.attackLogList, false);
              }
              break;
      }
  }

    private void SetEntries(List<DefenseLogModel> list, bool isDefense)
    {
        noAttacksLabel.gameObject.SetActive(list.Count == 0);
        foreach (var d in list)
        {
            if (d.starsCount == null)
            {
                // A missing star count is taken from the winner: team 0 gives 3 stars and 100%
                // damage, any other team gives 0 and 0%. One or more stars counts as a win.
                d.starsCount = (d.winnerTeam == 0 ? 3 : 0);
                d.damagePercent = d.winnerTeam == 0 ? 100 : 0;
            }
            var logEntry = new DefenseLogEntry { log = d, isWin = d.starsCount.Value > 0, isDefense = isDefense };
            AddEntry(logEntry);       
        }
        entryGrid.repositionNow = true;
        // Scrolling is enabled only when there are more than three entries.
        entryScrollView.enabled = list.Count > 3;
        entryGrid.Reposition();
    }

    private void GetAttackLogList()
    {
        var command = new AttackLogCommand();
        command.Run(null, result =>
            {
                // The result is cached even when the user has left the tab, so later visits show
                // it without fetching again.
                AttackLogChecker.thisStatic.attackLogList = result.attackLog;
                // The list is only filled if this window is still on the attack tab.
                if (current_tab != 1)
                    return;
                if (AttackLogChecker.thisStatic.attackLogList != null)
                {
                    SetEntries(AttackLogChecker.thisStatic.attackLogList, false);
                }
                
            });
    }

  /// <summary>
  /// Pairs a log with whether it counts as a win and whether it came from the defense tab.
  /// </summary>
  public struct DefenseLogEntry
  {
      public DefenseLogModel log { get; set; }
      public bool isWin { get; set; }
      public bool isDefense { get; set; }
  }
}
