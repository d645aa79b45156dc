/*
 * Fills a horizontal NGUI grid with entries for the buildings, units, towers or spells whose ids
 * are passed to Show, then positions the scroll view. Show chooses the header and the loader from
 * the numeric type. Each loader sets a cell width, destroys the previous entries with ClearList,
 * creates active copies of the hidden prefab and calls RefreshScrollView with the requested count.
 * RefreshScrollView either centres a short list and disables scrolling or, for long unit and tower
 * lists, springs the view toward the first entry that can still be upgraded. The grid is
 * repositioned every LateUpdate, and the entries are refreshed whenever the window is enabled.
 */
using System.Collections.Generic;
using UnityEngine;
using models.user.building;

public class AvailableUpgradeListWindow : MonoBehaviour
{
    public UIScrollView entryScrollView;
    public UIGrid entryGrid;
    public AvailableUpgradeListWindowEntry entryPrefab;

    /// <summary>
    /// Holds the entries currently parented to the grid; each loader rebuilds it, and
    /// visibleEntryCount counts from it.
    /// </summary>
    private List<AvailableUpgradeListWindowEntry> entryList = new List<AvailableUpgradeListWindowEntry>();
    /// <summary>
    /// Set by Show and read by RefreshScrollView to choose a layout.
    /// </summary>
    private ListType type;
    private WindowsPanel windowsPanel;

    enum ListType
    {
        Buildings = 1,
        Units = 2,
        Towers = 3,
        Spells = 4
    }

    /// <summary>
    /// type selects both the header and the loader and is used directly as an index into
    /// windowHeaders, so 1 gives "BUILDINGS". A type of 0 gives an empty header and loads nothing.
    /// </summary>
    public void Show(int type, List<int> ids)
    {
        this.type = (ListType)type;
        string[] windowHeaders = { string.Empty, "BUILDINGS", "UNITS", "TOWERS", "SPELLS" };

        // The WindowsPanel is looked up once and cached for later calls.
        if (windowsPanel == null)
            windowsPanel = GameObject.FindObjectOfType<WindowsPanel>();

        GetComponent<Window>().header = windowHeaders[type];
        windowsPanel.Activate(GetComponent<Window>(), null);

        if (type == (int)ListType.Buildings)
        {
            LoadBuildings(ids);
        }
        else if (type == (int)ListType.Units || type == (int)ListType.Towers)
        {
            LoadUnits(ids);
        }
        else if (type == (int)ListType.Spells)
        {
            LoadSpells(ids);
        }
    }

    /// <summary>
    /// Counts only entries whose GameObject is active; RefreshScrollView uses this when it is
    /// called without a count.
    /// </summary>
    private int visibleEntryCount
    {
        get
        {
            int visibleEntryCount = 0;

            foreach (var entry in entryList)
            {
                if (entry.gameObject.activeSelf) visibleEntryCount++;
            }

            return visibleEntryCount;
        }
    }

    void Awake()
    {
        // The prefab stays inactive, so each loader has to activate its instances explicitly.
        entryPrefab.gameObject.SetActive(false);
    }

    void LateUpdate()
    {
        // Repositions the grid every frame, so entries added later, such as those created in the
        // building texture callback, still get laid out.
        entryGrid.Reposition();
    }

    void OnEnable()
    {
        RefreshEntries();
    }

    void RefreshEntries()
    {
        // Does nothing while no entries exist, for example when the window is enabled before the
        // first Show.
        if (entryList.Count > 0)
        {
            foreach (var entry in entryList)
            {
                entry.Refresh();
            }

            entryGrid.Reposition();
            RefreshScrollView();
        }
    }

    void RefreshScrollView(int entryCount = -1)
    {
        // A count of -1 means use the number of active entries.
        if (entryCount < 0) entryCount = visibleEntryCount;

        if (entryCount > 0)
        {
            switch (type)
            {
                case ListType.Buildings:
                    {
                        // Up to four buildings fit without scrolling; more than four enable the
                        // scroll view.
                        if (entryCount > 4)
                        {
                            entryScrollView.enabled = true;
                            ScrollToLeft(-296f);
                        }
                        else
                        {
                            ScrollToLeft(-338f);
                            entryScrollView.enabled = false;
                            // Centres a short list around x 435. For example, three buildings at
                            // cell width 180 place the grid at 435 - 270 = 165.
                            entryGrid.gameObject.transform.localPosition = new Vector3(435f - entryGrid.cellWidth * 0.5f * entryCount,
                                                                                       55f,
                                                                                       0f);
                        }
                    }
                    break;
                case ListType.Units:
                case ListType.Towers:
                    {
                        // Up to three units or towers fit without scrolling.
                        if (entryCount > 3)
                        {
                            entryScrollView.enabled = true;

                            // 0 means no candidate. The loops below pick the first unlocked unit
                            // that is not at max level, in reversed tier order, or the first tower
                            // that is not at max level, in reversed top-tower order.
                            int selectedUnitId = 0;
                            if (type == ListType.Units)
                            {
                                // Copies the list before reversing it, so the order of
                                // ProjectSettingsDbUnits.sortedByTier is left unchanged.
                                var sortedUnitIds = new List<int>(ProjectSettingsDbUnits.sortedByTier).ToArray();
                                System.Array.Reverse(sortedUnitIds);

                                foreach (int id in sortedUnitIds)
                                {
                                    UnitSlot slot = models.user.UserModel.Instance.GetUnitById(id);

                                    if (slot.IsUnlocked && !slot.IsMaxLevel)
                                    {
                                        selectedUnitId = id;
                                        break;
                                    }
                                }
                            }
                            else
                            {
                                int[] topTowers = models.user.UserModel.Instance.GetTopTowers();
                                System.Array.Reverse(topTowers);

                                foreach (int id in topTowers)
                                {
                                    UnitSlot slot = models.user.UserModel.Instance.GetUnitById(id);

                                    if (!slot.IsMaxLevel)
                                    {
                                        selectedUnitId = id;
                                        break;
                                    }
                                }
                            }

                            if (selectedUnitId > 0)
                            {
                                int entryIndex = 0;
                                // Keeps the last entry whose id matches; entryIndex stays 0 if
                                // none matches.
                                for (int i = 0; i < entryList.Count; i++)
                                {
                                    if (entryList[i].id == selectedUnitId)
                                    {
                                        entryIndex = i;
                                    }
                                }

                                // Clamps to the second-to-last entry. From index 3 on, the view
                                // scrolls by whole cells; for example, index 5 at cell width 210
                                // gives left = -3 * 210 + 50 = -580.
                                entryIndex = Mathf.Min(entryIndex, entryList.Count - 2);
                                float left = 0f;

                                if (entryIndex > 2)
                                {
                                    left = -1f * (entryIndex - 2) * entryGrid.cellWidth + 50f;
                                    UIPanel scrollPanel = entryScrollView.GetComponent<UIPanel>();
                                    scrollPanel.SetHorizontalScroll(entryGrid.cellWidth, entryList.Count, true, left);
                                }
                                else
                                {
                                    // Falls back to a fixed offset when the candidate is among the
                                    // first three entries.
                                    ScrollToLeft(829f);
                                }
                            }
                            else
                            {
                                // Uses the same fixed offset when no unit or tower can still be
                                // upgraded.
                                ScrollToLeft(829f);
                            }
                        }
                        else
                        {
                            ScrollToLeft(-57f);
                            entryScrollView.enabled = false;
                            entryGrid.gameObject.transform.localPosition = new Vector3(435f - entryGrid.cellWidth * 0.5f * entryCount,
                                                                                       55f,
                                                                                       0f);
                        }
                    }
                    break;
                case ListType.Spells:
                    {
                        ScrollToLeft(-57f);
                        entryScrollView.enabled = false;
                        entryGrid.gameObject.transform.localPosition = new Vector3(435f - entryGrid.cellWidth * 0.5f * entryCount,
                                                                                   55f,
                                                                                   0f);
                    }
                    break;
            }
        }
    }

    void ScrollToLeft(float left)
    {
        // Springs the scroll view to the given x at a fixed y of -19, adding a SpringPanel on
        // first use.
        var sp = entryScrollView.GetOrAddComponent<SpringPanel>();
        sp.target = new Vector3(left, -19f, 0f);
        sp.strength = 100f;
        sp.enabled = true;
    }

    /// <summary>
    /// Destroys every current entry object and empties the list before a new load.
    /// </summary>
    private void ClearList()
    {
        foreach (var entry in entryList)
        {
            Destroy(entry.gameObject);
        }

        entryList.Clear();
        entryGrid.Reposition();
    }

    private void LoadBuildings(List<int> ids)
    {
        models.user.UserModel user = models.user.UserModel.Instance;

        // Cell width depends on the list type: 180 for buildings, 210 for units and towers, 190
        // for spells.
        entryGrid.cellWidth = 180;
        ClearList();

        int[] buildingIds = ids.ToArray();
        int[] buildingGrades = new int[buildingIds.Length];

        for (int i = 0; i < buildingIds.Length; i++)
        {
            int id = buildingIds[i];
            // Each building is requested at the grade after its current one.
            int grade = user.GetBuildingWithId(id).grade + 1;
            buildingGrades[i] = grade;
        }

        // Turns on the camera the texture grab uses. Entries are created only inside the callback,
        // one for each texture it delivers.
        PlayerTownStructure.thisStatic.buildingInfoCamera.gameObject.SetActive(true);

        RenderTextureGrabber.RequestGrabTextures(buildingIds, buildingGrades, delegate(int buildingId, int buildingGrade, Texture2D texture)
        {
            var newEntry = (GameObject)Instantiate(entryPrefab.gameObject);
            newEntry.transform.parent = entryGrid.transform;
            newEntry.transform.localScale = Vector3.one;
            newEntry.SetActive(true);

            var newListEntry = newEntry.GetComponent<AvailableUpgradeListWindowEntry>();
            newListEntry.SetBuilding(buildingId, buildingGrade, texture);

            entryList.Add(newListEntry);
        });

        entryGrid.Reposition();
        // Passes the requested count rather than entryList, because entries appear only when the
        // callback runs.
        RefreshScrollView(buildingIds.Length);
    }

    private void LoadUnits(List<int> ids)
    {
        entryGrid.cellWidth = 210;
        ClearList();

        int[] unitIds = ids.ToArray();

        for (int i = 0; i < unitIds.Length; i++)
        {
            var newEntry = (GameObject)Instantiate(entryPrefab.gameObject);
            newEntry.transform.parent = entryGrid.transform;
            newEntry.transform.localScale = Vector3.one;
            newEntry.SetActive(true);

            var newListEntry = newEntry.GetComponent<AvailableUpgradeListWindowEntry>();
            newListEntry.SetUnit(unitIds[i]);

            entryList.Add(newListEntry);
        }

        entryGrid.Reposition();
        RefreshScrollView(unitIds.Length);
    }

    private void LoadSpells(List<int> ids)
    {
        models.user.UserModel user = models.user.UserModel.Instance;

        entryGrid.cellWidth = 190;
        ClearList();

        int[] spellIds = ids.ToArray();
        int[] spellGrades = new int[spellIds.Length];

        for (int i = 0; i < spellIds.Length; i++)
        {
            int id = spellIds[i];
            // Spells keep their current grade, unlike buildings, which use the grade after it.
            int grade = user.GetSpellById(id).grade;
            spellGrades[i] = grade;
        }

        for (int i = 0; i < spellIds.Length; i++)
        {
            // Spells above grade 2 get no entry.
            if (spellGrades[i] > 2) continue;

            var newEntry = (GameObject)Instantiate(entryPrefab.gameObject);
            newEntry.transform.parent = entryGrid.transform;
            newEntry.transform.localScale = Vector3.one;
            newEntry.SetActive(true);

            var newListEntry= newEntry.GetComponent<AvailableUpgradeListWindowEntry>();
            newListEntry.SetSpell(spellIds[i], spellGrades[i]);

            entryList.Add(newListEntry);
        }

        entryGrid.Reposition();
        RefreshScrollView(spellIds.Length);
    }
}
