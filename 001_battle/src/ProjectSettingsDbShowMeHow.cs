/*
 * Runs the in-town "show me how" hints as Unity coroutines. They close open windows, move the town
 * camera and show a mentor text box. They also place arrow sprites that point at buildings,
 * buttons and window entries, then follow the player's clicks by polling UI state each frame.
 * Every arrow made by PointAt goes into one shared static set, so RemoveArrows can destroy them
 * all at once, and a fading arrow removes itself when its tween ends. Several public coroutines
 * start a private follow-up coroutine through CoroutineHandler, and most stop at once when
 * PlayerTownStructure.thisStatic is null.
 */
using models;
using models.content;
using models.content.building;
using models.content.unit;
using models.user;
using models.user.building;
using models.user.spell;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using models.content.unit.ability;
using models.logs;
using UnityEngine;

/// <summary>
/// Static only: its state is the arrows set and go_to_pvp_to_show, so hints running at the same
/// time share one arrow set and can clear each other's arrows.
/// </summary>
public static class ProjectSettingsDbShowMeHow
{
    /// <summary>
    /// Chooses which reward text GotCrystalsForSocials shows.
    /// </summary>
    public enum SocialType { FB, Twitter }
	/// <summary>
	/// Full hierarchy paths for GameObject.Find. If any parent object in the scene is renamed, the
	/// lookup fails and the string overload of PointAt returns null.
	/// </summary>
	public const string building_menu_upgrade = "UI town scene/GUI/GUI camera/HUD panel/HUD bottom central anchor/Building menu/Grid/Entry 2/Upgrade button";
	public const string building_info_upgrade = "UI town scene/GUI/GUI camera/Windows panel/Building info window/Info area/Upgrade button";
    /// <summary>
    /// Bare object names. GameObject.Find returns the first active object with that name anywhere
    /// in the scene, and never an inactive one.
    /// </summary>
    public const string campaign_button = "Campaign button";
    public const string siege_button = "Siege button";
    public const string town_square = "Town Square";
	public const string building_menu_finish = "Finish upgrade button";

	/// <summary>
	/// Holds every arrow created by PointAt, fading or not. TweenFade's finish callback removes its
	/// own entry, and RemoveArrows destroys and clears them all. Destroyed entries compare equal to
	/// null under Unity's object equality, which RemoveArrows relies on to skip them.
	/// </summary>
	static HashSet<GameObject> arrows = new HashSet<GameObject>();
    /// <summary>
    /// GoToPvp sets this back to false once its hint has been shown and dismissed.
    /// </summary>
    public static bool go_to_pvp_to_show = false;

	/// <summary>
	/// Creates the arrow through TooltipSystem, which fills a through the ref argument. The code
	/// dereferences both point_object and a without checks. With autoDestroy the arrow fades and
	/// destroys itself after about four seconds. Without it the arrow stays at full alpha until the
	/// caller fades it with TweenFade or RemoveArrows destroys it; the coroutines below use this to
	/// keep an arrow up while a text box is open.
	/// </summary>
	public static UISprite PointAt(GameObject point_object, ProjectSettingsDbTutorial.TooltipArrowDirection pointDirection, bool autoDestroy = true)
	{
        UISprite a = null;
        TooltipSystem.PointAtTransform(ref a, point_object.transform, pointDirection, true);
		// The arrow is hidden while its alpha and tween are set and shown again below, so it first
		// appears already configured.
		a.gameObject.SetActive(false);
		a.alpha = 1f;
		if (autoDestroy)
		{
			TweenFade(a.cachedGameObject);
		}
		a.gameObject.SetActive(true);
		// Registered even when autoDestroy is false, so a non-fading arrow can still be cleared by
		// RemoveArrows.
		arrows.Add(a.gameObject);
		return a;
	}
	/// <summary>
	/// Name-based overload: returns null when GameObject.Find finds no active object of that name.
	/// Callers check for null before fading, and CanBuildNewEmbassy ends its guide on null.
	/// </summary>
	public static UISprite PointAt(string point_object_name, ProjectSettingsDbTutorial.TooltipArrowDirection pointDirection, bool autoDestroy = true)
	{
		var point_object = GameObject.Find(point_object_name);
		if (null == point_object)
			return null;

		return PointAt(point_object, pointDirection, autoDestroy);
	}

	/// <summary>
	/// Fades go from alpha 1 to 0 over 4 seconds, then destroys it. The curve keeps the tween
	/// factor at 0 until 75% of the duration and then ramps to 1. The arrow therefore stays fully
	/// visible for 3 seconds and fades out during the last second.
	/// </summary>
	public static UITweener TweenFade(GameObject go)
	{
		var tweener = TweenAlpha.Begin(go, 4f, 0f);
		tweener.from = 1f;
		// Unscaled time keeps the fade running even if the game's time scale is set to zero.
		tweener.ignoreTimeScale = true;
		tweener.style = UITweener.Style.Once;
		tweener.animationCurve = new AnimationCurve(
			new Keyframe(0f, 0f),
			new Keyframe(0.75f, 0f),
			new Keyframe(1f, 1f)
			);
		// Set replaces any handlers already on onFinished. When the fade ends, the object is
		// dropped from the shared set and destroyed, so autoDestroy arrows need no further
		// cleanup.
		EventDelegate.Set(tweener.onFinished, delegate()
			{
				ProjectSettingsDbShowMeHow.arrows.Remove(go);
				UnityEngine.Object.Destroy(go);
			});
		return tweener;
	}



	/// <summary>
	/// Looks up the map building by id and takes the camera position stored for the player's
	/// current grade of it. It then focuses there over 0.3 at the far zoom. Both the id and the
	/// grade index are used without checks, so they must exist in buildings and
	/// gradeCameraPositions.
	/// </summary>
	public static void CameraToBuilding(int buildingId)
	{
		var building = UITownMapBuildingStructure.buildings[buildingId];
		var userbuilding = UserModel.Instance.GetBuildingWithId(buildingId);
		var zoom = UITownCamera.thisStatic.CalculateFarZoom();
		UITownCamera.thisStatic.Focus(0.3f, building.gradeCameraPositions[userbuilding.grade], zoom);
	}





    /// <summary>
    /// Focuses the camera, clears arrows and closes windows, waiting until none is open. It then
    /// unzooms, turns camera input back on and points a fading arrow at the castle on the map.
    /// Finally it starts ShowMeHow_ToUpgradeCastle to follow the player into the castle's menu.
    /// </summary>
    public static IEnumerator BuildingUpgrade_CastleLevelRequired()
    {
        if (null == PlayerTownStructure.thisStatic)
            yield break;

        CameraToBuilding(1);
        RemoveArrows();
        var windowsPanel = UnityEngine.Object.FindObjectOfType<WindowsPanel>();
        windowsPanel.Close();
        // Polled each frame until the panel reports no open window, so the map arrow and the
        // follow-up start only on the bare town view.
        while (windowsPanel.IsOpenForTooltips)
            yield return new WaitForEndOfFrame();
        Unzoom.Invoke();
        UITownCamera.thisStatic.inputEnabled = true;

        var mapName = ProjectSettingsDbBuildings.GetMapName(BuildingName.Castle);
        ProjectSettingsDbShowMeHow.PointAt(mapName, ProjectSettingsDbTutorial.TooltipArrowDirection.down, true);
        // The follow-up runs as its own coroutine, so this one ends right after starting it.
        CoroutineHandler.StartCoroutine_Static(ShowMeHow_ToUpgradeCastle());
    }
    /// <summary>
    /// Finds the building that trains unitID, points a fading arrow at it on the map and starts
    /// ShowMeHow_ToUpgradeBuilding for that building. Unlike the castle variant it does not move
    /// the camera or unzoom.
    /// </summary>
    public static IEnumerator UnitTraining_BuildingLevelRequired(int unitID)
    {
        if (null == PlayerTownStructure.thisStatic)
            yield break;

        var buildingModel = BuildingModel.GetByUnitId(unitID);
        var userbuilding = UserModel.Instance.GetBuildingWithId(buildingModel.buildingId);

        RemoveArrows();
        var windowsPanel = UnityEngine.Object.FindObjectOfType<WindowsPanel>();
        windowsPanel.Close();
        while (windowsPanel.IsOpenForTooltips)
            yield return new WaitForEndOfFrame();

        // The building id is cast straight to BuildingName, so ids and enum values must match for
        // GetMapName to name the right map object.
        var mapName = ProjectSettingsDbBuildings.GetMapName((BuildingName)buildingModel.buildingId);
        ProjectSettingsDbShowMeHow.PointAt(mapName, ProjectSettingsDbTutorial.TooltipArrowDirection.down, true);
        CoroutineHandler.StartCoroutine_Static(ShowMeHow_ToUpgradeBuilding(buildingModel.buildingId));

    }


    /// <summary>
    /// Explains which campaign mission the embassy's current grade entry requires and holds an
    /// arrow on the campaign button until the text box closes. It then waits for the adventure map
    /// to appear and points at that mission. requiredCampaignId is nullable and read with .Value
    /// below, so without a requirement those lines throw InvalidOperationException.
    /// </summary>
    public static IEnumerator EmbassyBuild_CampaignRequired(int buildingId)
    {
        if (null == PlayerTownStructure.thisStatic)
            yield break;

        var userModel = UserModel.Instance;
        var buildingSlot = userModel.GetBuildingWithId(buildingId);
        var buildingModel = BuildingModel.GetById(buildingId);
        var buildingGrade = buildingModel.grades[buildingSlot.grade];


        RemoveArrows();


        // Camera input stays off while the text box is open and comes back once it closes, so the
        // player can't pan the town meanwhile.
        UITownCamera.thisStatic.inputEnabled = false;

        // The type string is upper-cased into the key, e.g. a type string abc gives
        // RACE_ABC_INSTRUMENTAL.
        var key_race = string.Format("RACE_{0}_INSTRUMENTAL",
        ProjectSettingsDbBuildings.GetTypeString(buildingId).ToUpper());

        var key_campaign_caption = string.Format("QUEST_CAPTION_{0}", 
                    buildingGrade.requiredCampaignId);
        // The template's {RACE_NAME} and {CAMPAIGN_CAPTION} placeholders are filled with plain
        // Replace, so a template lacking one stays unchanged instead of throwing.
        PlayerTownStructure.thisStatic.showMeHow.text.text =
            Localization.Get("SMH_CAMPAIGN_REQUIRED")
            .Replace("{RACE_NAME}", Localization.Get(key_race))
            .Replace("{CAMPAIGN_CAPTION}", Localization.Get(key_campaign_caption));
        PlayerTownStructure.thisStatic.showMeHow.SetPlainText(ProjectSettingsDbTutorial.TooltipMentor.female, ProjectSettingsDbTutorial.TooltipMentorPosition.right, -120f);
        // Non-fading, so the arrow stays at full alpha for as long as the text box is open;
        // TweenFade after the wait starts its fade.
        var arrow = ProjectSettingsDbShowMeHow.PointAt(campaign_button, ProjectSettingsDbTutorial.TooltipArrowDirection.left, false);
        while (PlayerTownStructure.thisStatic.showMeHow.gameObject.activeSelf) 
            yield return new WaitForEndOfFrame();
        if (null != arrow) TweenFade(arrow.cachedGameObject);
        UITownCamera.thisStatic.inputEnabled = true;

        // Polls each frame for the adventure map but gives up once no tracked arrow remains. That
        // happens when the campaign arrow finishes its roughly 4-second fade, or at once if the
        // button wasn't found. The player must therefore open the map within that window to get
        // the mission arrow.
        AdventureMap adventureMap = null;
        while (null == adventureMap)
        {
            if (ProjectSettingsDbShowMeHow.arrows.Count == 0)
                break;

            adventureMap = UnityEngine.Object.FindObjectOfType<AdventureMap>();
            yield return new WaitForEndOfFrame();
        }

        if (adventureMap)
        {

            RemoveArrows();
           
            // The campaign id is used both to scroll the map and as the key into missionList.
            adventureMap.ScrollToMission(buildingGrade.requiredCampaignId.Value);
            var mission = adventureMap.missionList[buildingGrade.requiredCampaignId.Value];
            // Only the three embassies get a mission arrow, and any other id ends with none.
            // Dwarves point up, the other two down.
            switch ((BuildingName)buildingId)
            {
                case BuildingName.Embassy_Elves:
                    ProjectSettingsDbShowMeHow.PointAt(mission.gameObject, ProjectSettingsDbTutorial.TooltipArrowDirection.down, true);
                    break;
                case BuildingName.Embassy_Desertians:
                    ProjectSettingsDbShowMeHow.PointAt(mission.gameObject, ProjectSettingsDbTutorial.TooltipArrowDirection.down, true);
                    break;
                case BuildingName.Embassy_Dwarves:
                    ProjectSettingsDbShowMeHow.PointAt(mission.gameObject, ProjectSettingsDbTutorial.TooltipArrowDirection.up, true);
                    break;
            }

        }

    }

    /// <summary>
    /// Closes windows, shows the castle-specific player-level text and, after it is dismissed,
    /// points fading arrows at both the campaign and the siege button. It differs from
    /// PlayerLevelRequired only in the text key.
    /// </summary>
    public static IEnumerator CastleUpgrade_PlayerLevelRequired()
    {
        if (null == PlayerTownStructure.thisStatic)
            yield break;


        ProjectSettingsDbShowMeHow.RemoveArrows();
        var windowsPanel = UnityEngine.Object.FindObjectOfType<WindowsPanel>();
        windowsPanel.Close();
        while (windowsPanel.IsOpenForTooltips)
            yield return new WaitForEndOfFrame();

        // [1C5490] is an NGUI colour tag put in place of {COLOUR1}, so the text that follows it in
        // the template is drawn in that colour.
        PlayerTownStructure.thisStatic.showMeHow.text.text =
            Localization.Get("SMH_PLAYER_LEVEL_REQUIRED_CASTLE")
                .Replace("{COLOUR1}", "[1C5490]");
        PlayerTownStructure.thisStatic.showMeHow.SetPlainText(ProjectSettingsDbTutorial.TooltipMentor.female, ProjectSettingsDbTutorial.TooltipMentorPosition.left, -120f);
        while (PlayerTownStructure.thisStatic.showMeHow.gameObject.activeSelf) 
            yield return new WaitForEndOfFrame();
        ProjectSettingsDbShowMeHow.PointAt(campaign_button, ProjectSettingsDbTutorial.TooltipArrowDirection.left, true);
        ProjectSettingsDbShowMeHow.PointAt(siege_button, ProjectSettingsDbTutorial.TooltipArrowDirection.right, true);
    }
    /// <summary>
    /// Same flow as CastleUpgrade_PlayerLevelRequired with the general player-level text: close
    /// windows, show text, then arrows at the campaign and siege buttons.
    /// </summary>
    public static IEnumerator PlayerLevelRequired()
    {
        if (null == PlayerTownStructure.thisStatic)
            yield break;


        ProjectSettingsDbShowMeHow.RemoveArrows();
        var windowsPanel = UnityEngine.Object.FindObjectOfType<WindowsPanel>();
        windowsPanel.Close();
        while (windowsPanel.IsOpenForTooltips)
            yield return new WaitForEndOfFrame();

        PlayerTownStructure.thisStatic.showMeHow.text.text =
            Localization.Get("SMH_PLAYER_LEVEL_REQUIRED")
                .Replace("{COLOUR1}", "[1C5490]");
        PlayerTownStructure.thisStatic.showMeHow.SetPlainText(ProjectSettingsDbTutorial.TooltipMentor.female, ProjectSettingsDbTutorial.TooltipMentorPosition.left, -120f);
        while (PlayerTownStructure.thisStatic.showMeHow.gameObject.activeSelf)
            yield return new WaitForEndOfFrame();
        ProjectSettingsDbShowMeHow.PointAt(campaign_button, ProjectSettingsDbTutorial.TooltipArrowDirection.left, true);
        ProjectSettingsDbShowMeHow.PointAt(siege_button, ProjectSettingsDbTutorial.TooltipArrowDirection.right, true);
    }
    /// <summary>
    /// With nothing left to upgrade on the castle it shows a message and stops. Otherwise it
    /// focuses the camera and names the full resource in the text box while holding an arrow on the
    /// castle. After the box closes it fades the arrow and starts ShowMeHow_ToUpgradeCastle.
    /// </summary>
    public static IEnumerator CollectWhenStorageIsFull(ResourceType resourceType)
    {
        if (null == PlayerTownStructure.thisStatic)
            yield break;

        var castleModel = BuildingModel.GetById((int)BuildingName.Castle);
        var castleSlot = UserModel.Instance.GetBuildingWithId((int)BuildingName.Castle);
        

        // Compares the slot grade with the number of grade entries; e.g. 10 entries and slot grade
        // 10 takes this branch, while grade 9 continues to the upgrade hint.
        if (castleSlot.grade >= castleModel.grades.Count)
        {
            PlayerTownStructure.thisStatic.showMeHow.text.text = Localization.Get("SMH_STORAGE_IS_FULL_BUT_IT_IS_OK");
            PlayerTownStructure.thisStatic.showMeHow.SetPlainText(ProjectSettingsDbTutorial.TooltipMentor.female, ProjectSettingsDbTutorial.TooltipMentorPosition.left, -120f);
            UITownCamera.thisStatic.inputEnabled = false;
            while (PlayerTownStructure.thisStatic.showMeHow.gameObject.activeSelf)
                yield return new WaitForEndOfFrame();
            UITownCamera.thisStatic.inputEnabled = true;
            yield break;
        }
        
        CameraToBuilding(1);
        RemoveArrows();
        var windowsPanel = UnityEngine.Object.FindObjectOfType<WindowsPanel>();
        windowsPanel.Close();
        while (windowsPanel.IsOpenForTooltips)
            yield return new WaitForEndOfFrame();
        Unzoom.Invoke();
        UITownCamera.thisStatic.inputEnabled = true;

        
        // The enum name is upper-cased into the key, e.g. a value named Foo gives
        // RESOURCE_FOO_GENETIVE. Its text then fills {0} in SMH_STORAGE_IS_FULL.
        var key_resource = string.Format("RESOURCE_{0}_GENETIVE", resourceType.ToString().ToUpper());
        PlayerTownStructure.thisStatic.showMeHow.text.text = string.Format(Localization.Get("SMH_STORAGE_IS_FULL"), Localization.Get(key_resource));
        PlayerTownStructure.thisStatic.showMeHow.SetPlainText(ProjectSettingsDbTutorial.TooltipMentor.female, ProjectSettingsDbTutorial.TooltipMentorPosition.left, -120f);
        UITownCamera.thisStatic.inputEnabled = false;
        var arrow = ProjectSettingsDbShowMeHow.PointAt(ProjectSettingsDbBuildings.GetMapName(BuildingName.Castle), ProjectSettingsDbTutorial.TooltipArrowDirection.down, false);
        while (PlayerTownStructure.thisStatic.showMeHow.gameObject.activeSelf) 
            yield return new WaitForEndOfFrame();
        if (null != arrow) TweenFade(arrow.cachedGameObject);
        UITownCamera.thisStatic.inputEnabled = true;

        CoroutineHandler.StartCoroutine_Static(ShowMeHow_ToUpgradeCastle());
    }
    /// <summary>
    /// Focuses the town square at far zoom and shows the hire-units text while an arrow stays on
    /// the Town Square object, then fades the arrow once the box closes. Unlike most hints here it
    /// does not close open windows first.
    /// </summary>
    public static IEnumerator NoUnitsForBattle()
    {
        if (null == PlayerTownStructure.thisStatic)
            yield break;

        var farZoom = UITownCamera.thisStatic.CalculateFarZoom();
        UITownCamera.thisStatic.Focus(0.3f, PlayerTownStructure.thisStatic.townSquare.transform.localPosition, farZoom);
    
        RemoveArrows();
        Unzoom.Invoke();
        UITownCamera.thisStatic.inputEnabled = true;

        UITownCamera.thisStatic.inputEnabled = false;
        PlayerTownStructure.thisStatic.showMeHow.text.text = 
            string.Format(Localization.Get("SMH_NEED_TO_HIRE_UNITS"));
        PlayerTownStructure.thisStatic.showMeHow.SetPlainText(ProjectSettingsDbTutorial.TooltipMentor.female, ProjectSettingsDbTutorial.TooltipMentorPosition.left, -220f);
        var arrow = ProjectSettingsDbShowMeHow.PointAt(ProjectSettingsDbShowMeHow.town_square, ProjectSettingsDbTutorial.TooltipArrowDirection.down, false);
        while (PlayerTownStructure.thisStatic.showMeHow.gameObject.activeSelf)
            yield return new WaitForEndOfFrame();
        if (null != arrow) TweenFade(arrow.cachedGameObject);
        UITownCamera.thisStatic.inputEnabled = true;
    }






	/// <summary>
	/// Waits until the town has started, attack logs are checked and no window is open. It then
	/// looks for two suggestions: the first unlocked unit below grade 3 in the first built building
	/// of the list, and the first spell the spell tower's grade allows that is below grade 3. With
	/// both found it picks one at random, with only one it starts that, and with neither it does
	/// nothing.
	/// </summary>
	public static IEnumerator ToOvercomeLoose()
	{
		if (null == PlayerTownStructure.thisStatic)
			yield break;

        if (PlayerTownStructure.IsTutorial == true)
        {
            yield break;
        }

        while (!PlayerTownStructure.thisStatic.Started)
        {
            yield return new WaitForEndOfFrame();
        }
		while (!AttackLogChecker.thisStatic.logsChecked) 
			yield return new WaitForEndOfFrame();
        var windowsPanel = UnityEngine.Object.FindObjectOfType<WindowsPanel>();
        while (windowsPanel.IsOpenForTooltips)
            yield return new WaitForEndOfFrame();

        yield return new WaitForEndOfFrame(); //for correct LocalToWorld transforms

		var buildingId = 0;
		var unitId = 0;
		// The order sets priority: the first listed building with a trainable unit wins, so the
		// embassies are checked last.
		var buildings = new int[] 
		{ 
			(int)BuildingName.KnightsHall, 
			(int)BuildingName.Catapult,
			(int)BuildingName.Lair,

			(int)BuildingName.Embassy_Desertians,
			(int)BuildingName.Embassy_Dwarves,
			(int)BuildingName.Embassy_Elves
		};

		foreach (var building in buildings)
		{
			var building_slot = UserModel.Instance.GetBuildingWithId(building);
            // Slots at grade 0 are skipped, so only buildings with at least one grade can supply a
            // unit.
            if (building_slot.grade == 0)
                continue;

			var unlockedUnits = building_slot.GetUnlockedUnits();
            foreach (var unit in unlockedUnits)
            {
                var unit_slot = UserModel.Instance.GetUnitById(unit);
                // Units at grade 3 or above are passed over, so the first unlocked unit below
                // grade 3 is picked. unitId stays 0 when a building has none, and the loop moves
                // on.
                if (unit_slot.grade >= 3)
                    continue;
                unitId = unit_slot.id;
                break;
            }

            if (unitId == 0)
                continue;

			buildingId = building_slot.id;
			break;
		}

		var spellId = 0;

		{
			//pick up spell from spell tower that is not max grade
			var spellTowerId = (int)BuildingName.SpellTower;
			var spelltowerSlot = UserModel.Instance.GetBuildingWithId(spellTowerId);
            var spellsOrdered = spelltowerSlot.GetAllSpells();
			foreach (var spell in spellsOrdered)
			{
				var spellModel = SpellModel.GetById(spell);
                // Spells the tower's grade doesn't reach are skipped; e.g. tower grade 2 passes
                // over a spell whose RequiredSpellTowerGrade is 3.
                if (spelltowerSlot.grade < spellModel.RequiredSpellTowerGrade)
					continue;
                
				var spellSlot = UserModel.Instance.GetSpellById(spell);
                if (spellSlot.grade >= 3)
					continue;

				spellId = spell;
				break;
			}
		}

		if (buildingId > 0 && unitId > 0)
		{
			if (spellId == 0)
			{
				CoroutineHandler.StartCoroutine_Static(ToOvercomeLoose_TrainUnit(buildingId, unitId));
			}
			else if (UnityEngine.Random.Range(0, 2) == 0)
			{
				CoroutineHandler.StartCoroutine_Static(ToOvercomeLoose_TrainUnit(buildingId, unitId));
			}
			else
			{
				CoroutineHandler.StartCoroutine_Static(ToOvercomeLoose_UpgradeSpell(spellId));
			}
		}
		else if (spellId > 0)
		{
			CoroutineHandler.StartCoroutine_Static(ToOvercomeLoose_UpgradeSpell(spellId));
		}

		// This last wait only delays the end of this coroutine; the chosen guide already runs on
		// its own.
		yield return new WaitForEndOfFrame();
	}
	/// <summary>
	/// Three-stage guide. While the text box is open an arrow sits on the building on the map. Once
	/// that building's menu opens the arrow moves to its train button, and once the units window
	/// opens it moves to the chosen unit's Train button. Each stage ends quietly if the player
	/// opens another building, closes the menu or opens a different window.
	/// </summary>
	static IEnumerator ToOvercomeLoose_TrainUnit(int buildingId, int unitId)
	{
        // Looked up once; the loop below reads IsOpenForTooltips on this same instance.
        var windowsPanel = UnityEngine.Object.FindObjectOfType<WindowsPanel>();
		CameraToBuilding(buildingId);
		UITownCamera.thisStatic.inputEnabled = false;
		var key = "SMH_TRAIN_UNIT";
		PlayerTownStructure.thisStatic.showMeHow.text.text = Localization.Get(key);
		PlayerTownStructure.thisStatic.showMeHow.SetPlainText(ProjectSettingsDbTutorial.TooltipMentor.female, ProjectSettingsDbTutorial.TooltipMentorPosition.right, -240f);
		var arrow = ProjectSettingsDbShowMeHow.PointAt(ProjectSettingsDbBuildings.GetMapName((BuildingName)buildingId), ProjectSettingsDbTutorial.TooltipArrowDirection.down, false);
		while (PlayerTownStructure.thisStatic.showMeHow.gameObject.activeSelf) 
			yield return new WaitForEndOfFrame();
		if (null != arrow) TweenFade(arrow.cachedGameObject);
		UITownCamera.thisStatic.inputEnabled = true;

		while (false == PlayerTownStructure.thisStatic.buildingMenu.gameObject.activeSelf)
			yield return new WaitForEndOfFrame();
		ProjectSettingsDbShowMeHow.RemoveArrows();
		// If the player opened another building's menu the guide stops; arrows were already
		// cleared just above.
		if (buildingId != UITownBuildingMenu.selectedBuilding.buildingId)
			yield break;
        if (!PlayerTownStructure.thisStatic.buildingMenu.trainButton.gameObject.activeSelf)
			yield break;
		ProjectSettingsDbShowMeHow.PointAt(PlayerTownStructure.thisStatic.buildingMenu.trainButton.gameObject, ProjectSettingsDbTutorial.TooltipArrowDirection.down, true);

		// Checked each frame: a closed menu ends the guide, and an opened window continues only if
		// it is the units window. The break leads on to the final arrow.
		while (true)
		{
			if (false == PlayerTownStructure.thisStatic.buildingMenu.gameObject.activeSelf)
			{
				ProjectSettingsDbShowMeHow.RemoveArrows();
				yield break;
			}

			if (windowsPanel.IsOpenForTooltips)
			{
				ProjectSettingsDbShowMeHow.RemoveArrows();
				if (PlayerTownStructure.thisStatic.unitsBuilding.gameObject.activeSelf)
					break;
				else
					yield break;
			}

			yield return new WaitForEndOfFrame();
		}

		// Appends the name of the grid entry whose id is unitId. If no entry matches, the path
		// stays at the grid, and the lookup then seeks Train button directly beneath it.
		var path = "UI town scene/GUI/GUI camera/Windows panel/Building units window/Grid/";
		foreach (var entry in PlayerTownStructure.thisStatic.unitsBuilding.entries)
		{
			if (entry.id != unitId)
				continue;

			path += entry.gameObject.name;
			break;
		}

		ProjectSettingsDbShowMeHow.PointAt(path + "/Train button", ProjectSettingsDbTutorial.TooltipArrowDirection.down, true);
	}
	/// <summary>
	/// Same three-stage guide as the unit variant, but for the spell tower. The arrow goes on the
	/// tower on the map, then on its spells button, then on the chosen spell's Upgrade button in
	/// the spell tower window.
	/// </summary>
	static IEnumerator ToOvercomeLoose_UpgradeSpell(int spellId)
	{
        var windowsPanel = UnityEngine.Object.FindObjectOfType<WindowsPanel>();
		CameraToBuilding((int)BuildingName.SpellTower);
		UITownCamera.thisStatic.inputEnabled = false;
		var key = "SMH_UPGRADE_SPELL";
		PlayerTownStructure.thisStatic.showMeHow.text.text = Localization.Get(key);
		PlayerTownStructure.thisStatic.showMeHow.SetPlainText(ProjectSettingsDbTutorial.TooltipMentor.female, ProjectSettingsDbTutorial.TooltipMentorPosition.left, -200f);
		var arrow = ProjectSettingsDbShowMeHow.PointAt(ProjectSettingsDbBuildings.GetMapName(BuildingName.SpellTower), ProjectSettingsDbTutorial.TooltipArrowDirection.down, false);
		while (PlayerTownStructure.thisStatic.showMeHow.gameObject.activeSelf) 
			yield return new WaitForEndOfFrame();
		if (null != arrow) TweenFade(arrow.cachedGameObject);
		UITownCamera.thisStatic.inputEnabled = true;

		while (false == PlayerTownStructure.thisStatic.buildingMenu.gameObject.activeSelf)
			yield return new WaitForEndOfFrame();
		ProjectSettingsDbShowMeHow.RemoveArrows();
		if (UITownBuildingMenu.selectedBuilding.buildingId != (int)BuildingName.SpellTower)
			yield break;
        if (!PlayerTownStructure.thisStatic.buildingMenu.spellsButton.gameObject.activeSelf)
			yield break;
        ProjectSettingsDbShowMeHow.PointAt(PlayerTownStructure.thisStatic.buildingMenu.spellsButton.gameObject, ProjectSettingsDbTutorial.TooltipArrowDirection.down, true);

		while (true)
		{
			if (false == PlayerTownStructure.thisStatic.buildingMenu.gameObject.activeSelf)
			{
				ProjectSettingsDbShowMeHow.RemoveArrows();
				yield break;
			}

			if (windowsPanel.IsOpenForTooltips)
			{
				ProjectSettingsDbShowMeHow.RemoveArrows();
				if (PlayerTownStructure.thisStatic.spellsWindow.gameObject.activeSelf)
					break;
				else
					yield break;
			}
			
			yield return new WaitForEndOfFrame();
		}

		var entry_path = "UI town scene/GUI/GUI camera/Windows panel/Spell tower window/Spell Grid/";
		var spelTower = PlayerTownStructure.thisStatic.spellsWindow.GetComponent<UITownSpellTowerWindow>();
		foreach (var entry in spelTower.shopEntries)
		{
			if (entry.id != spellId)
				continue;

			// The cast makes this UnityEngine.Object.name, which for a component is the name of
			// its GameObject and so matches the child's name in the grid path.
			entry_path += ((UnityEngine.Object)entry).name;
			break;
		}

		ProjectSettingsDbShowMeHow.PointAt(entry_path + "/Upgrade button", ProjectSettingsDbTutorial.TooltipArrowDirection.down, true);
	}









    /// <summary>
    /// Waits as ToOvercomeLoose does, then focuses the embassy and shows the text. Mentor and arrow
    /// sit on the right pointing right for the Dwarves embassy, and on the left pointing left
    /// otherwise. After the box closes it records a PlayerPrefs flag. It then guides the player to
    /// the embassy menu's upgrade button and on to the building info window's upgrade button.
    /// </summary>
    public static IEnumerator CanBuildNewEmbassy(int buildingId)
    {

        if (null == PlayerTownStructure.thisStatic)
            yield break;

        if (PlayerTownStructure.IsTutorial == true)
        {
            yield break;
        }

        while (!PlayerTownStructure.thisStatic.Started)
        {
            yield return new WaitForEndOfFrame();
        }
        while (!AttackLogChecker.thisStatic.logsChecked)
            yield return new WaitForEndOfFrame();
        var windowsPanel = UnityEngine.Object.FindObjectOfType<WindowsPanel>();
        while (windowsPanel.IsOpenForTooltips)
            yield return new WaitForEndOfFrame();

        yield return new WaitForEndOfFrame(); //for correct LocalToWorld transforms


        CameraToBuilding(buildingId);
        UITownCamera.thisStatic.inputEnabled = false;
        var key = "SMH_CAN_BUILD_NEW_EMBASSY";
        PlayerTownStructure.thisStatic.showMeHow.text.text = Localization.Get(key);
        UISprite arrow = null;
        if (buildingId == (int)BuildingName.Embassy_Desertians)
        {
            PlayerTownStructure.thisStatic.showMeHow.SetPlainText(ProjectSettingsDbTutorial.TooltipMentor.female, ProjectSettingsDbTutorial.TooltipMentorPosition.left, 0f);
            arrow = ProjectSettingsDbShowMeHow.PointAt(ProjectSettingsDbBuildings.GetMapName((BuildingName)buildingId), ProjectSettingsDbTutorial.TooltipArrowDirection.left, false);
        }
        else if (buildingId == (int)BuildingName.Embassy_Dwarves)
        {
            PlayerTownStructure.thisStatic.showMeHow.SetPlainText(ProjectSettingsDbTutorial.TooltipMentor.female, ProjectSettingsDbTutorial.TooltipMentorPosition.right, 0f);
            arrow = ProjectSettingsDbShowMeHow.PointAt(ProjectSettingsDbBuildings.GetMapName((BuildingName)buildingId), ProjectSettingsDbTutorial.TooltipArrowDirection.right, false);
        }
        else
        {
            PlayerTownStructure.thisStatic.showMeHow.SetPlainText(ProjectSettingsDbTutorial.TooltipMentor.female, ProjectSettingsDbTutorial.TooltipMentorPosition.left, 0f);
            arrow = ProjectSettingsDbShowMeHow.PointAt(ProjectSettingsDbBuildings.GetMapName((BuildingName)buildingId), ProjectSettingsDbTutorial.TooltipArrowDirection.left, false);
        }
        while (PlayerTownStructure.thisStatic.showMeHow.gameObject.activeSelf)
            yield return new WaitForEndOfFrame();
        
        if (null != arrow) TweenFade(arrow.cachedGameObject);
        UITownCamera.thisStatic.inputEnabled = true;

		// The key is Embassy followed by the id, e.g. id 12 gives Embassy12. Save writes it to
		// disk right away instead of waiting for the application to quit.
		PlayerPrefs.SetInt("Embassy" + buildingId, 1);
		PlayerPrefs.Save();

        while (false == PlayerTownStructure.thisStatic.buildingMenu.gameObject.activeSelf)
            yield return new WaitForEndOfFrame();
        ProjectSettingsDbShowMeHow.RemoveArrows();
        // Any of the three embassies lets the guide continue, not only buildingId, so opening a
        // different embassy's menu still gets the upgrade arrow.
        if (UITownBuildingMenu.selectedBuilding.buildingId != (int)BuildingName.Embassy_Desertians &&
            UITownBuildingMenu.selectedBuilding.buildingId != (int)BuildingName.Embassy_Dwarves &&
            UITownBuildingMenu.selectedBuilding.buildingId != (int)BuildingName.Embassy_Elves)
            yield break;
        if (!PlayerTownStructure.thisStatic.buildingMenu.upgradeButton.gameObject.activeSelf)
            yield break;
        ProjectSettingsDbShowMeHow.PointAt(PlayerTownStructure.thisStatic.buildingMenu.upgradeButton.gameObject, ProjectSettingsDbTutorial.TooltipArrowDirection.down, true);
        while (true)
        {
            if (false == PlayerTownStructure.thisStatic.buildingMenu.gameObject.activeSelf)
            {
                ProjectSettingsDbShowMeHow.RemoveArrows();
                yield break;
            }
            if (windowsPanel.IsOpenForTooltips)
            {
                ProjectSettingsDbShowMeHow.RemoveArrows();
                if (PlayerTownStructure.thisStatic.buildingInfo.gameObject.activeSelf)
                    break;
                else
                    yield break;
            }
            yield return new WaitForEndOfFrame();
        }
        // Reached only after the first loop broke with the info window open, so it normally breaks
        // on its first check, before pointing at the window's upgrade button.
        while (true)
        {
            if (windowsPanel.IsOpenForTooltips)
            {
                ProjectSettingsDbShowMeHow.RemoveArrows();
                if (PlayerTownStructure.thisStatic.buildingInfo.gameObject.activeSelf)
                    break;
                else
                    yield break;
            }
            yield return new WaitForEndOfFrame();

        }
        // Ends the guide if the info window's upgrade button can't be found at its hierarchy path.
        if (null == ProjectSettingsDbShowMeHow.PointAt(ProjectSettingsDbShowMeHow.building_info_upgrade, ProjectSettingsDbTutorial.TooltipArrowDirection.right, true))
            yield break;
        
        // The arrow stays until the info window closes and is then cleared.
        while (windowsPanel.IsOpenForTooltips)
            yield return new WaitForEndOfFrame();
        ProjectSettingsDbShowMeHow.RemoveArrows();

    }
    


    /// <summary>
    /// Reads the spell unlocked by the tower's current grade from grades[grade - 1] and names it in
    /// the text box; e.g. tower grade 3 reads grades[2]. After the box closes it stores the tower
    /// grade in PlayerPrefs. Grade 0 would index -1 and throw, and a missing unlockSpell throws on
    /// .Value.
    /// </summary>
    public static IEnumerator GotSpellsForSpelltowerUpgrade() 
    {

        if (null == PlayerTownStructure.thisStatic)
            yield break;

        if (PlayerTownStructure.IsTutorial == true)
        {
            yield break;
        }


        {
            var spellTowerId = (int)BuildingName.SpellTower;
            var spellTowerSlot = UserModel.Instance.GetBuildingWithId(spellTowerId);
            var spellTowerModel = BuildingModel.GetById(spellTowerId);
            
            UITownCamera.thisStatic.inputEnabled = false;
            var spellTowerGrade = spellTowerModel.grades[spellTowerSlot.grade - 1];
            var spellId = spellTowerGrade.unlockSpell.Value;
            // The id is cast to SpellName and its name upper-cased into SPELL_CAPTION_<NAME>. An
            // id with no matching enum member turns into its number, and that key is what gets
            // looked up.
            var spell_name = ((SpellName) spellId).ToString().ToUpper();
            var key_spell_caption = string.Format("SPELL_CAPTION_{0}", spell_name);
            var text_spell_caption = Localization.Get(key_spell_caption);
            var key_tooltip = "SMH_GOT_SPELLS_FOR_SPELLTOWER_GRADE";
            var text_tooltip = string.Format(Localization.Get(key_tooltip), text_spell_caption);
           

            PlayerTownStructure.thisStatic.showMeHow.text.text = text_tooltip;
            PlayerTownStructure.thisStatic.showMeHow.SetPlainText(ProjectSettingsDbTutorial.TooltipMentor.female, ProjectSettingsDbTutorial.TooltipMentorPosition.left, -120f);
            while (PlayerTownStructure.thisStatic.showMeHow.gameObject.activeSelf)
                yield return new WaitForEndOfFrame();
            UITownCamera.thisStatic.inputEnabled = true;
           
            // Saved only after the box has been dismissed, so a coroutine stopped earlier leaves
            // the grade unrecorded.
            PlayerPrefs.SetInt("Spelltower last checked level", spellTowerSlot.grade);
            PlayerPrefs.Save();
        }
    }


	
    /// <summary>
    /// Shows the social reward box with 100 as the amount and the matching network's text, waiting
    /// until it closes. Any other SocialType value shows nothing.
    /// </summary>
    public static IEnumerator GotCrystalsForSocials(SocialType socialType)
    {
        if (null == PlayerTownStructure.thisStatic)
            yield break;

        if (socialType == SocialType.FB)
        {
            PlayerTownStructure.thisStatic.showMeHow.SetSocialReward(Localization.Get("SMH_FACEBOOK_CONNECTED_REWARD"), 100);
            while (PlayerTownStructure.thisStatic.showMeHow.gameObject.activeSelf)
                yield return new WaitForEndOfFrame();
        }
        else if (socialType == SocialType.Twitter)
        {
            PlayerTownStructure.thisStatic.showMeHow.SetSocialReward(Localization.Get("SMH_TWITTER_CONNECTED_REWARD"), 100);
            while (PlayerTownStructure.thisStatic.showMeHow.gameObject.activeSelf)
                yield return new WaitForEndOfFrame();
        }

    }

    /// <summary>
    /// Builds a message about the building already under construction or upgrade and offers, for
    /// crystals, to finish it. Nothing is awaited, so the coroutine ends as soon as the box is set
    /// up. The callback finishes beingUpgraded with the crystal amount computed here.
    /// </summary>
    public static IEnumerator UpgradeAtAnotherUpgrade(int wantToUpgradeId, BuildingSlot beingUpgraded)
    {
        if (null == PlayerTownStructure.thisStatic)
            yield break;

        // Grade 0 selects the building text, and any higher grade the upgrading text.
        var key_format = beingUpgraded.grade == 0 
            ? "SMH_ALREADY_BUILDING_SOMETHING" 
            : "SMH_ALREADY_UPGRADING_SOMETHING";
        
        var building_type = ProjectSettingsDbBuildings.GetTypeString(beingUpgraded.id);
        var key_caption = string.Format("BUILDING_CAPTION_{0}", building_type.ToUpper());
        // Replace must match the template's placeholders exactly as written. The level shown is
        // grade + 1, e.g. grade 2 shows 3.
        var text_caption = Localization.Get(key_format)
            .Replace("{BUILING_CAPTION}", Localization.Get(key_caption))
            .Replace("{BUILING_LEVEL}", (beingUpgraded.grade + 1).ToString());

        // The nullable difference is read with .Value, then cut down to whole seconds and minutes;
        // e.g. 150500 ms gives 150 s and then 2 minutes. The int cast applies to Value before the
        // division by 1000.
        var remainingMilliSeconds = beingUpgraded.upgradeEndTime - Server.Now;
        var remainingSeconds = (int) remainingMilliSeconds.Value / 1000;
        var remainingMinutes = remainingSeconds / 60;

        // The price is fixed now; the callback reuses it even if the player confirms later.
        var requiredCrystal = UITownBuildingMenuFinishUpgradeButton.GetRequiredCrystal(remainingMinutes);

        
        PlayerTownStructure.thisStatic.showMeHow.SetFinishUpgrade(
            text_caption, requiredCrystal, delegate() 
        { 
            UITownBuildingMenuFinishUpgradeButton.Finish(beingUpgraded.id, requiredCrystal); 
        });
    }

    /// <summary>
    /// Waits for town start, checked logs and no open window. It then shows the PvP text while an
    /// arrow stays on the siege button until the box closes. It records the current UTC day in
    /// PlayerPrefs and clears go_to_pvp_to_show.
    /// </summary>
    public static IEnumerator GoToPvp()
    {
        if (null == PlayerTownStructure.thisStatic)
            yield break;

        if (PlayerTownStructure.IsTutorial == true)
        {
            yield break;
        }

        while (!PlayerTownStructure.thisStatic.Started)
        {
            yield return new WaitForEndOfFrame();
        }
        while (!AttackLogChecker.thisStatic.logsChecked)
            yield return new WaitForEndOfFrame();
        var windowsPanel = UnityEngine.Object.FindObjectOfType<WindowsPanel>();
        while (windowsPanel.IsOpenForTooltips)
            yield return new WaitForEndOfFrame();
        UITownCamera.thisStatic.inputEnabled = false;


        PlayerTownStructure.thisStatic.showMeHow.text.text =
            string.Format(Localization.Get("SMH_GO_TO_PVP"));
        PlayerTownStructure.thisStatic.showMeHow.SetPlainText(ProjectSettingsDbTutorial.TooltipMentor.female, ProjectSettingsDbTutorial.TooltipMentorPosition.left, -220f);
        var arrow = ProjectSettingsDbShowMeHow.PointAt(ProjectSettingsDbShowMeHow.siege_button, ProjectSettingsDbTutorial.TooltipArrowDirection.right, false);
        while (PlayerTownStructure.thisStatic.showMeHow.gameObject.activeSelf)
            yield return new WaitForEndOfFrame();
        if (null != arrow) TweenFade(arrow.cachedGameObject);
        UITownCamera.thisStatic.inputEnabled = true;

        // Year and day of year together identify one UTC calendar day; day of year alone would
        // repeat every year.
        var dateTime = DateTime.UtcNow;
        PlayerPrefs.SetInt("Pvp year", dateTime.Year);
        PlayerPrefs.SetInt("Pvp day of year", dateTime.DayOfYear);
        PlayerPrefs.Save();

        ProjectSettingsDbShowMeHow.go_to_pvp_to_show = false;
    }


    /// <summary>
    /// Points a non-fading arrow at the building menu's finish-upgrade button. The arrow is removed
    /// when the button is clicked, when the button leaves the active hierarchy, or when the
    /// selected building's finishing animation starts playing.
    /// </summary>
    public static IEnumerator FinishUpgradeInquiry()
    {
        if (null == PlayerTownStructure.thisStatic)
            yield break;

        if (PlayerTownStructure.IsTutorial == true)
        {
            yield break;
        }


        ProjectSettingsDbShowMeHow.PointAt(PlayerTownStructure.thisStatic.buildingMenu.finishUpgradeButton.gameObject, ProjectSettingsDbTutorial.TooltipArrowDirection.down, false);
        // The final true makes this NGUI handler one-shot, so it is removed after the first click
        // and doesn't accumulate across calls.
        EventDelegate.Add(PlayerTownStructure.thisStatic.buildingMenu.finishUpgradeButton.imageButton.onClick, delegate ()
        {
            ProjectSettingsDbShowMeHow.RemoveArrows();
        }, true);

        // activeInHierarchy, unlike activeSelf, also turns false when a parent such as the
        // building menu is hidden.
        while (PlayerTownStructure.thisStatic.buildingMenu.finishUpgradeButton.gameObject.activeInHierarchy)
        {
            if (UITownBuildingMenu.selectedBuilding != null)
            {
                var building = UserModel.Instance.GetBuildingWithId(UITownBuildingMenu.selectedBuilding.buildingId);
                if (building.IsFinishingAnimationPlaying)
                    break;
            }

            yield return new WaitForEndOfFrame();
        }

        ProjectSettingsDbShowMeHow.RemoveArrows();
    }



    /// <summary>
    /// Turns off each arrow's tweeners before destroying it, because Destroy is deferred to the end
    /// of the frame. A fade that finished in that gap would otherwise run its callback and remove
    /// entries from arrows after this loop. The set is cleared at the end, so later PointAt calls
    /// start from empty.
    /// </summary>
    static void RemoveArrows()
	{
		foreach (var arrow in arrows)
		{
			if (null == arrow)
				continue;

			var tweeners = arrow.GetComponents<UITweener>();
			foreach (var tweener in tweeners)
				tweener.enabled = false;
			UnityEngine.Object.Destroy(arrow);
		}
		arrows.Clear();
	}
	/// <summary>
	/// Picks up after the castle map arrow. It waits for a building menu and goes on only if that
	/// menu is the castle's and shows an upgrade button. It points at that button, then at the info
	/// window's upgrade button, which it clears when that window closes. Closing the menu or
	/// opening another window ends it.
	/// </summary>
	static IEnumerator ShowMeHow_ToUpgradeCastle()
	{
        var windowsPanel = UnityEngine.Object.FindObjectOfType<WindowsPanel>();
		// No timeout: this keeps waiting until some building menu opens, however long that takes.
		while (!PlayerTownStructure.thisStatic.buildingMenu.gameObject.activeSelf)
			yield return new WaitForEndOfFrame();
		ProjectSettingsDbShowMeHow.RemoveArrows();
		if (UITownBuildingMenu.selectedBuilding.buildingId != (int)BuildingName.Castle)
			yield break;
		if (!PlayerTownStructure.thisStatic.buildingMenu.upgradeButton.gameObject.activeSelf)
			yield break;
		var arrow = ProjectSettingsDbShowMeHow.PointAt(PlayerTownStructure.thisStatic.buildingMenu.upgradeButton.gameObject, ProjectSettingsDbTutorial.TooltipArrowDirection.down, true);

		while (true)
		{
			if (false == PlayerTownStructure.thisStatic.buildingMenu.gameObject.activeSelf)
			{
				ProjectSettingsDbShowMeHow.RemoveArrows();
				yield break;
			}

			if (windowsPanel.IsOpenForTooltips)
			{
				ProjectSettingsDbShowMeHow.RemoveArrows();
				if (PlayerTownStructure.thisStatic.buildingInfo.gameObject.activeSelf)
					break;
				else
					yield break;
			}

			yield return new WaitForEndOfFrame();
		}

        ProjectSettingsDbShowMeHow.PointAt(building_info_upgrade, ProjectSettingsDbTutorial.TooltipArrowDirection.right, true);

		while (windowsPanel.IsOpenForTooltips) //waiting until currentWindow is closed
			yield return new WaitForEndOfFrame();

		ProjectSettingsDbShowMeHow.RemoveArrows();
	}

	/// <summary>
	/// Same flow as ShowMeHow_ToUpgradeCastle, but for the building with the given id. It stops if
	/// the player opens a different building's menu.
	/// </summary>
	static IEnumerator ShowMeHow_ToUpgradeBuilding(int buildingId)
	{
        var windowsPanel = UnityEngine.Object.FindObjectOfType<WindowsPanel>();
		while (!PlayerTownStructure.thisStatic.buildingMenu.gameObject.activeSelf)
			yield return new WaitForEndOfFrame();
		ProjectSettingsDbShowMeHow.RemoveArrows();
		// Compared against the menu's selected building, so the arrow only moves on when the
		// player opens the menu of the building the map arrow pointed at.
		if (buildingId != UITownBuildingMenu.selectedBuilding.buildingId)
			yield break;
		if (!PlayerTownStructure.thisStatic.buildingMenu.upgradeButton.gameObject.activeSelf)
			yield break;
		var arrow = ProjectSettingsDbShowMeHow.PointAt(PlayerTownStructure.thisStatic.buildingMenu.upgradeButton.gameObject, ProjectSettingsDbTutorial.TooltipArrowDirection.down, true);

		while (true)
		{
			if (false == PlayerTownStructure.thisStatic.buildingMenu.gameObject.activeSelf)
			{
				ProjectSettingsDbShowMeHow.RemoveArrows();
				yield break;
			}

			if (windowsPanel.IsOpenForTooltips)
			{
				ProjectSettingsDbShowMeHow.RemoveArrows();
				if (PlayerTownStructure.thisStatic.buildingInfo.gameObject.activeSelf)
					break;
				else
					yield break;
			}

			yield return new WaitForEndOfFrame();
		}

        ProjectSettingsDbShowMeHow.PointAt(building_info_upgrade, ProjectSettingsDbTutorial.TooltipArrowDirection.right, true);

		while (windowsPanel.IsOpenForTooltips) //waiting until currentWindow is closed
			yield return new WaitForEndOfFrame();

        ProjectSettingsDbShowMeHow.RemoveArrows();
	}
	
}
