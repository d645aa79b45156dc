/*
 * Shows another player's profile, or the player's own. Show hides the content, opens the window
 * through WindowsPanel and runs a ProfileCommand. Its result callback fills the labels and
 * progress bars, then rebuilds the units, towers, spells, tournament and achievement grids and
 * fades in the scroll table. Each rebuild destroys the clones from the previous Show, briefly
 * activates its prefab so the new clones start active, and deactivates the unit, tower and spell
 * prefabs again afterwards. The preview and visit buttons are hidden for the player's own name,
 * and their behaviour depends on whether scene index 1 is loaded.
 */
using models.content;
using models.content.building;
using models.content.town;
using models.user;
using models.user.building;
using models.user.spell;
using UnityEngine;

public class UITownProfileWindow : MonoBehaviour
{
	#region Inspector

	/// <summary>
	/// Shown from the command's pre-check until the result has been applied.
	/// </summary>
	public GameObject Loader;
	public UILabel nameLabel;
	public UILabel levelLabel;
	public UILabel ratingLabel;
	public UISprite leagueSprite;

	public UILabel missionsProgressLabel;
	public UIProgressBar missionsProgressbar;

	public UILabel achievementsProgressLabel;
	public UIProgressBar achievementsProgressbar;

	public UILabel attacksWonLabel;
	public UILabel attacksLostLabel;
	public UILabel defensesWonLabel;
	public UILabel defensesLostLabel;

	public UIButton previewButton;
	public UIButton visitButton;

	#region units and towers

	public UIGrid unitsGrid;
	public UITownProfileWindowUnit unitPrefab;

	public UIGrid towersGrid;
	public UITownProfileWindowUnit towerPrefab;

	#endregion


	#region spells

	public UIGrid spellsGrid;
	public UITownProfileWindowSpell spellPrefab;

	#endregion


	#region tournament history
	public UIGrid TournamentsGrid;
	public UITable TournamentsTable;
	public UITownProfileWindowTournamentEntry tournamentPrefab;

	#endregion


	#region achievements

	public UIGrid achievementsGrid;
	public UITable achievementsTable;

	public GameObject achievementPrefab;

	#endregion

	public UITable scrollTable;

	public GameObject HeaderPanel;

	#endregion


	private UIPanel panel;

	/// <summary>
	/// Clones made by the last Show; each list is destroyed and cleared before its grid is
	/// refilled.
	/// </summary>
	private System.Collections.Generic.List<UITownProfileWindowUnit> unitsList = new System.Collections.Generic.List<UITownProfileWindowUnit>();
	private System.Collections.Generic.List<UITownProfileWindowUnit> towersList = new System.Collections.Generic.List<UITownProfileWindowUnit>();

	private System.Collections.Generic.List<UITownProfileWindowSpell> spellsList = new System.Collections.Generic.List<UITownProfileWindowSpell>();

	private System.Collections.Generic.List<UITownProfileWindowAchievementsEntry> achList = new System.Collections.Generic.List<UITownProfileWindowAchievementsEntry>();

	private System.Collections.Generic.List<UITownProfileWindowTournamentEntry> trnmntList = new System.Collections.Generic.List<UITownProfileWindowTournamentEntry>();

	/// <summary>
	/// Hides header and scroll content while the profile loads, and shows them again when the
	/// result arrives.
	/// </summary>
	private void ToggleElements(bool on)
	{
		HeaderPanel.SetActive(on);
		scrollTable.gameObject.SetActive(on);
	}

	public void Show(string UserName, bool showBackButton = false)
	{
		// A profile whose name matches the player's own gets no preview or visit buttons.
		visitButton.gameObject.SetActive(UserModel.Instance.name != UserName);
		previewButton.gameObject.SetActive(UserModel.Instance.name != UserName);

		ToggleElements(false);


		WindowsPanel windowsPanel = FindObjectOfType<WindowsPanel>();

		// With showBackButton, the shared back button is hidden and the window's own back handling
		// is turned off; the callback passed to Activate turns both back on.
		if (showBackButton)
		{
			
			GetComponent<Window>().useBackButton = false;
			windowsPanel.sharedGroup.backButton.gameObject.SetActive(false);
			windowsPanel.sharedGroup.headerSprite.enabled = true;
			windowsPanel.Activate(GetComponent<Window>(), delegate()
			{
				GetComponent<Window>().useBackButton = true;
				windowsPanel.sharedGroup.backButton.gameObject.SetActive(true);
			});
		}
		else
		{
			windowsPanel.Activate(GetComponent<Window>());
		}

		var command = new ProfileCommand(UserName);
		// The pre-check shows the loader and returns true; no error callback is given.
		command.Run(delegate()
		{
			Loader.SetActive(true);
			return true;
		}, delegate(ProfileResult result)
		{
			ToggleElements(true);
			nameLabel.text = result.name;
			levelLabel.text = result.level.ToString();
			ratingLabel.text = result.rating.ToString();

			// The league comes from the rating through TownModel rather than from the result.
			leagueSprite.spriteName = "league_" + models.content.town.TownModel.Instance.GetLeagueByRating(result.rating);

			// Missions are counted against a fixed 46, and the int cast truncates: 23 gives 0.5
			// and "50%", 45 gives "97%".
			missionsProgressbar.value = result.missionsAccomplished / 46.0f;
			missionsProgressLabel.text = string.Format("{0}%", (int)(result.missionsAccomplished / 46.0f * 100.0f));
			// Achievements are a fraction of all defined achievements, e.g. 12 of 40 gives 0.3 and
			// "30%".
			achievementsProgressbar.value = (float)result.achievements.Length / (float)AchievementModel.GetAll().Count;
			achievementsProgressLabel.text = string.Format("{0}%", (int)((float)result.achievements.Length / (float)AchievementModel.GetAll().Count * 100.0f));

			attacksWonLabel.text = result.attacksWon.ToString();
			attacksLostLabel.text = result.attacksLost.ToString();
			defensesWonLabel.text = result.defensesWon.ToString();
			defensesLostLabel.text = result.defensesLost.ToString();

			#region Units

			foreach (UITownProfileWindowUnit unitEntry in unitsList)
			{
				Destroy(unitEntry.gameObject);
			}
			unitsList.Clear();

			// The prefab is active only while it is cloned, so the copies come out active.
			unitPrefab.gameObject.SetActive(true);
			LoadUnits(result.units.ToArray(), false);
			unitPrefab.gameObject.SetActive(false);

			unitsGrid.repositionNow = true;
			#endregion

			#region Towers

			towerPrefab.gameObject.SetActive(true);

			foreach (UITownProfileWindowUnit towerEntry in towersList)
			{
				Destroy(towerEntry.gameObject);
			}
			towersList.Clear();
			// Towers are built from the same unit slots, with isTower selecting the tower
			// building's list.
			LoadUnits(result.units.ToArray(), true);

			towerPrefab.gameObject.SetActive(false);
			towersGrid.repositionNow = true;

			#endregion

			#region spells

			spellPrefab.gameObject.SetActive(true);

			foreach (UITownProfileWindowSpell spellEntry in spellsList)
			{
				Destroy(spellEntry.gameObject);
			}
			spellsList.Clear();
			LoadSpells(result.spells.ToArray());

			spellPrefab.gameObject.SetActive(false);
			spellsGrid.repositionNow = true;

			#endregion



			#region trounaments
			tournamentPrefab.gameObject.SetActive(true);

			foreach (UITownProfileWindowTournamentEntry entry in trnmntList)
			{
				Destroy(entry.gameObject);
			}

			trnmntList.Clear();

			// With no tournament history, the whole tournament table is hidden.
			if (result.tournamentHistory.Count != 0)
			{
				TournamentsTable.gameObject.SetActive(true);
				LoadTournaments(result.tournamentHistory.ToArray());
				tournamentPrefab.gameObject.SetActive(false);
				TournamentsGrid.repositionNow = true;
				TournamentsTable.repositionNow = true;
			}
			else
			{
				TournamentsTable.gameObject.SetActive(false);
			}
			#endregion


			#region achievements

			achievementPrefab.gameObject.SetActive(true);

			foreach (UITownProfileWindowAchievementsEntry entry in achList)
			{
				Destroy(entry.gameObject);
			}

			achList.Clear();

			if (result.achievements.Length != 0)
			{
				achievementsTable.gameObject.SetActive(true);
				LoadAchievements(result.achievements);
				achievementPrefab.gameObject.SetActive(false);
				achievementsGrid.repositionNow = true;
				achievementsTable.repositionNow = true;
			}
			else
			{
				achievementsTable.gameObject.SetActive(false);
			}

			#endregion



			// The scroll table fades from 0 to 1 over 0.5 s once; when it finishes, the table is
			// enabled, repositioned and sprung to y 96 with a very large strength, so it lands
			// there almost at once.
			var tweenAlpha = TweenAlpha.Begin(scrollTable.gameObject, 0.5f, 1.0f);
			tweenAlpha.from = 0.0f;
			tweenAlpha.style = UITweener.Style.Once;
			EventDelegate.Add(tweenAlpha.onFinished, delegate()
			{
				scrollTable.enabled = true;
				scrollTable.repositionNow = true;
				SpringPanel.Begin(scrollTable.gameObject, new Vector3(0.0f, 96.0f), int.MaxValue);
			}, true);

			Loader.SetActive(false);
		}, null);
	}

	/// <summary>
	/// Entries are named "Entry 00", "Entry 01" and so on in order, and parented under the
	/// tournament grid with a reset local transform so that they take on the grid's space.
	/// </summary>
	private void LoadTournaments(models.user.TournamentHistoryEntryModel[] trnmnts)
	{
		int i = 0;
		foreach (TournamentHistoryEntryModel t in trnmnts)
		{
			UITownProfileWindowTournamentEntry entry = Instantiate(tournamentPrefab) as UITownProfileWindowTournamentEntry;
			entry.Set(t);
			entry.name = string.Format("Entry {0}", i.ToString("D2"));
			entry.transform.parent = TournamentsGrid.transform;
			entry.transform.localPosition = Vector3.zero;
			entry.transform.localRotation = Quaternion.identity;
			entry.transform.localScale = Vector3.one;

			entry.Set(t);

			trnmntList.Add(entry);

			i += 1;
		}
	}

	/// <summary>
	/// Achievement ids are turned into display records, and each record gets one entry.
	/// </summary>
	private void LoadAchievements(int[] achs)
	{
		var achievementDisplays = ProjectSettingsDbAchievements.GetDisplaysForAchievementIds(achs);

		foreach (var display in achievementDisplays)
		{
			RefreshAchievementEntry(display);
		}
	}

	private void RefreshAchievementEntry(ProjectSettingsDbAchievements.Display display)
	{
		// No entry is created while this window's GameObject is inactive.
		if (!gameObject.activeSelf) return;

		GameObject item = Instantiate(achievementPrefab) as GameObject;
		var achievementEntry = item.GetComponent<UITownProfileWindowAchievementsEntry>();
		achievementEntry.groupId = display.model.achievementGroup;
		// The group id is padded to three digits, e.g. group 5 gives "Entry 005".
		achievementEntry.gameObject.name = "Entry " + display.model.achievementGroup.ToString("d3");
		achievementEntry.transform.parent = achievementsGrid.transform;
		achievementEntry.transform.localPosition = Vector3.zero;
		achievementEntry.transform.localRotation = Quaternion.identity;
		achievementEntry.transform.localScale = Vector3.one;
		achList.Add(achievementEntry);

		achievementEntry.serverUpgradeSuccess = false;
		achievementEntry.upgradeAnimationFinished = false;
		achievementEntry.id = display.model.achievementId;
		achievementEntry.prerequisitesValue = display.model.metricValue;
		achievementEntry.OnLocalize();

		// Any TweenScale left on a star is removed and its scale reset. For type 2 every star is
		// lit; otherwise the first levelId stars are, e.g. levelId 2 lights stars 0 and 1.
		for (int i = 0; i < achievementEntry.stars.Length; i++)
		{
			var scale = achievementEntry.stars[i].GetComponent<TweenScale>();
			if (null != scale)
			{
				scale.enabled = false;
				Destroy(scale);
			}
			achievementEntry.stars[i].transform.localScale = Vector3.one;

			achievementEntry.stars[i].SetActive(display.type == 2 || i < display.model.levelId);
		}

		// The progress bar appears only for type 1, e.g. metric 30 of 120 shows "30/120" and a
		// value of 0.25.
		achievementEntry.progressSlider.gameObject.SetActive(display.type == 1);
		if (achievementEntry.progressSlider.gameObject.activeSelf)
		{
			achievementEntry.progressLabel.text = string.Format ("{0}/{1}", display.metric, display.model.metricValue);
			achievementEntry.progressSlider.value = (float)display.metric / (float)display.model.metricValue;
		}
	}

	/// <summary>
	/// Lists every unit the buildings can unlock up to their top grade: building ids 7, 8 and 9
	/// joined in that order for units, or id 10 for towers. Each id gets one entry, which is given
	/// the player's unit slots to work out its own state.
	/// </summary>
	private void LoadUnits(models.user.building.UnitSlot[] units, bool isTower)
	{
		int[] unlocked_units;
		if (false == isTower)
		{
			#region get list
			BuildingModel tuskerModel = BuildingModel.GetById(7);
			BuildingModel rebelModel = BuildingModel.GetById(8);
			BuildingModel cyclopsModel = BuildingModel.GetById(9);

			int[] firstCastleUnits = tuskerModel.GetUnlockedUnitsUpToGrade(tuskerModel.grades.Count);
			int[] secondCastleueUnits = rebelModel.GetUnlockedUnitsUpToGrade(rebelModel.grades.Count);
			int[] thirdCastleueUnits = cyclopsModel.GetUnlockedUnitsUpToGrade(cyclopsModel.grades.Count);

			// The three arrays are concatenated; e.g. lengths 3, 2 and 4 give 9 slots, copied at
			// offsets 0, 3 and 5.
			unlocked_units = new int[firstCastleUnits.Length + secondCastleueUnits.Length + thirdCastleueUnits.Length];

			firstCastleUnits.CopyTo(unlocked_units, 0);
			secondCastleueUnits.CopyTo(unlocked_units, firstCastleUnits.Length);
			thirdCastleueUnits.CopyTo(unlocked_units, firstCastleUnits.Length + secondCastleueUnits.Length);
			#endregion
		}
		else
		{
			BuildingModel bm = BuildingModel.GetById(10);
			unlocked_units = bm.GetUnlockedUnitsUpToGrade(bm.grades.Count);
		}
		
		for (int i = 0; i < unlocked_units.Length; i++)
		{
			UITownProfileWindowUnit entry;
			if (isTower)
			{
				entry = Instantiate(towerPrefab) as UITownProfileWindowUnit;
				towersList.Add(entry);
				entry.transform.parent = towersGrid.transform;
			}
			else
			{
				entry = Instantiate(unitPrefab) as UITownProfileWindowUnit;
				unitsList.Add(entry);
				entry.transform.parent = unitsGrid.transform;
			}
			entry.transform.localPosition = Vector3.zero;
			entry.transform.localRotation = Quaternion.identity;
			entry.transform.localScale = Vector3.one;
			entry.name = string.Format("Entry {0}, id = {1}", i.ToString("D2"), unlocked_units[i]);

			entry.Set(unlocked_units[i], units);
		}
	}

	/// <summary>
	/// One spell entry for each spell that building 6 lists, with the player's spell slots passed
	/// to each entry.
	/// </summary>
	private void LoadSpells(SpellSlotModel[] spells)
	{
		BuildingModel wizModel = BuildingModel.GetById(6);
		int[] unlocked_spells = wizModel.GetAllSpells();
		for (int i = 0; i < unlocked_spells.Length; i++)
		{
			UITownProfileWindowSpell entry = Instantiate(spellPrefab) as UITownProfileWindowSpell;
			entry.name = string.Format("Entry {0}, id = {1}", i.ToString("D2"), unlocked_spells[i]);
			entry.transform.parent = spellsGrid.transform;
			entry.transform.localPosition = Vector3.zero;
			entry.transform.localRotation = Quaternion.identity;
			entry.transform.localScale = Vector3.one;

			entry.Set(unlocked_spells[i], spells);

			spellsList.Add(entry);
		}
	}

	/// <summary>
	/// Outside scene index 1, the window's panel is raised to depth 10000.
	/// </summary>
	private void Awake()
	{
		this.panel = this.GetComponentInChildren<UIPanel> ();
		if ( Application.loadedLevel != 1 ) {
			this.panel.depth = 10000;
		}
	}

	private void OnEnable ()
	{
		// Preview works only in scene index 1. Set replaces any earlier handler, so enabling the
		// window again does not add duplicates, and OnDisable removes them.
		this.previewButton.isEnabled = Application.loadedLevel == 1;
		EventDelegate.Set(previewButton.onClick, OnPreviewButtonClick);
		EventDelegate.Set(visitButton.onClick, OnVisitButtonClick);
		// Springs the panel back to its base clip region, which resets the scroll each time the
		// window is enabled.
		SpringPanel.Begin (this.panel.cachedGameObject, new Vector3 (this.panel.baseClipRegion.x, this.panel.baseClipRegion.y, this.panel.cachedTransform.localPosition.z), float.MaxValue);
	}

	private void OnDisable()
	{
		EventDelegate.Remove(previewButton.onClick, OnPreviewButtonClick);
		EventDelegate.Remove(visitButton.onClick, OnVisitButtonClick);
	}
	
	private void OnPreviewButtonClick()
	{
		WindowsPanel windowsPanel = FindObjectOfType<WindowsPanel>();


		// Preview passes the shown name to the PvP enemy window, marks it as not a bot and opens
		// it; outside scene index 1 it does nothing.
		if (Application.loadedLevel == 1)
		{
			PlayerTownStructure.thisStatic.pvpEnemyWindow.enemy_name = nameLabel.text;
			PlayerTownStructure.thisStatic.pvpEnemyWindow.is_bot = false;
			Window pvpEnemyWindow = PlayerTownStructure.thisStatic.pvpEnemyWindow.GetComponent<Window>();
			windowsPanel.Activate(pvpEnemyWindow, null);
		}
	}
	
	private void OnVisitButtonClick()
	{
		WindowsPanel windowsPanel = FindObjectOfType<WindowsPanel>();

		// In scene index 1 the visit starts at once; elsewhere it starts only after WindowsPanel
		// has closed.
		if (Application.loadedLevel == 1)
		{		
			PlayerMenuPopUp.Visit(nameLabel.text);
		}
		else
		{
			windowsPanel.Close(delegate()
			{	
				PlayerMenuPopUp.Visit(nameLabel.text);
			});
		}
	}
}
