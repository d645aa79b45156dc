/*
 * Slides the scrolling list of top-unit cards in and out. Show builds the cards on first use,
 * scales them to the GUI camera, and springs the scroll view to x = -136 with panel restriction
 * turned off. LateUpdate turns restriction back on once the spring stops and, 0.3 s of real time
 * after showing, detaches the panel from its anchor. Hide hides everything and reattaches the
 * panel to scrollAnchor.
 */
using System.Collections.Generic;
using models.user;
using UnityEngine;

public class GarrisonUnitScroll : MonoBehaviour
{
    public Camera guiCamera;
    public GameObject unitsScroll;
    public GameObject unitsGrid;
    public GameObject unitsDragObject;
    public GarrisonUnit unitPrefab;
    public GameObject scrollAnchor;

    private List<GarrisonUnit> menuUnits = new List<GarrisonUnit>();
    /// <summary>
    /// Left and right panel anchor offsets before scaling; RefreshAnchors reads the first two.
    /// </summary>
    private int[] initialAnchor = new int[] { -254, 254, -5, 255 };
    /// <summary>
    /// Candidate left bounds; RefreshUnits picks one according to the highest built tower.
    /// </summary>
    private int[] leftBounds = new int[] { 172, -241, -655, -1070 };

    /// <summary>
    /// Real time at the last Show; 0 means the anchor has already been released or Show has not
    /// run.
    /// </summary>
    float timeShown = 0.0f;
    bool waitForSpringPanel = false;
    
    public bool IsShown
    {
        get
        {
            return this.gameObject.activeSelf;
        }
    }

    public void Show()
    {
        if (!IsShown)
        {
            unitsScroll.GetComponent<UIScrollView>().restrictWithinPanel = false;

            RefreshUnits();

            gameObject.SetActive(true);

            RefreshAnchors();

            SpringPanel springPanel = unitsScroll.GetOrAddComponent<SpringPanel>();
            springPanel.target = new Vector3(-136, 0, 0);
            springPanel.strength = 1000;
            springPanel.enabled = true;
            waitForSpringPanel = true;

            unitsScroll.SetActive(true);

            unitsGrid.transform.localScale = guiCamera.gameObject.transform.localScale;
            unitsDragObject.transform.localScale = guiCamera.gameObject.transform.localScale;

            unitsDragObject.SetActive(true);

            timeShown = Time.realtimeSinceStartup;
        }
    }

    public void Hide()
    {
        unitsScroll.SetActive(false);
        unitsDragObject.SetActive(false);

        gameObject.SetActive(false);

        unitsScroll.GetComponent<UIPanel>().SetAnchor(scrollAnchor);
    }

    private void RefreshAnchors()
    {
        UIPanel panel = unitsScroll.GetComponent<UIPanel>();
        // The scale is capped at 1. Example: a scale of 0.8 gives a left anchor of (int)(-203.2) =
        // -203 and a right anchor of 203.
        float panelScale = Mathf.Min(guiCamera.gameObject.transform.localScale.x, 1f);
        panel.leftAnchor.absolute = (int)(panelScale * initialAnchor[0]);
        panel.rightAnchor.absolute = (int)(panelScale * initialAnchor[1]);
    }

    private void LoadUnits()
    {
        int i = 0;
        foreach (var unit in UserModel.Instance.GetTopUnits())
        {
            GameObject newMenuUnit = (GameObject)Object.Instantiate(unitPrefab.gameObject);
            // Zero-padded names keep the order: the fourth unit, with id 15, becomes "Entry 03, id
            // = 15".
            newMenuUnit.name = string.Format("Entry {0}, id = {1}", i++.ToString("D2"), unit);
            newMenuUnit.transform.parent = unitsGrid.transform;
            newMenuUnit.transform.localScale = Vector3.one;

            GarrisonUnit garrisonUnit = newMenuUnit.GetComponent<GarrisonUnit>();

            garrisonUnit.SetUnitID(unit);

            menuUnits.Add(garrisonUnit);
        }

        // The prefab is hidden only after copying, so each copy starts active and runs its own
        // Awake.
        unitPrefab.gameObject.SetActive(false);

        UIGrid myTable = unitsGrid.GetComponent<UIGrid>();
        myTable.repositionNow = true;
    }

    private void RefreshUnits()
    {
        // Cards are built once and reused by later Show calls.
        if (menuUnits.Count < 1)
        {
            LoadUnits();
        }

        foreach (GarrisonUnit menuUnit in menuUnits)
        {
            UIGrid myTable = unitsGrid.GetComponent<UIGrid>();
            myTable.repositionNow = true;
        }

        int barrierSide = leftBounds[0];

        UserModel userModel = UserModel.Instance;
        int tower1Grade = userModel.GetBuildingWithId(12).grade;
        int tower2Grade = userModel.GetBuildingWithId(13).grade;
        int tower3Grade = userModel.GetBuildingWithId(14).grade;

        // Checked from building 14 down to building 12, so the highest built tower decides: only
        // building 12 built gives -241, and no towers gives 172.
        if (tower3Grade > 0)
        {
            barrierSide = leftBounds[3];
        }
        else if (tower2Grade > 0)
        {
            barrierSide = leftBounds[2];
        }
        else if (tower1Grade > 0)
        {
            barrierSide = leftBounds[1];
        }
    }

    void LateUpdate()
    {
        // Waits until the SpringPanel has disabled itself, then restores panel restriction.
        if (waitForSpringPanel && !unitsScroll.GetComponent<SpringPanel>().enabled)
        {
            unitsScroll.GetComponent<UIScrollView>().restrictWithinPanel = true;
            waitForSpringPanel = false;
        }

        // Real time keeps the 0.3 s delay independent of the time scale.
        if ((timeShown > 0) && ((Time.realtimeSinceStartup - timeShown) > 0.3f))
        {
            timeShown = 0;
            unitsScroll.GetComponent<UIPanel>().SetAnchor(null);
        }
    }
}
