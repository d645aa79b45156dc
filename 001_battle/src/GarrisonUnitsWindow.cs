/*
 * Drives the garrison squad editor window. Awake finds the squad components under the grid and
 * links each squad and its unit slots back to this window by position. Each time the window opens,
 * it copies the user's defense waves into the squads and sets how many squads show from the grade
 * of the building with ID 11. It then refreshes morale grades and the disabled shop previews, and
 * springs the scroll view back to the start. On close it hides open shops and has every squad save
 * itself.
 */
using System.Collections.Generic;
using models.content.building;
using models.user;
using models.user.building;
using models.user.defense;
using UnityEngine;

public class GarrisonUnitsWindow : MonoBehaviour
{
	public UIGrid squadGrid;

	public UIScrollView squadScrollView;

	public ScrollViewDragOnClick leftArrow;

	public ScrollViewDragOnClick rightArrow;
	
	[HideInInspector]
	public List<GarrisonSquad> squadList;
	
	[HideInInspector]
	public int visibleSquadCount;

	[HideInInspector]
	public bool scrollToLeft = true;
	
	/// <summary>
	/// Indexed by visibleSquadCount, so it needs one entry for each possible count starting from
	/// zero.
	/// </summary>
	private int[] scrollBoundaries = new int[]{0, -3, -808, -1608, -2408};
	/// <summary>
	/// Building 12's grade from the last RefreshFakeShops. -1 means nothing is cached yet, so the
	/// first refresh always rebuilds.
	/// </summary>
	private int elfGrade = -1;
	
	public void Show(bool showBackButton = false)
	{
		Window component = GetComponent<Window>();
		component.useBackButton = showBackButton;
		
		FindObjectOfType<WindowsPanel>().Activate(component, null);
	}
	
	public void RefreshTotalMorale()
	{
		UserModel instance = UserModel.Instance;
		List<Wave> waves = instance.defense.waves;
		// A squad with no matching non-null wave falls back to grade 1.
		for (int i = 0; i < squadList.Count; i++)
		{
			if (waves.Count > i && waves[i] != null)
			{
				squadList[i].SetGrade(waves[i].moraleGrade);
			}
			else
			{
				squadList[i].SetGrade(1);
			}
		}
	}
	
	/// <summary>
	/// Matches on squadIndex, not list position; an index that no squad has hides every squad.
	/// </summary>
	public void HideSquads(int exceptionIndex)
	{
		foreach (GarrisonSquad squad in squadList)
		{
			if (squad.squadIndex == exceptionIndex)
			{
				continue;
			}
			squad.gameObject.SetActive(false);
		}
	}
	
	public void ShowSquads()
	{
		// Reactivates only the first visibleSquadCount squads; with a count of 2, only squads 0
		// and 1 come back.
		for (int i = 0; i < squadList.Count; i++)
		{
			if (i + 1 > visibleSquadCount)
			{
				break;
			}
			squadList[i].gameObject.SetActive(true);
		}
	}
	
	//Local scroll
	public void EnableScroll()
	{	
		// With one or no visible squad the scroll view stays as it is, but both arrow colliders
		// are enabled either way.
		if (visibleSquadCount > 1)
		{
			squadScrollView.enabled = true;
		}
		leftArrow.GetComponent<BoxCollider>().enabled = true;
		rightArrow.GetComponent<BoxCollider>().enabled = true;
	}
	
	//Local scroll
	public void DisableScroll()
	{	
		squadScrollView.enabled = false;
		leftArrow.GetComponent<BoxCollider>().enabled = false;
		rightArrow.GetComponent<BoxCollider>().enabled = false;
	}
	
	private void LoadUnit(int squadIndex, int unitIndex, int? unitID)
	{
		squadList[squadIndex].SetUnit(unitIndex, unitID);
	}
	
	private void LoadSquads()
	{
		UserModel instance = UserModel.Instance;
		List<Wave> waves = instance.defense.waves;
		
		List<int[]> squadArray = new List<int[]>();
		for (int i = 0; i < squadList.Count; i++)
		{
			// Every squad gets four slots; a missing or null wave leaves all of them 0.
			int[] units = new int[4];
			if (waves.Count > i && waves[i] != null)
			{
				for (int j = 0; j < waves[i].units.Length; j++)
				{
					units[j] = waves[i].units[j];
				}
			}
			squadArray.Add(units);
		}
		
		for (int i = 0; i < squadList.Count; i++)
		{
			for (int j = 0; j < 4; j++)
			{
				this.LoadUnit(i, j, squadArray[i][j]);
			}
			// Cleared after loading so the units written here are not taken as the user's edits.
			squadList[i].squadHasChanged = false;
		}
		
		BuildingSlot buildingSlot = instance.GetBuildingWithId(11);
		// The slot grade starts at 1 while the grades array starts at 0, hence the minus one.
		Grade buildingGrade = BuildingModel.GetById(11).grades[buildingSlot.grade - 1];
		
		int wavesCount = buildingGrade.wavesCount ?? 0;
		int timeMin = buildingGrade.wavesDelay ?? 30;
		
		visibleSquadCount = 0;		
		for (int i = 0; i < squadList.Count; i++)
		{
			// Example: wavesCount 2 with five squads shows squads 0 and 1, hides the rest and
			// gives visibleSquadCount 2.
			var isVisible = (wavesCount >= i + 1);
			squadList[i].gameObject.SetActive(isVisible);
			
			if (isVisible)
			{
				visibleSquadCount ++;
			}
		}
		
		//Local scroll
		squadScrollView.enabled = visibleSquadCount > 1;
		
		// Must run after visibleSquadCount is recounted above, because it indexes the bounds table
		// with that count.
		SetScrollBounds();
		
		squadGrid.repositionNow = true;
	}
	
	private void SaveSquads()
	{
		foreach (GarrisonSquad squad in squadList)
		{
			squad.SaveSquad();
		}
	}
	
	private void HideShops()
	{
		foreach (GarrisonSquad squad in squadList)
		{
			squad.HideShop();
		}
	}

	private void ScrollToLeft()
	{
		// Animates the panel back to a fixed start position rather than jumping there.
		SpringPanel springPanel = squadScrollView.GetOrAddComponent<SpringPanel>();
		springPanel.target = new Vector3(-3, 43, 0);
		springPanel.strength = 100;
		springPanel.enabled = true;
	}
	
	private void SetScrollBounds()
	{
		leftArrow.leftBound = scrollBoundaries[visibleSquadCount];
		rightArrow.leftBound = scrollBoundaries[visibleSquadCount];
	}
	
	private void Awake()
	{
		squadList = new List<GarrisonSquad>();
		foreach (GarrisonSquad squad in squadGrid.GetComponentsInChildren<GarrisonSquad>())
		{
			squadList.Add(squad);
		}
		
		int squadCount = 0;
		foreach (var squad in squadList)
		{
			squad.garrisonUnitsWindow = this;
			squad.squadGrid = this.squadGrid;
			
			squad.squadIndex = squadCount;
			squad.currentUnitIndex = -1;
			// The label uses a one-based number, so squad 0 is labelled 1.
			squad.squadLabel.text = "Отряд №"+(squadCount + 1);
			squadCount++;
			
			int unitCount = 0;
			squad.unitList = new List<GarrisonSquadUnit>();
			foreach (GarrisonSquadUnit garrisonSquadUnit in squad.unitGrid.GetComponentsInChildren<GarrisonSquadUnit>())
			{
				garrisonSquadUnit.unitIndex = unitCount;
				unitCount++;
				garrisonSquadUnit.garrisonSquad = squad;				
				squad.unitList.Add(garrisonSquadUnit);
			}
		}
	}

	private void OnEnable()
	{
		// LoadSquads runs first because it sets visibleSquadCount, which the scroll state depends
		// on.
		this.LoadSquads();
		this.RefreshTotalMorale();
		this.RefreshFakeShops();
		
		if (scrollToLeft)
		{
			this.ScrollToLeft();
		}
		scrollToLeft = true;
	}

	private void OnDisable()
	{
		// Shops are hidden before each squad saves its slots.
		this.HideShops();
		this.SaveSquads();
	}

	private void RefreshFakeShops()
	{
		int elfGrade = UserModel.Instance.GetBuildingWithId(12).grade;
		
		if (this.elfGrade == elfGrade)
		{
			return;
		}
		
		this.elfGrade = elfGrade;
		
		foreach (GarrisonSquad squad in squadList)
		{
			int unitCount = 0;
			foreach (GarrisonUnitsShopUnit garrisonUnitsShopUnit in squad.disabledShopUnitGrid.GetComponentsInChildren<GarrisonUnitsShopUnit>())
			{
				garrisonUnitsShopUnit.unitShop = squad.unitShop;
				
				// The entry at index 3 shows unit 2 while elfGrade is below 1; every other entry
				// follows the tier-sorted unit order.
				if (unitCount == 3 && elfGrade < 1)
				{
					garrisonUnitsShopUnit.SetUnit(2);
				}
				else
				{
					garrisonUnitsShopUnit.SetUnit(ProjectSettingsDbUnits.sortedByTier[unitCount]);	
				}
				
				unitCount++;
			}
		}
	}
}
