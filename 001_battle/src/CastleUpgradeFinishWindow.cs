/*
 * Shows the castle's new grade and a row of pictures of the buildings that castle level unlocks,
 * each at the highest grade that level allows. Show activates the window through WindowsPanel,
 * found once and then cached. Pictures arrive from RenderTextureGrabber one callback at a time,
 * and each becomes a grid item that is tracked so the next load can destroy it.
 */
using models.content.building;
using models.user;
using models.user.building;
using System.Collections.Generic;
using UnityEngine;

public class CastleUpgradeFinishWindow : MonoBehaviour
{
	public UILabel topLabel;

	public UIScrollView buildingScrollView;

	public UIGrid buildingGrid;

	public GameObject buildingPrefab;

	private WindowsPanel windowsPanel;

	private List<GameObject> buildings = new List<GameObject>();

	/// <summary>
	/// -1 matches no grade, so the first enable always loads the list.
	/// </summary>
	private int loadedCastleLevel = -1;

	public void Show()
	{
		if (windowsPanel == null)
		{
			windowsPanel = UnityEngine.Object.FindObjectOfType<WindowsPanel>();
		}
		windowsPanel.Activate(GetComponent<Window>());
	}

	private void OnEnable()
	{
		BuildingSlot buildingWithId = UserModel.Instance.GetBuildingWithId(1);
		topLabel.text = string.Format(Localization.Get("YOUR_CASTLE_HAVE_BEEN_UPGRADED"), buildingWithId.grade);
		// The building list is loaded while it is empty or built for another castle level.
		// Re-enabling the window at the same level keeps the entries it already built.
		if (buildings.Count < 1 || loadedCastleLevel != buildingWithId.grade)
		{
			LoadBuildings(buildingWithId.grade);
			loadedCastleLevel = buildingWithId.grade;
		}
	}

	private void LoadBuildings(int castleLevel)
	{
		foreach (GameObject building in buildings)
		{
			UnityEngine.Object.Destroy(building);
		}
		buildings.Clear();
		int[] buildingIDs = ProjectSettingsDbCastle.unlocks[castleLevel].buildingIDs;
		int[] grades = new int[buildingIDs.Length];
		for (var i = 0; i < buildingIDs.Length; i++)
		{
			var id = buildingIDs[i];
			int grade = UserModel.Instance.GetBuildingWithId(id).grade;
			// Buildings the user has not built yet are pictured at grade 1.
			if (grade < 1)
			{
				grade = 1;
			}
			else
			{
				BuildingModel buildingModel = BuildingModel.GetById(id);
				int gradeNumber = 1;
				// Grades are walked in order and counted until one needs a higher castle level,
				// with a missing requirement counting as 0. Grades requiring 0, 2 and 5 at castle
				// level 3 give grade 2; if even the first grade needs more, the user's own grade
				// stays.
				foreach (Grade gradeModel in buildingModel.grades)
				{
					int? requiredCastleLevel = gradeModel.requiredCastleLevel;
					if ((requiredCastleLevel.HasValue ? requiredCastleLevel.Value : 0) > castleLevel)
					{
						break;
					}
					grade = gradeNumber++;
				}
			}
			grades[i] = grade;
		}
		// The building info camera is switched on before the grab request.
		PlayerTownStructure.thisStatic.buildingInfoCamera.gameObject.SetActive(true);
		RenderTextureGrabber.RequestGrabTextures(buildingIDs, grades, delegate(int buildingId, int buildingGrade, Texture2D texture)
		{
			GameObject gameObject = UnityEngine.Object.Instantiate(buildingPrefab) as GameObject;
			gameObject.transform.parent = buildingGrid.transform;
			gameObject.transform.localScale = Vector3.one;
			gameObject.SetActive(true);
			gameObject.GetComponent<CastleUpgradeFinishWindowBuilding>().Set(buildingId, buildingGrade, texture);
			buildings.Add(gameObject);
			buildingGrid.Reposition();
		});
		// More than four buildings get a scrolling list. Four or fewer are centred by starting at
		// x = 435 and shifting left by half a cell width per building.
		if (buildingIDs.Length > 4)
		{
			buildingScrollView.enabled = true;
		}
		else
		{
			buildingScrollView.enabled = false;
			buildingGrid.gameObject.transform.localPosition = new Vector3(435f - buildingGrid.cellWidth / 2f * buildingIDs.Length, 55f, 0f);
		}
	}
}
