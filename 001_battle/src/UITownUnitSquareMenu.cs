/*
 * Slides in the town square's unit picker. Show fills the grid on first use, refreshes every tile,
 * sizes the scroll panel to the GUI camera scale and springs the scroll view into place. While the
 * spring runs, scrolling is unrestricted. LateUpdate restores restriction once the spring disables
 * itself, and removes the panel anchor 0.3 s after showing; Hide anchors the panel to scrollAnchor
 * again. The arrows' left bound depends on which of three buildings has a grade above zero.
 */
using System.Collections.Generic;
using models.user;
using models.user.building;
using UnityEngine;

public class UITownUnitSquareMenu : MonoBehaviour
{
	public Camera guiCamera;
	public GameObject unitsScroll;
	public GameObject unitsGrid;
	public GameObject unitsDragObject;
	public UITownSquareMenuUnit unitPrefab;
	public GameObject scrollAnchor;
	public ScrollViewDragOnClick leftArrow;
	public ScrollViewDragOnClick rightArrow;

	public bool IsShown
	{
		get { return gameObject.activeSelf; }
	}

	private List<UITownSquareMenuUnit> menuUnits = new List<UITownSquareMenuUnit>();

	private Transform unitsScrollTransform;
	private Transform unitsGridTransform;
	private Transform unitsDragObjectTransform;

	/// <summary>
	/// Only the first two values, left and right, are applied.
	/// </summary>
	private int[] initialAnchor = new int[]{-254, 254, -5, 255}; 

	/// <summary>
	/// The value chosen depends on the highest of the three buildings checked in RefreshUnits that
	/// has been built.
	/// </summary>
	private int[] leftBounds = new int[] { 172, -241, -655, -1070 };

	private bool waitForSpringPanel;
	private float timeShown;

	public void Show()
	{
		unitsScroll.GetComponent<UIScrollView>().restrictWithinPanel = false;
		RefreshUnits();
		gameObject.SetActive(true);
		RefreshAnchors();
		var positionAnim = unitsScroll.GetOrAddComponent<SpringPanel>();
		positionAnim.target = new Vector3(930, 0, 0);
		positionAnim.strength = 1000;
		positionAnim.enabled = true;
		waitForSpringPanel = true;

		unitsScroll.SetActive(true);
		unitsGrid.transform.localScale = guiCamera.gameObject.transform.localScale;
		unitsDragObject.transform.localScale = guiCamera.gameObject.transform.localScale;
		unitsDragObject.SetActive(true);
		leftArrow.gameObject.SetActive(true);
		rightArrow.gameObject.SetActive(true);
		timeShown = Time.realtimeSinceStartup;
	}

	public void Hide()
	{
		unitsScroll.SetActive(false);
		unitsDragObject.SetActive(false);
		gameObject.SetActive(false);
		leftArrow.gameObject.SetActive(false);
		rightArrow.gameObject.SetActive(false);
		unitsScroll.GetComponent<UIPanel>().SetAnchor(scrollAnchor);
	}

	private void Awake()
	{
		unitsScrollTransform = unitsScroll.transform;
		unitsGridTransform = unitsGrid.transform;
		unitsDragObjectTransform = unitsDragObject.transform;
	}

	private void RefreshAnchors()
	{
		var panel = unitsScroll.GetComponent<UIPanel>();

		// The scale is capped at 1; a scale of 0.8 gives anchors of -203 and 203.
		var scale = Mathf.Min(guiCamera.gameObject.transform.localScale.x, 1.0f);
		panel.leftAnchor.absolute = (int)(scale * initialAnchor[0]);
		panel.rightAnchor.absolute = (int)(scale * initialAnchor[1]);
	}

	private void LoadUnits()
	{
		var um = UserModel.Instance;
		var count = 0;
		foreach (var id in ProjectSettingsDbUnits.sortedByTier)
		{
			var item = (GameObject)GameObject.Instantiate(unitPrefab.gameObject);
			// Names tiles "Entry 00, id = ..." in tier order.
			item.name = $"Entry {(count++).ToString("D2")}, id = {id}";
			item.transform.parent = unitsGrid.transform;
			item.transform.localScale = Vector3.one;

			var menuUnit = item.GetComponent<UITownSquareMenuUnit>();
			menuUnit.SetUnitID(id);
			menuUnits.Add(menuUnit);
		}
		// The prefab in the scene serves only as a template and is hidden after cloning.
		unitPrefab.gameObject.SetActive(false);
		var grid = unitsGrid.GetComponent<UIGrid>();
		grid.repositionNow = true;
	}

	private void RefreshUnits()
	{
		// Tiles are created once and reused on later shows.
		if (menuUnits.Count < 1)
		{
			LoadUnits();
		}

		foreach (var unit in menuUnits)
		{
			unit.RefreshStatus();
			UIGrid grid = unitsGrid.GetComponent<UIGrid>();
			grid.repositionNow = true;
		}

		var bounds = leftBounds[0];
		var um = UserModel.Instance;
		var sw = um.GetBuildingWithId(12).grade;
		var si = um.GetBuildingWithId(13).grade;
		var sc = um.GetBuildingWithId(14).grade;
		// Building 14 takes priority over 13, and 13 over 12; with none built, the bound stays
		// 172.
		if (sc > 0)
		{
			bounds = leftBounds[3];
		}
		else if (si > 0)
		{
			bounds = leftBounds[2];
		}
		else if (sw > 0)
		{
			bounds = leftBounds[1];
		}
		leftArrow.leftBound = bounds;
		rightArrow.leftBound = bounds;
	}

	#region FINISH_ANIMATION

	private void LateUpdate()
	{
		if (waitForSpringPanel)
		{
			// The spring component disables itself on arrival, which signals that restriction can
			// be turned back on.
			if (!unitsScroll.GetComponent<SpringPanel>().enabled)
			{
				unitsScroll.GetComponent<UIScrollView>().restrictWithinPanel = true;
				waitForSpringPanel = false;
			}
		}

		const float wait = 0.3f;
		if (timeShown > 0 && Time.realtimeSinceStartup - timeShown > wait)
		{
			// Zeroing timeShown makes the panel unanchor only once per show.
			timeShown = 0;
			unitsScroll.GetComponent<UIPanel>().SetAnchor(null);
		}
	}

	#endregion
}
