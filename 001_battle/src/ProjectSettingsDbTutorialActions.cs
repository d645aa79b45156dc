/*
 * Runs the guided tutorial for the town and battle scenes as coroutines that check game state once
 * per frame, show forced tooltips, and wait for the player to do each requested action before
 * moving on. Static flags and the shared spellTargetGridPosition carry state between these
 * coroutines and any other code that reads or sets them. Town tracks wait for PlayerTownStructure
 * to exist and start and for open windows to close, lock camera input, then walk the player
 * through building (via BuildBuildings), collecting, hiring and garrison setup. Battle tracks scan
 * the entity engine by team number and marker components to decide when to move the camera or show
 * a tip. The spell steps form a chain: Track_BattleTutorial_1_UnitHealth publishes a target cell,
 * Show_BattleTutorial_1_DragSpellHand points at it, and Track_BattleTutorial_1_UseSpell clears it
 * once a cast lands within the spell radius.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using models.user.building;
using Rendering;
using battle.Common;
using Growth;
using battle.Pathfinding;
using models.content;
using models.user;
using battle.EntityEngine;
using battle.Components;

/// <summary>
/// All members are static, so every flag below keeps its value across scene loads until code here
/// or elsewhere resets it.
/// </summary>
public static class  ProjectSettingsDbTutorialActions
{
	/// <summary>
	/// Set and cleared inside one step of ShowGiVideo, because that coroutine has no yield before
	/// its final yield break.
	/// </summary>
	public static bool video_gi_is_being_shown;
	/// <summary>
	/// True from the start of ShowIntroVideo until the intro panel's fade-out tween finishes;
	/// Track_BattleTutorial_0_Intro polls it instead of waiting on the coroutine itself.
	/// </summary>
	public static bool video_intro_is_being_shown;
	/// <summary>
	/// Logical grid cell of the friendly unit picked as the heal target. A non-null value means a
	/// spell step is pending: UnitHealth sets it and then waits for null, DragSpellHand waits for
	/// it and follows it, and UseSpell sets it back to null after a cast within range.
	/// </summary>
	public static Vector2dInteger spellTargetGridPosition;
	/// <summary>
	/// Extra exit for the UseSpell loop. UseSpell resets it to false on entry, on each rejected
	/// cast and on exit, so setting it true elsewhere only ends the wait that is currently running.
	/// </summary>
	public static bool tutorialCast;
	/// <summary>
	/// Only read here, in Track_BattleTutorial_1_SpawnedUnit, where a true value suppresses the
	/// cannon-spell tip.
	/// </summary>
	public static bool free_spell_is_used;
	/// <summary>
	/// True while UseSpell is waiting for a cast. It is set to false only when a cast lands within
	/// the spell radius. If it is still true when the loop ends, the step's tooltip is shown again.
	/// </summary>
	public static bool spell_tutorial;
	/// <summary>
	/// True for as long as BuildBuildings runs, including its final wait for the building menu to
	/// close.
	/// </summary>
	public static bool buildingBuildings = false;
	
	/// <summary>
	/// Destroys the whole GameObject of every active TargetProxy in the scene. Called after each
	/// guided click, so proxies left from a finished step do not stay behind for the next one.
	/// </summary>
	public static void RemoveClickProxies()
	{
		var proxies = Object.FindObjectsOfType(typeof(TargetProxy)) as TargetProxy[];
		if(null != proxies)
			foreach(var proxy in proxies)
				Object.Destroy(proxy.gameObject);
	}

	/// <summary>
	/// Only one camera is changed. The battle camera takes priority, and the town camera is touched
	/// only when no battle camera instance exists.
	/// </summary>
	public static void SetCamerasInputMode(bool value)
	{
		if(null != UIBattleCamera.thisStatic)
			UIBattleCamera.thisStatic.inputEnabled = value;
		else
		if(null != UITownCamera.thisStatic)
			UITownCamera.thisStatic.inputEnabled = value;
	}
	
	/// <summary>
	/// Walks the player through building or upgrading each entry of ids to the matching target
	/// grade. The five arrays are read in parallel by index, so each must be at least as long as
	/// ids. For each entry it focuses the camera, skips the entry if the building is already past
	/// the target, asks the player to open the building, starts the upgrade if needed, and then
	/// waits for the upgrade to be finished. Callers yield on this coroutine and are resumed only
	/// after the building menu has closed.
	/// </summary>
	public static IEnumerator BuildBuildings(int[] ids, int[] grades, ProjectSettingsDbTutorial.TooltipType[] select_types, ProjectSettingsDbTutorial.TooltipType[] build_types, ProjectSettingsDbTutorial.TooltipType[] finish_types)
	{
#region *build all buildings*		
		buildingBuildings = true;
		// Example: ids {Farm, ArcherTower} with grades {1, 0}. The Farm entry is skipped only when
		// its slot grade is 2 or more, because the check is strictly greater than the target.
		for(var i = 0; i < ids.Length; ++i)
		{
			var id = ids[i];
			// click building
			var building = UITownMapBuildingStructure.buildings[id];
			// The camera moves before the skip check, so it focuses even on skipped buildings.
			// grades[i] must be a valid index into gradeCameraPositions.
			UITownCamera.thisStatic.Focus(0.3f, building.gradeCameraPositions[grades[i]], UITownCamera.thisStatic.CalculateFarZoom());
			// Fetched once per entry. The waits below poll this same object, so they see progress
			// only if the user model updates this instance in place.
			var slot = models.user.UserModel.Instance.GetBuildingWithId(id);
			if(slot.grade > grades[i])
				continue;
			TooltipSystem.thisStatic.tooltip.ShowForced(select_types[i], true); //"Click on"
			
			// Blocks until the player opens the building menu by tapping the highlighted building.
			while(!PlayerTownStructure.thisStatic.buildingMenu.gameObject.activeSelf)
				yield return new WaitForEndOfFrame();
			
			// The grade is checked again after the wait. If the building has meanwhile passed the
			// target, the menu is closed without any upgrade prompt.
			if(slot.grade > grades[i])
			{
				RemoveClickProxies();
				PlayerTownStructure.thisStatic.buildingMenu.UnselectBuilding();
				// RequireReceiver makes Unity log an error if no component on the building handles
				// OnClick. The simulated tap follows UnselectBuilding, as it does after a finished
				// upgrade.
				building.SendMessage("OnClick", SendMessageOptions.RequireReceiver);
			}
			else
			{
				// upgrade building
				if(!slot.IsUpgrading)
				{
					// The upgrade button is forced visible so that the button the tooltip points
					// at exists.
					PlayerTownStructure.thisStatic.buildingMenu.upgradeButton.gameObject.SetActive(true);
					TooltipSystem.thisStatic.tooltip.ShowForced(build_types[i], true); //"Click the build button"
					// Ends once the model reports that an upgrade is running, whatever started it.
					while(!slot.IsUpgrading)
						yield return new WaitForEndOfFrame();
				}

				// finish upgrade building
				PlayerTownStructure.thisStatic.buildingMenu.finishUpgradeButton.gameObject.SetActive(true);
				TooltipSystem.thisStatic.tooltip.ShowForced(finish_types[i], true); //"Click the vial"
				// Camera input stays off after this entry. Nothing in this method turns it back
				// on; the calling tracks decide when to do that.
				SetCamerasInputMode(false);
				// Ends once the upgrade is no longer reported as running, for example after the
				// finish button has been used.
				while(slot.IsUpgrading)
					yield return new WaitForEndOfFrame();
				RemoveClickProxies();
				PlayerTownStructure.thisStatic.buildingMenu.UnselectBuilding();
				building.SendMessage("OnClick", SendMessageOptions.RequireReceiver);
			}
		}
		#endregion
		
		// Waits for the menu opened by the last simulated tap to close before marking building as
		// done.
		while (PlayerTownStructure.thisStatic.buildingMenu.gameObject.activeSelf)
			yield return new WaitForEndOfFrame();
		
		buildingBuildings = false;


	}

	/// <summary>
	/// Looks for the non-nexus team 0 entity with the largest logical x and centres the battle
	/// camera's x on that cell. Because the search starts at (0,0), the zero cell is used when
	/// there are no such entities or none has x above 0. Example: team 0 units at x 3 and x 7 give
	/// cell x 7, and that entity's y is carried along. The transform is read without a null check,
	/// so every team 0 entity is assumed to have one.
	/// </summary>
	public static GridNode MoveCamera_Front()
	{
		var entities = Rendering.CuteTowers.thisStatic.battleEngine.Engine.entities;
		var enemyFrontPosition = Vector2dInteger.GetZero();
		foreach (var entity in entities)
		{
			var marker = (battle.Components.ComponentNexusMarker)entity.GetComponent(typeof(battle.Components.ComponentNexusMarker));
			if (marker != null)
				continue;

			var team = (battle.Components.ComponentTeam)entity.GetComponent(typeof(battle.Components.ComponentTeam));
			if (team == null || team.number != 0)
				continue;

			var transform = (battle.Components.ComponentTransform)entity.GetComponent(typeof(battle.Components.ComponentTransform));
			// The comparison is strict, so among entities that share the largest x, the first one
			// in engine order is kept.
			if (enemyFrontPosition.x < transform.Position.x)
				enemyFrontPosition = transform.Position;
		}

		// The logical cell is turned into a grid node. Only its real-world x is copied into the
		// camera, which is then clamped and has its pitch recomputed for the new position.
		var node = Rendering.CuteTowers.thisStatic.battleEngine.SearchGrid.GetByLogical(enemyFrontPosition);
		UIBattleCamera.thisStatic.desiredPosition.x = node.positionReal.x;
		UIBattleCamera.thisStatic.ClampDesiredPositionX();
		UIBattleCamera.thisStatic.UpdateDesiredRotationX();
		return node;
	}

	/// <summary>
	/// Mirror of MoveCamera_Front for team 1, keeping the smallest logical x instead. The
	/// int.MaxValue start lets any entity replace it. Example: team 1 units at x 20 and x 14 give
	/// cell x 14.
	/// </summary>
	public static GridNode MoveCamera_EnemyFront()
	{
		var entities = Rendering.CuteTowers.thisStatic.battleEngine.Engine.entities;
		var enemyFrontPosition = new Vector2dInteger(int.MaxValue, int.MaxValue);
		foreach (var entity in entities)
		{
			var marker = (battle.Components.ComponentNexusMarker)entity.GetComponent(typeof(battle.Components.ComponentNexusMarker));
			if (marker != null)
				continue;

			var team = (battle.Components.ComponentTeam)entity.GetComponent(typeof(battle.Components.ComponentTeam));
			if (team == null || team.number != 1)
				continue;

			var transform = (battle.Components.ComponentTransform)entity.GetComponent(typeof(battle.Components.ComponentTransform));
			if (enemyFrontPosition.x > transform.Position.x)
				enemyFrontPosition = transform.Position;
		}

		// As in MoveCamera_Front, only x is taken from the node, so the camera's height and depth
		// are left as they were.
		var node = Rendering.CuteTowers.thisStatic.battleEngine.SearchGrid.GetByLogical(enemyFrontPosition);
		UIBattleCamera.thisStatic.desiredPosition.x = node.positionReal.x;
		UIBattleCamera.thisStatic.ClampDesiredPositionX();
		UIBattleCamera.thisStatic.UpdateDesiredRotationX();
		return node;
	}

	/// <summary>
	/// Sets a fixed absolute pose with position (2, 13, 1), yaw −60° and pitch 60°. Unlike the
	/// other MoveCamera methods, it runs no clamp or rotation update.
	/// </summary>
	public static void MoveCamera_OurBaseClose()
	{
		UIBattleCamera.thisStatic.desiredPosition = new Vector3(2.00f, 13.00f, 1.00f);
		UIBattleCamera.thisStatic.desiredRotationY = Quaternion.Euler(0.00f, -60.00f, 0.00f);
		UIBattleCamera.thisStatic.desiredRotationX = Quaternion.Euler(60.00f, 0.00f, 0.00f);
	}

	/// <summary>
	/// Writes x and y far out at 1000 and passes them through ClampDesiredPositionX and
	/// ClampDesiredPositionY, so the final position depends on those methods. z is set to −8
	/// without clamping, and both rotations are then recomputed. MoveCamera_OurBase differs only in
	/// the sign of x.
	/// </summary>
	public static void MoveCamera_EnemyBase()
	{
		UIBattleCamera.thisStatic.desiredPosition.x = 1000f;
		UIBattleCamera.thisStatic.desiredPosition.y = 1000f;
		UIBattleCamera.thisStatic.desiredPosition.z = -8f;
		UIBattleCamera.thisStatic.ClampDesiredPositionX();
		UIBattleCamera.thisStatic.ClampDesiredPositionY();
		UIBattleCamera.thisStatic.UpdateDesiredRotationY();
		UIBattleCamera.thisStatic.UpdateDesiredRotationX();
	}
	
	/// <summary>
	/// Same as MoveCamera_EnemyBase except that x starts at −1000. ShowIntroVideo uses it, together
	/// with SetToDesired, to open the battle on this side.
	/// </summary>
	public static void MoveCamera_OurBase()
	{
		UIBattleCamera.thisStatic.desiredPosition.x = -1000f;
		UIBattleCamera.thisStatic.desiredPosition.y = 1000f;
		UIBattleCamera.thisStatic.desiredPosition.z = -8f;
		UIBattleCamera.thisStatic.ClampDesiredPositionX();
		UIBattleCamera.thisStatic.ClampDesiredPositionY();
		UIBattleCamera.thisStatic.UpdateDesiredRotationY();
		UIBattleCamera.thisStatic.UpdateDesiredRotationX();
	}

	/// <summary>
	/// Turns off the UIScrollView on the units scroll so the list cannot be scrolled during hiring
	/// prompts. It does nothing if the component is missing, and nothing here turns it back on.
	/// </summary>
	public static void BlockUnitsMenu()
	{
		UIScrollView scroll = PlayerTownStructure.thisStatic.unitSquareMenu.unitsScroll.GetComponent<UIScrollView>();
		if(null == scroll)
		   return;
		scroll.enabled = false;
	}

	/// <summary>
	/// Mutes music, plays the fullscreen movie unless skipGIVideo is set, and then restores
	/// settings. The whole body runs on the first MoveNext because there is no yield before the
	/// final yield break.
	/// </summary>
	public static IEnumerator ShowGiVideo()
	{
		video_gi_is_being_shown = true;
		ProjectSettingsUser.musicOff = true;
		AudioSingleton.instance.music.mute = ProjectSettingsUser.musicOff;
		
		if(!ProjectSettingsUser.skipGIVideo)
			Handheld.PlayFullScreenMovie(string.Format("GI_log_270.mp4", Localization.language), Color.black, FullScreenMovieControlMode.CancelOnInput, FullScreenMovieScalingMode.AspectFit);
		// The "music" preference defaults to 1, so musicOff becomes true only when 0 has been
		// stored.
		ProjectSettingsUser.musicOff = PlayerPrefs.GetInt("music", 1) == 0;
		// Reset so that one request to skip applies to one call only.
		ProjectSettingsUser.skipGIVideo = false;
		video_gi_is_being_shown = false;
		yield break;
	}

	/// <summary>
	/// Freezes time and hides the game behind a full-screen NGUI overlay showing the "Intro" still,
	/// then plays the localized intro movie. After that it restores the cameras, waits for the
	/// lightmap library and the battle camera, and moves the camera to this side's base. It then
	/// lets 25 frames run at normal speed under the overlay, freezes time again and fades the
	/// overlay out over 2 seconds. The flag is cleared only when that fade finishes, after this
	/// coroutine has already ended.
	/// </summary>
	public static IEnumerator ShowIntroVideo()
	{
		video_intro_is_being_shown = true;
		// WaitForEndOfFrame does not depend on timeScale, so the frame waits below still advance
		// while time is frozen.
		Time.timeScale = 0.0f;
		
		ProjectSettingsUser.musicOff = true;
		AudioSingleton.instance.music.mute = ProjectSettingsUser.musicOff;
		// FindObjectOfType returns only active objects, so both cameras must be active on entry.
		// The same references are used later to switch them back on.
		UIBattleCamera uiBattleCamera = Object.FindObjectOfType(typeof(UIBattleCamera)) as UIBattleCamera;
		UICamera uiCamera = Object.FindObjectOfType(typeof(UICamera)) as UICamera;
		uiCamera.cachedCamera.enabled = false;
		uiBattleCamera.gameObject.SetActive(false);
		
		var windowsPanel = GameObject.FindObjectOfType(typeof(WindowsPanel)) as WindowsPanel;
		// The overlay is parented under the UICamera found above the WindowsPanel, so it is drawn
		// through the same NGUI hierarchy as the other windows.
		var root = NGUITools.FindInParents<UICamera>(windowsPanel.gameObject);
		
		var intro_panel_go = new GameObject("_dynamic instance: Intro panel");
		intro_panel_go.transform.parent = root.transform;
		intro_panel_go.transform.localPosition = Vector3.zero;
		intro_panel_go.transform.localRotation = Quaternion.identity;
		intro_panel_go.transform.localScale = Vector3.one;
		var intro_panel = intro_panel_go.AddComponent<UIPanel>();
		// A very high panel depth keeps the overlay above every other panel with a lower depth.
		intro_panel.depth = 1000000;
		
		var intro_texture_go = new GameObject("_dynamic instance: Intro texture");
		intro_texture_go.transform.parent = intro_panel_go.transform;
		intro_texture_go.transform.localPosition = Vector3.zero;
		intro_texture_go.transform.localRotation = Quaternion.identity;
		intro_texture_go.transform.localScale = Vector3.one;
		// The collider, sized by autoResizeBoxCollider, lets taps land on the overlay rather than
		// on the UI beneath it.
		intro_texture_go.AddComponent<BoxCollider>();
		var intro_texture = intro_texture_go.AddComponent<UITexture>();
		// Each side is anchored at relative 0 or 1 of the panel with zero offset, so the texture
		// stretches to fill the whole panel.
		intro_texture.leftAnchor.target = intro_panel_go.transform;
		intro_texture.leftAnchor.Set(0.0f, 0.0f);
		intro_texture.rightAnchor.target = intro_panel_go.transform;
		intro_texture.rightAnchor.Set(1.0f, 0.0f);
		intro_texture.bottomAnchor.target = intro_panel_go.transform;
		intro_texture.bottomAnchor.Set(0.0f, 0.0f);
		intro_texture.topAnchor.target = intro_panel_go.transform;
		intro_texture.topAnchor.Set(1.0f, 0.0f);
		intro_texture.ResetAnchors();
		intro_texture.autoResizeBoxCollider = true;
		// The layer is applied recursively so both the panel and the texture sit on the NGUI
		// layer.
		intro_panel_go.transform.SetLayerRecursivly(LayerMask.NameToLayer("NGUI"));
		
		var post_intro_texture = Resources.Load<Texture2D>("Intro");
		
		
		ProjectSettingsDbAnalytics.NewEvent_Pretutorial("video_intro_start");

		string introVideoLanguage;
		// Only Russian and English are passed through; any other language uses the English file.
		// Example: Localization.language "German" plays "intro_English.mp4".
		if (SystemLanguage.Russian.ToString() == Localization.language)
			introVideoLanguage = Localization.language;
		else if (SystemLanguage.English.ToString() == Localization.language)
			introVideoLanguage = Localization.language;
		else
			introVideoLanguage = SystemLanguage.English.ToString();

		// The still is assigned before the movie, so it is what the overlay shows once playback
		// returns.
		intro_texture.mainTexture = post_intro_texture;
		Handheld.PlayFullScreenMovie(string.Format("intro_{0}.mp4", introVideoLanguage), Color.black, FullScreenMovieControlMode.CancelOnInput, FullScreenMovieScalingMode.AspectFit);
		ProjectSettingsDbAnalytics.NewEvent_Pretutorial("video_intro_finish");
		
		// The cameras are switched back on while the overlay still covers the screen.
		uiCamera.cachedCamera.enabled = true;
		uiBattleCamera.gameObject.SetActive(true);
		
		// Waits for the lightmap library instance to exist before calling Set(2) on it.
		while (null == ProjectSettingsLibraryLightmaps.thisStatic)
			yield return new WaitForEndOfFrame();
		
		ProjectSettingsLibraryLightmaps.thisStatic.Set(2);
		
		while(null == UIBattleCamera.thisStatic)
			yield return new WaitForEndOfFrame();
		
		MoveCamera_OurBase();
		// Applies the pose that MoveCamera_OurBase wrote into the desired fields.
		UIBattleCamera.thisStatic.SetToDesired();
		
		ProjectSettingsUser.musicOff = PlayerPrefs.GetInt("music", 1) == 0;
		Time.timeScale = 1.0f;
		// 25 frames at normal speed let the scene update under the still before time is frozen
		// again. Time stays frozen during the fade until Track_BattleTutorial_0_Intro sets
		// timeScale back to 1.
		for (int i = 0; i < 25; ++i)
			yield return new WaitForEndOfFrame();
		Time.timeScale = 0.0f;
		var tweenAlpha = TweenAlpha.Begin(intro_panel_go, 2.0f, 0.0f);
		// The callback destroys the overlay and clears the flag. Callers must poll
		// video_intro_is_being_shown, because this coroutine returns right after starting the
		// tween.
		EventDelegate.Add(tweenAlpha.onFinished, delegate() 
		                                     {
		                      					 Object.Destroy(intro_panel_go);
												 video_intro_is_being_shown = false;
											 });
	}


	/// <summary>
	/// Checks whether slot unit_index holds unit type id. Without a squad it reads the saved
	/// defense wave wave_index, and it is true only when that wave exists, has a units array long
	/// enough to contain unit_index, and the entry equals id. Example: wave 0 units {Warrior,
	/// Archer} checked at index 2 gives false, because a length of 2 is less than 3. With a squad
	/// it reads the live squad.unitList instead and ignores wave_index.
	/// </summary>
	static bool CheckIfUnitIsHired(int wave_index, int unit_index, int id, GarrisonSquad squad = null)
	{
		if(null == squad)
		{
			if(models.user.UserModel.Instance.defense.waves.Count <= wave_index)
				return false;
			var wave = models.user.UserModel.Instance.defense.waves[wave_index];
			return null != wave.units && wave.units.Length >= unit_index+1 && id == wave.units[unit_index];
		}
		else
		{
			if(squad.unitList.Count <= unit_index)
				return false;
			return id == squad.unitList[unit_index].unitID;
		}
		
	}
	
	/// <summary>
	/// Builds a hand-cursor UITexture from the "hand_Cursor" resource at depth 20 under parent,
	/// with the pivot deciding which point of the image sits at localPosition. Its size is the
	/// texture size times size_scale, rounded. Example: a 200×160 texture at 0.5 gives 100×80. The
	/// caller sets the layer.
	/// </summary>
	static UITexture InstantiateHandCursor(UIWidget.Pivot pivot, Transform parent, Vector3 localPosition, float size_scale)
	{
		// instantiate cursor
		var hand_go = new GameObject("_ dynamic instance: Hand cursor");
		var hand = hand_go.AddComponent<UITexture>();
		hand.pivot = pivot;
		hand.mainTexture = Resources.Load<Texture2D>("hand_Cursor");
		hand.shader = Shader.Find("Unlit/Transparent Colored");
		hand.depth = 20;
		var hand_transform = hand_go.transform;
		hand_transform.parent = parent.transform;
		hand_transform.localPosition = localPosition;
		hand_transform.localRotation = Quaternion.identity;
		hand_transform.localScale = Vector3.one;
		// scale
		hand.SetDimensions
		(
			Mathf.RoundToInt(hand.mainTexture.width * size_scale),
			Mathf.RoundToInt(hand.mainTexture.height * size_scale)
		);
		return hand;
	}
	
	/// <summary>
	/// Opens battle 0. It freezes time, locks the camera, hides both panels, plays the intro video
	/// and waits for it, then logs the tutorial start. Next it waits for the battle and for any
	/// tooltip window to close and resumes time. Once the team 1 count first drops, it fades the
	/// panels in, unlocks the camera and greets the player unless the game has already ended.
	/// </summary>
	public static IEnumerator Track_BattleTutorial_0_Intro()
	{
		Time.timeScale = 0.0f;
		
		SetCamerasInputMode(false);
		// GameObject.Find returns only active objects, so both panels must be active on entry. The
		// references are kept because they are reactivated after being hidden.
		GameObject battlePanel = GameObject.Find("Battle panel");
		GameObject hudPanel = GameObject.Find("HUD panel");
		battlePanel.SetActive(false);
		hudPanel.SetActive(false);
		
		CoroutineHandler.StartCoroutine_Static(ShowIntroVideo());
		while (video_intro_is_being_shown)
			yield return new WaitForEndOfFrame();
		
		ProjectSettingsDbAnalytics.tutorialEventPlace = "battle_0";
		ProjectSettingsDbAnalytics.NewEvent_Tutorial(ProjectSettingsDbAnalytics.tutorialEventPlace + "_start");		
		
		var windowsPanel = GameObject.FindObjectOfType(typeof(WindowsPanel)) as WindowsPanel;
		while (null == CuteTowers.thisStatic)
			yield return new WaitForEndOfFrame();
		while (windowsPanel.IsOpenForTooltips)
			yield return new WaitForEndOfFrame();
		
		Time.timeScale = 1.0f;
		
		// Counts team 1 entities, nexus included, once per frame and keeps looping while the count
		// does not fall. Example: counts 0, 3, 5, 5, 4 end the loop on the frame that reads 4. If
		// the count never drops, the loop never ends.
		int new_count = 0;
		int previous_count = 0;
		do
		{
			previous_count = new_count;
			new_count = 0;
			foreach(Entity entity in CuteTowers.thisStatic.battleEngine.Engine.entities)
			{
				ComponentTeam team = (ComponentTeam)entity.GetComponent(typeof(ComponentTeam));
				if(null == team || team.number != 1)
				   continue;
				new_count+=1;
			}
			yield return new WaitForEndOfFrame();
		} while(new_count >= previous_count);

		
		// Begin starts from the current alpha, so from is forced to 0 to fade each panel in from
		// transparent over 2 seconds.
		TweenAlpha tweenAlpha_battlePanel = TweenAlpha.Begin(battlePanel, 2.0f, 1.0f);
		tweenAlpha_battlePanel.from = 0.0f;
		battlePanel.SetActive(true);
		
		TweenAlpha tweenAlpha_hudPanel = TweenAlpha.Begin(hudPanel, 2.0f, 1.0f);
		tweenAlpha_hudPanel.from = 0.0f;
		hudPanel.SetActive(true);
		

		SetCamerasInputMode(true);
		
		// Tips are skipped once a winner is decided so they do not appear over the end screen; the
		// other battle tracks use the same check.
		if (!CuteTowers.thisStatic.battleEngine.SystemCheckWinner.IsGameEnded)
			TooltipSystem.thisStatic.tooltip.ShowForced(ProjectSettingsDbTutorial.TooltipType.battle_0_hello_mentor_battle, true);
	}

	
	/// <summary>
	/// Waits until the player's energy reaches 5 and then points out that morale is available.
	/// </summary>
	public static IEnumerator Track_BattleTutorial_0_EnoughMorale()
	{
		while (CuteTowers.thisStatic.systemPlayer.energy < 5.00f)
			yield return new WaitForEndOfFrame();
		if (!CuteTowers.thisStatic.battleEngine.SystemCheckWinner.IsGameEnded)
			TooltipSystem.thisStatic.tooltip.ShowForced(ProjectSettingsDbTutorial.TooltipType.battle_0_show_morale_elapsed, true);
	}

	/// <summary>
	/// Shows a looping hand that swipes from the right quarter of the screen to the left quarter,
	/// and shows it only while some friendly entity is at or beyond the screen's right edge. The
	/// loop never exits on its own.
	/// </summary>
	public static IEnumerator Track_BattleTutorial_0_ScrollHand()
	{
		// Snapshot taken once: entities spawned later are not tracked, but the stored components
		// are read live, so their positions stay current.
		var transforms = new List<ComponentTransform>();
		foreach(Entity entity in CuteTowers.thisStatic.battleEngine.Engine.entities)
		{
			var team = (ComponentTeam)entity.GetComponent(typeof(ComponentTeam));
			if(null == team || team.number != 0)
				continue;
			var transform = (ComponentTransform)entity.GetComponent(typeof(ComponentTransform));
			transforms.Add(transform);
		}
		
		// The parent widget is anchored to all four sides of the HUD panel with zero offset so it
		// spans the panel. The hand starts at +Screen.width/4 and tweens to −Screen.width/4.
		var hud_panel_transform = GameObject.Find("HUD panel").transform;

		// instantiate parent
		var hand_parent = new GameObject("_ dynamic instance: hand parent");
		hand_parent.transform.parent = hud_panel_transform;
		hand_parent.transform.localPosition = Vector3.zero;
		var hand_parent_widget = hand_parent.AddComponent<UIWidget>();
		hand_parent_widget.leftAnchor.target = hud_panel_transform;
		hand_parent_widget.leftAnchor.Set(0.0f, 0.0f);
		hand_parent_widget.rightAnchor.target = hud_panel_transform;
		hand_parent_widget.rightAnchor.Set(1.0f, 0.0f);
		hand_parent_widget.bottomAnchor.target = hud_panel_transform;
		hand_parent_widget.bottomAnchor.Set(0.0f, 0.0f);
		hand_parent_widget.topAnchor.target = hud_panel_transform;
		hand_parent_widget.topAnchor.Set(1.0f, 0.0f);

	
		// instantiate cursor
		var hand = InstantiateHandCursor(UIWidget.Pivot.Center, hand_parent_widget.cachedTransform, new Vector3(Screen.width / 4, 0.0f, 0.0f), 0.5f);
		
		// set layer to NGUI
		hand_parent.transform.SetLayerRecursivly(LayerMask.NameToLayer("NGUI"));
		
		
		// create Tween animations
		var targetPosition = new Vector3(-Screen.width / 4, 0.0f, 0.0f);
		// The motion holds at the start for the first 40% of each 2-second loop, moves between 40%
		// and 60%, and holds at the end for the rest.
		var tween_position = TweenPosition.Begin(hand.cachedGameObject, 2.0f, targetPosition);
		
		// The group number is the absolute hash of a fixed string, which keeps it non-negative.
		// The alpha tween copies the same number so both tweens share one group.
		tween_position.tweenGroup = Mathf.Abs("Move camera hand cursor".GetHashCode());
		// Ignoring timeScale keeps the hand animating while the game is paused or slowed.
		tween_position.ignoreTimeScale = true;
		tween_position.style = UITweener.Style.Loop;
		
		tween_position.animationCurve = new AnimationCurve
		(
			new Keyframe(0.0f, 0.0f),
			new Keyframe(0.4f, 0.0f),
			new Keyframe(0.6f, 1.0f),
			new Keyframe(1.0f, 1.0f)
		);
		
		
		// Alpha fades in over the first 30% of each loop, stays at 1 until 70%, and fades out by
		// the end, so the jump back to the start is not visible.
		var tween_alpha = TweenAlpha.Begin(hand.cachedGameObject, 2.0f, 1.0f);
		tween_alpha.from = 0.0f;
		
		tween_alpha.tweenGroup = tween_position.tweenGroup;
		tween_alpha.ignoreTimeScale = true;
		tween_alpha.style = UITweener.Style.Loop;
		tween_alpha.animationCurve = new AnimationCurve
		(
			new Keyframe(0.0f, 0.0f),
			new Keyframe(0.3f, 1.0f),
			new Keyframe(0.7f, 1.0f),
			new Keyframe(1.0f, 0.0f)
		);

		// track cell position and hide hand when nobody is on the right
		var battleCamera = UIBattleCamera.thisStatic.cachedCamera;
		while(true)
		{
			// Casts a ray through the middle of the right screen edge and uses the hit point. If
			// nothing is hit, it falls back to the point 20 units in front of the camera.
			Ray ray = battleCamera.ScreenPointToRay(new Vector2(Screen.width, Screen.height / 2));
			
			Vector3 right;
			RaycastHit hit;	
			if (Physics.Raycast(ray, out hit))
				right = hit.point;
			else
				right = battleCamera.ScreenToWorldPoint(new Vector3(Screen.width, Screen.height / 2, 20));
			
			// Turns the world x into a cell index. Example: right.x 12.4, zero point x 2.0 and
			// cellRadius 0.5 give 20.8, which rounds to cell 21. The hand shows if any tracked
			// entity has x of at least 21.
			float relative_x = right.x - CuteTowers.thisStatic.searchGridZeroPoint.x;
			int cell_position_x = Mathf.RoundToInt(relative_x / SearchGrid.cellRadius);
			bool someone_on_right = false;
			foreach(var transform in transforms)
				if(transform.Position.x >= cell_position_x)
				{
					someone_on_right = true;
					break;
				}
			
			// toggle gameobject
			hand.cachedGameObject.SetActive(someone_on_right);
			
			// reset animations
			if(!someone_on_right)
			{
				// Rewinding both tweens to 0 while hidden makes the swipe start from the beginning
				// when the hand reappears.
				tween_position.tweenFactor = 0.0f;
				tween_alpha.tweenFactor = 0.0f;
			}

			// wait
			yield return new WaitForEndOfFrame();
		}
	}
	
	/// <summary>
	/// Finds the team 1 entity with a nexus marker and waits until its health drops below max. It
	/// then moves the camera to the enemy base and shows the base-health tip unless the game has
	/// ended. If there is no such entity, enemyNexusHealth stays null.
	/// </summary>
	public static IEnumerator Track_BattleTutorial_0_EnemyBaseDamaged()
	{
		ComponentHealth enemyNexusHealth = null;
		
		foreach(Entity entity in CuteTowers.thisStatic.battleEngine.Engine.entities)
		{
			var nexusMarker = (ComponentNexusMarker)entity.GetComponent(typeof(ComponentNexusMarker));
			if(null == nexusMarker)
				continue;
			
			var team = (ComponentTeam)entity.GetComponent(typeof(ComponentTeam));
			if(null == team || team.number != 1)
				continue;

			enemyNexusHealth = (ComponentHealth)entity.GetComponent(typeof(ComponentHealth));
			break;
		}
		
		while (enemyNexusHealth.Current >= enemyNexusHealth.max)
			yield return new WaitForEndOfFrame();
		
		MoveCamera_EnemyBase();
		if (!CuteTowers.thisStatic.battleEngine.SystemCheckWinner.IsGameEnded)
			TooltipSystem.thisStatic.tooltip.ShowForced(ProjectSettingsDbTutorial.TooltipType.battle_0_show_enemy_base_health, true);
	}
	
	/// <summary>
	/// Town tutorial 1. It waits for the town, locks the camera and shows two intro tooltips once
	/// each. It then builds the Farm, Mage Tower and Spell Tower to grade 0 and shows the spell
	/// tower window once. Finally it blocks the units scroll, makes sure a warrior and a mage are
	/// selected for battle, and prompts the campaign button.
	/// </summary>
	public static IEnumerator Track_TownTutorial_1()
	{
		var windowsPanel = GameObject.FindObjectOfType(typeof(WindowsPanel)) as WindowsPanel;
		// Each town track first waits for the town instance, then for its Started flag, and then
		// for any open tooltip window to close, in that order.
		while (null == PlayerTownStructure.thisStatic)
			yield return new WaitForEndOfFrame();
		while (!PlayerTownStructure.thisStatic.Started)
			yield return new WaitForEndOfFrame();
		while (windowsPanel.IsOpenForTooltips)
			yield return new WaitForEndOfFrame();
		
		// block town camera
		SetCamerasInputMode(false);
		
		// The wait ends once TooltipSystem reports the tooltip as shown, so a tooltip already
		// recorded from an earlier session does not hold the track.
		UnityExtensions.ShowIfWasNot(ProjectSettingsDbTutorial.TooltipType.town_0_bye_mentor_battle);
		while (!TooltipSystem.WasTooltipShown(ProjectSettingsDbTutorial.TooltipType.town_0_bye_mentor_battle))
			yield return new WaitForEndOfFrame();

		UnityExtensions.ShowIfWasNot(ProjectSettingsDbTutorial.TooltipType.town_0_hello_mentor_town);
		while (!TooltipSystem.WasTooltipShown(ProjectSettingsDbTutorial.TooltipType.town_0_hello_mentor_town))
			yield return new WaitForEndOfFrame();
		
		{
			// build minimal economic
			int[] ids = { (int)UITownMapBuildingStructure.Ids.Farm, (int)UITownMapBuildingStructure.Ids.MageTower, (int)UITownMapBuildingStructure.Ids.SpellTower };
			int[] grades = new int[] { 0, 0, 0 };
			ProjectSettingsDbTutorial.TooltipType[] select_types =
			{
				ProjectSettingsDbTutorial.TooltipType.town_0_wait_click_farm,
				ProjectSettingsDbTutorial.TooltipType.town_0_wait_click_mages,
				ProjectSettingsDbTutorial.TooltipType.town_0_wait_click_spelltower,
			};
			ProjectSettingsDbTutorial.TooltipType[] build_types =
			{
				ProjectSettingsDbTutorial.TooltipType.town_0_wait_click_farm_menu_build,
				ProjectSettingsDbTutorial.TooltipType.town_0_wait_click_mages_menu_build,
				ProjectSettingsDbTutorial.TooltipType.town_0_wait_click_spelltower_menu_build,
			};
			ProjectSettingsDbTutorial.TooltipType[] finish_types =
			{
				ProjectSettingsDbTutorial.TooltipType.town_0_wait_click_farm_finish,
				ProjectSettingsDbTutorial.TooltipType.town_0_wait_click_mages_finish,
				ProjectSettingsDbTutorial.TooltipType.town_0_wait_click_spelltower_finish,
			};
			// Yielding the Coroutine returned by StartCoroutine_Static suspends this track until
			// BuildBuildings finishes.
			yield return CoroutineHandler.StartCoroutine_Static(BuildBuildings(ids, grades, select_types, build_types, finish_types));
			
			if(!TooltipSystem.WasTooltipShown(ProjectSettingsDbTutorial.TooltipType.town_0_show_spelltower_healing))
			{
				// show spell tower tooltip
				yield return new WaitForSeconds(0.3f);
				windowsPanel.Activate(PlayerTownStructure.thisStatic.spellsWindow);
				TooltipSystem.thisStatic.tooltip.ShowForced(ProjectSettingsDbTutorial.TooltipType.town_0_show_spelltower_healing, true);
				
				while (!TooltipSystem.WasTooltipShown(ProjectSettingsDbTutorial.TooltipType.town_0_show_spelltower_healing))
					yield return new WaitForEndOfFrame();
				
				// If the window is still open after the tip, the player is asked to close it, and
				// the track waits until it is closed.
				if(windowsPanel.IsOpenForTooltips)
				{
					TooltipSystem.thisStatic.tooltip.ShowForced(ProjectSettingsDbTutorial.TooltipType.town_0_wait_spelltower_healing_close, true);
					while (windowsPanel.IsOpenForTooltips)
						yield return new WaitForEndOfFrame();
				}
				
				// Camera input is turned off again after the spell tower step.
				SetCamerasInputMode(false);
			}
				
			// block units menu
			BlockUnitsMenu();
			
			// Both states are read once here. The loops below re-read them each frame, and the
			// prompts for units that are already selected are skipped.
			var warrior_selected = PlayerTownStructure.thisStatic.IsUnitSelectedForBattle((int)models.content.UnitModel.TypeId.Warrior);
			var mage_selected = PlayerTownStructure.thisStatic.IsUnitSelectedForBattle((int)models.content.UnitModel.TypeId.Mage);
			if(!warrior_selected || !mage_selected)
			{
				// "To hire units click on the bulding below"
				TooltipSystem.thisStatic.tooltip.ShowForced(ProjectSettingsDbTutorial.TooltipType.town_0_wait_click_square, true);
				// Hiring prompts start only after the player opens the unit square menu.
				while(!PlayerTownStructure.thisStatic.unitSquareMenu.gameObject.activeSelf)
					yield return new WaitForEndOfFrame();
				
				if(!warrior_selected)
				{
					TooltipSystem.thisStatic.tooltip.ShowForced(ProjectSettingsDbTutorial.TooltipType.town_0_wait_click_hire_warrior, true);
					while(!warrior_selected)
					{
						yield return new WaitForEndOfFrame();
						warrior_selected = PlayerTownStructure.thisStatic.IsUnitSelectedForBattle((int)UnitModel.TypeId.Warrior);
					}
				}
			
				if(!mage_selected)
				{
				 	TooltipSystem.thisStatic.tooltip.ShowForced(ProjectSettingsDbTutorial.TooltipType.town_0_wait_click_hire_mage, true);
					while(!mage_selected)
					{
						yield return new WaitForEndOfFrame();
						mage_selected = PlayerTownStructure.thisStatic.IsUnitSelectedForBattle((int)UnitModel.TypeId.Mage);
					}
				}
			}
			// Called on every path, including when both units were already selected.
			PlayerTownStructure.thisStatic.unitSquareMenu.Hide();
			
			// "To battle! Press battle button!"
			TooltipSystem.thisStatic.tooltip.ShowForced(ProjectSettingsDbTutorial.TooltipType.town_0_wait_click_campaign, true);
		}
	}
	
	/// <summary>
	/// Makes the spawn-more-troops button pulse, with alpha going from 0.65 up to 1 and back every
	/// 1.4 seconds of scaled time. The button is shown while energy is at least three quarters of
	/// the cap. Example: a cap of 20 gives a threshold of 15. While the button is shown, the track
	/// restarts idle unit animations and then skips 120 frames before checking again. The loop
	/// never exits on its own.
	/// </summary>
	public static IEnumerator Track_BattleTutorial_1_EnoughMorale()
	{
		while (null == CuteTowers.thisStatic || null == CuteTowers.thisStatic.systemPlayer)
			yield return new WaitForEndOfFrame();
		
		var tweenAlpha = TweenAlpha.Begin(CuteTowers.thisStatic.uiBattlePlayer.spawnMoreTroops.cachedGameObject, 1.4f, 1.0f);
		tweenAlpha.from = 0.65f;
		tweenAlpha.ignoreTimeScale = false;
		tweenAlpha.style = UITweener.Style.Loop;
		// The curve goes 0, 1, 0, so each loop rises to full alpha halfway through and returns to
		// the from value, with no jump at the wrap.
		tweenAlpha.animationCurve = new AnimationCurve(new Keyframe(0.0f, 0.0f), new Keyframe(0.5f, 1.0f),new Keyframe(1.0f, 0.0f));
		while (true)
		{
			if (CuteTowers.thisStatic.systemPlayer.energy >= CuteTowers.thisStatic.systemPlayer.energyCap * 3 / 4)
			{
				//"Press button to spawn more troops!
				CuteTowers.thisStatic.uiBattlePlayer.spawnMoreTroops.cachedGameObject.SetActive(true);

				// active all sleeped or selected units, because sometimes player not sees them
				foreach (UIBattleUnit unit in UIBattlePlayer.thisStatic.battleUnits)
				{
					// Units flagged StopAnimation are left alone.
					if (unit.StopAnimation)
						continue;

					foreach (TweenPosition unit_animation in unit.animations)
					{
						if (unit_animation.enabled)
							continue;
						// Only tweens that are currently disabled are rewound and restarted;
						// running ones keep their phase.
						unit_animation.ResetToBeginning();
						unit_animation.enabled = true;
					}
				}

				for (int i = 0; i < 120; ++i)
					yield return new WaitForEndOfFrame();
			} else
				CuteTowers.thisStatic.uiBattlePlayer.spawnMoreTroops.cachedGameObject.SetActive(false);
			yield return new WaitForEndOfFrame();
		}
	}

	/// <summary>
	/// Waits for the first frame on which energy is lower than on the previous frame, which is read
	/// as the player spending morale. The first comparison is against 0, so it always continues.
	/// After that it waits for spell cooldown index 5 to elapse, shows the cannon tip unless the
	/// free spell was used or the game has ended, and starts the heal-target track without waiting
	/// for it.
	/// </summary>
	public static IEnumerator Track_BattleTutorial_1_SpawnedUnit()
	{
		while (null == CuteTowers.thisStatic || null == CuteTowers.thisStatic.systemPlayer)
			yield return new WaitForEndOfFrame();

		var previous_morale = 0.0f;
		while (CuteTowers.thisStatic.systemPlayer.energy - previous_morale >= 0.0f)
		{
			previous_morale = CuteTowers.thisStatic.systemPlayer.energy;
			yield return new WaitForEndOfFrame();
		}

		// wait spell cooldown
		var spellCooldown = CuteTowers.thisStatic.battleEngine.SystemPlayer.spellCooldowns[5];
		while (!spellCooldown.GetElapsed())
		{
			yield return new WaitForEndOfFrame();
		}

		if (!free_spell_is_used && !CuteTowers.thisStatic.battleEngine.SystemCheckWinner.IsGameEnded)
			TooltipSystem.thisStatic.tooltip.ShowForced(ProjectSettingsDbTutorial.TooltipType.battle_1_say_about_spell_cannon, true);

		CoroutineHandler.StartCoroutine_Static(Track_BattleTutorial_1_UnitHealth());
	}

	/// <summary>
	/// Picks a heal target for the first spell in the spell tower's list. Each pass waits for that
	/// spell's cooldown and then looks for a non-nexus team 0 entity at a quarter of max health or
	/// less. Example: with max 100, a current of 25 qualifies and 26 does not. Once a target is
	/// found, the track publishes its cell, shows the heal tip and waits until UseSpell clears the
	/// target.
	/// </summary>
	public static IEnumerator Track_BattleTutorial_1_UnitHealth()
	{
		while (null == CuteTowers.thisStatic || null == CuteTowers.thisStatic.battleEngine || null == CuteTowers.thisStatic.battleEngine.Engine)
			yield return new WaitForEndOfFrame();
		
		int spellTowerId = (int) UITownMapBuildingStructure.Ids.SpellTower;
		BuildingSlot spelltowerSlot = UserModel.Instance.GetBuildingWithId(spellTowerId);
		// Spell ids from this list are used directly as indexes into spellCooldowns.
		int[] spellsOrdered = spelltowerSlot.GetAllSpells();
		// The bound of 1 means only spellsOrdered[0] is handled, so the list must hold at least
		// one spell.
		for (int n = 0; n < 1; n++)
		{
			int currentSpellNumber = spellsOrdered[n];
			Vector2dInteger spellPositionLocal = null;

			while (null == spellPositionLocal)
			{
				// wait spell cooldown
				while (!CuteTowers.thisStatic.systemPlayer.spellCooldowns[currentSpellNumber].GetElapsed())
				{
					yield return new WaitForEndOfFrame();
				}

				// Takes the first qualifying entity in engine order. Without a match, the outer
				// loop waits one frame and checks the cooldown again.
				foreach (Entity entity in CuteTowers.thisStatic.battleEngine.Engine.entities)
				{
					ComponentNexusMarker nexusMarker = (ComponentNexusMarker)entity.GetComponent(typeof(ComponentNexusMarker));
					if (nexusMarker != null)
						continue;

					ComponentTeam team= (ComponentTeam)entity.GetComponent(typeof(ComponentTeam));
					if(null == team || team.number != 0)
						continue;

					ComponentHealth health = (ComponentHealth)entity.GetComponent(typeof(ComponentHealth));
					if (health.Current <= health.max / 4)
					{
						ComponentTransform transform = (ComponentTransform)entity.GetComponent(typeof(ComponentTransform));
						spellPositionLocal = transform.Position;
						break;
					}
				}
				yield return new WaitForEndOfFrame();
			}

			spellTargetGridPosition = spellPositionLocal;

			if (!CuteTowers.thisStatic.battleEngine.SystemCheckWinner.IsGameEnded)
				TooltipSystem.thisStatic.tooltip.ShowForced(ProjectSettingsDbTutorial.TooltipType.battle_1_say_about_spell_heal, true);
			// Holds until UseSpell sets the target back to null after a cast within range.
			while(spellTargetGridPosition != null)
				yield return new WaitForEndOfFrame();
		}
	}
	
	/// <summary>
	/// Waits for one cast aimed at spellTargetGridPosition, shown by a 3D arrow over that cell. A
	/// FireSpell id is accepted only as a free-spell request, and any other id only as a regular
	/// request. A request of the wrong kind is cleared and the wait continues. A request of the
	/// right kind ends the loop whether it is in range or not, and only an in-range cast clears
	/// spell_tutorial. spellTargetGridPosition must be set before this is started.
	/// </summary>
	public static IEnumerator Track_BattleTutorial_1_UseSpell(int id, ProjectSettingsDbTutorial.TooltipType tooltip)
	{
		UISprite arrow = TooltipSystem.InstantiateArrow3d("_ dynamic instance: Cast spell arrow", CuteTowers.thisStatic.battleEngine.SearchGrid.GetByLogical(spellTargetGridPosition).positionReal.ToVector3());
		// The arrow is moved, with its children, onto the "cam2" layer.
		arrow.transform.SetLayerRecursivly(LayerMask.NameToLayer("cam2"));
		
		spell_tutorial = true;

		// Drag exclusivity is relaxed for the duration of the step and set back to true after the
		// loop.
		GesturesListeners.thisStatic.dragRecognizer.IsExclusive = false;
		// Pending requests from before this step are cleared, so only casts made from now on are
		// checked.
		CuteTowers.thisStatic.systemPlayer.requestedFreeSpell = false;
		CuteTowers.thisStatic.systemPlayer.requestedFreeSpellPosition = null;
		CuteTowers.thisStatic.systemPlayer.requestedSpellId = -1;
		CuteTowers.thisStatic.systemPlayer.requestedSpellPosition = null;

		tutorialCast = false;
		while (spell_tutorial)
		{
			// When the free spell was requested but this step expects a regular spell, every
			// request field is reset and the loop keeps waiting.
			if (CuteTowers.thisStatic.systemPlayer.requestedFreeSpell)
			{
				if (id != (int)models.content.SpellModel.TypeId.FireSpell)
				{
					CuteTowers.thisStatic.systemPlayer.requestedFreeSpell = false;
					CuteTowers.thisStatic.systemPlayer.requestedFreeSpellPosition = null;
					CuteTowers.thisStatic.systemPlayer.requestedSpellId = -1;
					CuteTowers.thisStatic.systemPlayer.requestedSpellPosition = null;
					tutorialCast = false;
					yield return new WaitForEndOfFrame();
					continue;
				}


				// The free-spell toggle is switched off whether or not the cast lands in range.
				UIToggle toggle = CuteTowers.thisStatic.uiBattlePlayer.freeSpell.GetComponent<UIToggle>();
				toggle.value = false;
				
				int dx = spellTargetGridPosition.x - CuteTowers.thisStatic.systemPlayer.requestedFreeSpellPosition.x;
				int dy = spellTargetGridPosition.y - CuteTowers.thisStatic.systemPlayer.requestedFreeSpellPosition.y;
				// Distance is the Euclidean distance in cells, rounded up. Example: target (10,4)
				// and cast (7,8) give dx 3 and dy −4, so sqrt(25) = 5. A radius of 5 accepts it
				// and a radius of 4 rejects it. Rounding up makes dx 1, dy 1 count as 2.
				int distance = (int)System.Math.Ceiling(System.Math.Sqrt(dx * dx + dy * dy));
				
				SpellModel spellModel = SpellModel.GetById(id);
				
				// On success the request fields are left as they are. On failure only the
				// free-spell request is cleared, and the loop still ends.
				if(distance <= spellModel.radius)
				{
					spell_tutorial = false;
				}
				else
				{
					CuteTowers.thisStatic.systemPlayer.requestedFreeSpell = false;
					CuteTowers.thisStatic.systemPlayer.requestedFreeSpellPosition = null;
				}
				break;
			}
			
			// expect regular spell cast
			if (CuteTowers.thisStatic.systemPlayer.requestedSpellId > 0)
			{
				// FireSpell is expected only through the free-spell slot, so a regular request
				// during a FireSpell step is discarded.
				if (id == (int)models.content.SpellModel.TypeId.FireSpell)
				{
					CuteTowers.thisStatic.systemPlayer.requestedFreeSpell = false;
					CuteTowers.thisStatic.systemPlayer.requestedFreeSpellPosition = null;
					CuteTowers.thisStatic.systemPlayer.requestedSpellId = -1;
					CuteTowers.thisStatic.systemPlayer.requestedSpellPosition = null;
					tutorialCast = false;
					yield return new WaitForEndOfFrame();
					continue;
				}

				// Every spell toggle is switched off before the range check.
				foreach (GameObject spell in CuteTowers.thisStatic.uiBattlePlayer.spells)
				{
					UIToggle toggle = spell.GetComponent<UIToggle>();
					toggle.value = false;
				}
				
				int dx = spellTargetGridPosition.x - CuteTowers.thisStatic.systemPlayer.requestedSpellPosition.x;
				int dy = spellTargetGridPosition.y - CuteTowers.thisStatic.systemPlayer.requestedSpellPosition.y;
				int distance = (int)System.Math.Ceiling(System.Math.Sqrt(dx * dx + dy * dy));
				
				SpellModel spellModel = SpellModel.GetById(id);
				
				if(distance <= spellModel.radius)
				{
					spell_tutorial = false;
				}
				else
				{
					// An out-of-range regular cast clears only the regular request and ends the
					// loop with spell_tutorial still true.
					CuteTowers.thisStatic.systemPlayer.requestedSpellId = -1;
					CuteTowers.thisStatic.systemPlayer.requestedSpellPosition = null;
				}
				break;
			}

			// Lets outside code end the wait without any cast request being seen here.
			if (tutorialCast)
				break;
			
			yield return new WaitForEndOfFrame();
		}
		tutorialCast = false;

		GesturesListeners.thisStatic.dragRecognizer.IsExclusive = true;
		Object.Destroy(arrow.cachedGameObject);
		// The TooltipFinisher is found before the tooltip is finished and is destroyed afterwards.
		var tf = Object.FindObjectOfType (typeof(TooltipFinisher)) as TooltipFinisher;
		TooltipSystem.thisStatic.tooltip.Finish();
		Object.Destroy(tf);

		// If the cast was not accepted, the step's tooltip is shown again. Otherwise the target is
		// cleared, which releases UnitHealth and DragSpellHand, and normal time and camera input
		// are restored.
		if (spell_tutorial)
		{
			TooltipSystem.thisStatic.tooltip.ShowForced(tooltip, true);
		} else
		{
			spellTargetGridPosition = null;
			Time.timeScale = 1.0f;
			SetCamerasInputMode(true);
		}
	}
	
	/// <summary>
	/// Shows a hand that starts at the named spell scroll and loops a drag toward the heal target's
	/// cell, and keeps that end point on the cell while the map moves. The parent widget stretches
	/// over the Battle panel. The hand is removed when spellTargetGridPosition returns to null.
	/// </summary>
	public static IEnumerator Show_BattleTutorial_1_DragSpellHand(string spell_scroll_name)
	{
		var battle_panel_transform = GameObject.Find("Battle panel").transform;
		var sip = battle_panel_transform.GetComponent<ScaleIfPhone>();
		
		// instantiate parent
		var hand_parent = new GameObject("_ dynamic instance: hand parent");
		hand_parent.transform.parent = battle_panel_transform;
		hand_parent.transform.localPosition = Vector3.zero;
		var hand_parent_widget = hand_parent.AddComponent<UIWidget>();
		hand_parent_widget.pivot = UIWidget.Pivot.BottomLeft;
		hand_parent_widget.leftAnchor.target = battle_panel_transform;
		hand_parent_widget.leftAnchor.Set(0.0f, 0.0f);
		hand_parent_widget.rightAnchor.target = battle_panel_transform;
		hand_parent_widget.rightAnchor.Set(1.0f, 0.0f);
		hand_parent_widget.bottomAnchor.target = battle_panel_transform;
		hand_parent_widget.bottomAnchor.Set(0.0f, 0.0f);
		hand_parent_widget.topAnchor.target = battle_panel_transform;
		hand_parent_widget.topAnchor.Set(1.0f, 0.0f);
		
		// get scroll position
		var spell_scroll = GameObject.Find(spell_scroll_name);
		
		// instantiate cursor
		var uiCamera = Object.FindObjectOfType(typeof(UICamera)) as UICamera;
		var root = GameObject.FindObjectOfType(typeof(UIRoot)) as UIRoot;
		// Screen pixels are scaled into the panel's units by multiplying by pixelSizeAdjustment
		// and dividing by the phone scale adjustment. Example: a screen point (300, 200) with 2
		// and 1 gives (600, 400).
		var hand = InstantiateHandCursor(UIWidget.Pivot.TopLeft, hand_parent.transform, (uiCamera.cachedCamera.WorldToScreenPoint(spell_scroll.transform.position) * root.pixelSizeAdjustment / sip.scaleAdjustment), 0.25f);
		
		// And track scene camera to keep hand cursor in right place while player draging map.
		// And track spellTargetGridPosition to hide hand when target already selected
		while(null == spellTargetGridPosition)
			yield return new WaitForEndOfFrame();
		
		var gridNode = CuteTowers.thisStatic.battleEngine.SearchGrid.GetByLogical(spellTargetGridPosition);
		var position_world = gridNode.positionReal.ToVector3();
		// The cast to Vector2 drops the depth that WorldToScreenPoint returns in z, so only x and
		// y are scaled.
		var position_screen = (Vector2)UIBattleCamera.thisStatic.cachedCamera.WorldToScreenPoint(position_world);
		position_screen = position_screen * root.pixelSizeAdjustment / sip.scaleAdjustment;
		
		// reposition hand by tween
		var tween_position = TweenPosition.Begin(hand.cachedGameObject, 4.0f, position_screen);
		tween_position.tweenGroup = Mathf.Abs("Cast spell hand cursor".GetHashCode());
		tween_position.ignoreTimeScale = true;
		tween_position.style = UITweener.Style.Loop;
		tween_position.animationCurve = new AnimationCurve
		(
			new Keyframe(0.0f, 0.0f),
			new Keyframe(0.2f, 0.0f),
			new Keyframe(0.8f, 1.0f),
			new Keyframe(1.0f, 1.0f)
		);
		
		// reset alpha to show hand slowly
		var tween_alpha = TweenAlpha.Begin(hand.cachedGameObject, 4.0f, 1.0f);
		tween_alpha.from = 0.0f;
		
		tween_alpha.tweenGroup = tween_position.tweenGroup;
		tween_alpha.ignoreTimeScale = true;
		tween_alpha.style = UITweener.Style.Loop;
		tween_alpha.animationCurve = new AnimationCurve
		(
			new Keyframe(0.0f, 0.0f),
			new Keyframe(0.05f, 1.0f),
			new Keyframe(0.95f, 1.0f),
			new Keyframe(1.0f, 0.0f)
		);
		
		// The end point is recomputed each frame from the same world position, so panning the
		// battle camera does not leave the hand pointing at the wrong place.
		while (null != spellTargetGridPosition)
		{
			tween_position.to = UIBattleCamera.thisStatic.cachedCamera.WorldToScreenPoint(position_world);
			tween_position.to = tween_position.to * root.pixelSizeAdjustment / sip.scaleAdjustment;
			yield return new WaitForEndOfFrame();
		}

		// Destroying the parent also removes the hand and its tweens.
		Object.Destroy(hand_parent_widget.cachedGameObject);
	}

	/// <summary>
	/// Town tutorial 2. It first guides resource collection, with gleams on each collectable
	/// building, until every gleamed resource has been taken. It then upgrades the Farm to grade 1
	/// and builds the Archer Tower, and waits for either grade to change if it is still at its
	/// target. Finally it blocks the units scroll, makes sure a warrior, a mage and an archer are
	/// selected, and prompts the campaign button.
	/// </summary>
	public static IEnumerator Track_TownTutorial_2()
	{
		// for camera stabilization!
		PlayerTownStructure.IsResourcesTutorial = true;

		var windowsPanel = GameObject.FindObjectOfType(typeof(WindowsPanel)) as WindowsPanel;
		while (null == PlayerTownStructure.thisStatic)
			yield return new WaitForEndOfFrame();
		while (!PlayerTownStructure.thisStatic.Started)
			yield return new WaitForEndOfFrame();
		while (windowsPanel.IsOpenForTooltips)
			yield return new WaitForEndOfFrame();
		
		// block town camera
		SetCamerasInputMode(false);
		
		PlayerTownStructure.thisStatic.UpdateResources();
		
		// wait to click to resource
		{
			var ids = new int[] { (int)UITownMapBuildingStructure.Ids.Farm, (int)UITownMapBuildingStructure.Ids.Sawmill, (int)UITownMapBuildingStructure.Ids.Quarry, (int)UITownMapBuildingStructure.Ids.GoldMine };
			var types = new ProjectSettingsDbTutorial.TooltipType[]
			{
				ProjectSettingsDbTutorial.TooltipType.town_1_wait_click_collect_farm,
				ProjectSettingsDbTutorial.TooltipType.town_1_wait_click_collect_sawmill,
				ProjectSettingsDbTutorial.TooltipType.town_1_wait_click_collect_quarry,
				ProjectSettingsDbTutorial.TooltipType.town_1_wait_click_collect_goldmine,
			};

			// Shows the general collect tip once, for the first building found that is
			// collectable, then waits for the tooltip to hide. Nothing is shown if no building is
			// collectable.
			for(int i = 0; i < ids.Length; ++i)
			{
				int id = ids[i];
				var building = UITownMapBuildingStructure.buildings[id];
				var resource = building.GetComponent<UITownMapBuildingStructureResource>();

				if(resource.CanBeCollected && resource.CurrentValue > resource.TriggerValue)
				{
					TooltipSystem.thisStatic.tooltip.ShowForced(ProjectSettingsDbTutorial.TooltipType.town_1_say_collect, true); //"Hey! I have some resources to give - pick it up!"
					while (TooltipSystem.thisStatic.tooltip.gameObject.activeSelf)
						yield return new WaitForEndOfFrame();
					break;
				}
			}
			
			// add gleams
			var roundGleamForResourceIconPrefab = Resources.Load("Round gleam for resource icon") as GameObject;
			// Indexes match ids. Entries stay null for buildings that were not collectable, so
			// those count as already collected.
			var gleams = new GameObject[ids.Length];
			for(int i = 0; i < ids.Length; ++i)
			{
				int id = ids[i];
				var building = UITownMapBuildingStructure.buildings[id];
				var resource = building.GetComponent<UITownMapBuildingStructureResource>();
				if(resource.CanBeCollected && resource.CurrentValue > resource.TriggerValue)
				{
					// A gleam cannot be attached until the resource's collector icon exists.
					while(null == resource.iconCollector)
						yield return new WaitForEndOfFrame();
					var roundGleamForResourceIcon = Object.Instantiate(roundGleamForResourceIconPrefab) as GameObject;
					roundGleamForResourceIcon.transform.parent = resource.iconCollector.transform;
					roundGleamForResourceIcon.transform.localPosition = new Vector3(0.0f, -27.0f, 0.0f);
					roundGleamForResourceIcon.transform.localRotation = Quaternion.identity;
					roundGleamForResourceIcon.transform.localScale = new Vector3(0.85f, 0.85f, 1.0f);
					gleams[i] = roundGleamForResourceIcon;
					TooltipSystem.thisStatic.tooltip.ShowForced(types[i], false); //"Click the resource to collect it"
				}
			}
			// Dropping the prefab reference before UnloadUnusedAssets lets the asset be released;
			// the instances placed above stay.
			roundGleamForResourceIconPrefab = null;
			Resources.UnloadUnusedAssets();
			
			// Waits for each proxy's arrow to exist and moves it 15 units down in local space.
			var proxies = Object.FindObjectsOfType(typeof(TargetProxy)) as TargetProxy[];
			foreach(var proxy in proxies)
			{
				while(null == proxy.arrow)
					yield return new WaitForEndOfFrame();
				proxy.arrow.cachedTransform.localPosition += Vector3.down * 15.0f;
			}
			
			// Ends once every gleam slot reads null. A destroyed Unity object compares equal to
			// null, so a gleam removed in one pass counts as collected in the next. Example: if
			// only Farm and Quarry had gleams, the loop ends the frame after both are no longer
			// collectable.
			for(;;)
			{
				// status
				bool collected = true;
				for(int i = 0; i < ids.Length; ++i)
				{
					int id = ids[i];
					var building = UITownMapBuildingStructure.buildings[id];
					var resource = building.GetComponent<UITownMapBuildingStructureResource>();
					
					collected = collected && null == gleams[i];
					
					// delete gleam
					if(!resource.CanBeCollected || resource.CurrentValue <= resource.TriggerValue)
						if(null != gleams[i])
							Object.Destroy(gleams[i]);
				}
				if(collected)
					break;
				
				yield return new WaitForEndOfFrame();
			}
		}
		
		// camera is stable
		PlayerTownStructure.IsResourcesTutorial = false;

		// upgrade farm and build archers
		{
			int[] ids = { (int)UITownMapBuildingStructure.Ids.Farm, (int)UITownMapBuildingStructure.Ids.ArcherTower };
			// The Farm target is grade 1 and the Archer Tower target is grade 0, so a Farm already
			// at grade 2 or more is skipped.
			int[] grades = { 1, 0 };
			ProjectSettingsDbTutorial.TooltipType[] select_types =
			{
				ProjectSettingsDbTutorial.TooltipType.town_1_wait_click_farm,
				ProjectSettingsDbTutorial.TooltipType.town_1_wait_click_archers,
			};
			ProjectSettingsDbTutorial.TooltipType[] build_types =
			{
				ProjectSettingsDbTutorial.TooltipType.town_1_wait_click_farm_menu_upgrade,
				ProjectSettingsDbTutorial.TooltipType.town_1_wait_click_archers_menu_build,
			};
			ProjectSettingsDbTutorial.TooltipType[] finish_types =
			{
				ProjectSettingsDbTutorial.TooltipType.town_1_wait_click_farm_finish,
				ProjectSettingsDbTutorial.TooltipType.town_1_wait_click_archers_finish,
			};
			yield return CoroutineHandler.StartCoroutine_Static(BuildBuildings(ids, grades, select_types, build_types, finish_types));
		}
		
		// wait for the farm grade to change
		{
			int id = (int)UITownMapBuildingStructure.Ids.Farm;
			var slot = UserModel.Instance.GetBuildingWithId(id);
			// If the Farm is still at grade 1, the player is prompted to tap it again, and the
			// slot is re-fetched each frame until its grade changes.
			if(slot.grade == 1)
			{
				TooltipSystem.thisStatic.tooltip.ShowForced(ProjectSettingsDbTutorial.TooltipType.town_1_wait_click_farm, true);
				while(slot.grade == 1)
				{
					yield return new WaitForEndOfFrame();
					slot = UserModel.Instance.GetBuildingWithId(id);
				}
				RemoveClickProxies();
			}
		}
		
		// wait for the archers building grade to change
		{
			int id = (int)UITownMapBuildingStructure.Ids.ArcherTower;
			var slot = UserModel.Instance.GetBuildingWithId(id);
			// The same wait for the Archer Tower, which must move off grade 0.
			if(slot.grade == 0)
			{
				TooltipSystem.thisStatic.tooltip.ShowForced(ProjectSettingsDbTutorial.TooltipType.town_1_wait_click_archers, true);
				while(slot.grade == 0)
				{
					yield return new WaitForEndOfFrame();
					slot = UserModel.Instance.GetBuildingWithId(id);
				}
				RemoveClickProxies();
			}
		}
		
		// Hiring prompts start only after the building menu has closed.
		while (PlayerTownStructure.thisStatic.buildingMenu.gameObject.activeSelf)
			yield return new WaitForEndOfFrame();
		
		// block units menu
		BlockUnitsMenu();
		
		//"To hire units..."
		var warrior_selected = PlayerTownStructure.thisStatic.IsUnitSelectedForBattle((int)UnitModel.TypeId.Warrior);
		var mage_selected = PlayerTownStructure.thisStatic.IsUnitSelectedForBattle((int)UnitModel.TypeId.Mage);
		var archer_selected = PlayerTownStructure.thisStatic.IsUnitSelectedForBattle((int)UnitModel.TypeId.Archer);
		// Each missing unit type gets its own prompt in the fixed order warrior, mage, archer;
		// types already selected are skipped.
		if(!warrior_selected || !mage_selected || !archer_selected)
		{
			TooltipSystem.thisStatic.tooltip.ShowForced(ProjectSettingsDbTutorial.TooltipType.town_1_wait_click_square, true); //"Hire 1 mage, 1 warrior and 1 archer");
			while(!PlayerTownStructure.thisStatic.unitSquareMenu.gameObject.activeSelf)
				yield return new WaitForEndOfFrame();

			if(!warrior_selected)
			{
				TooltipSystem.thisStatic.tooltip.ShowForced(ProjectSettingsDbTutorial.TooltipType.town_1_wait_click_hire_warrior, true);
				while(!warrior_selected)
				{
					yield return new WaitForEndOfFrame();
					warrior_selected = PlayerTownStructure.thisStatic.IsUnitSelectedForBattle((int)UnitModel.TypeId.Warrior);
				}
			}
			
			if(!mage_selected)
			{
				TooltipSystem.thisStatic.tooltip.ShowForced(ProjectSettingsDbTutorial.TooltipType.town_1_wait_click_hire_mage, true);
				while(!mage_selected)
				{
					yield return new WaitForEndOfFrame();
					mage_selected = PlayerTownStructure.thisStatic.IsUnitSelectedForBattle((int)UnitModel.TypeId.Mage);
				}
			}
			
			if(!archer_selected)
			{
				TooltipSystem.thisStatic.tooltip.ShowForced(ProjectSettingsDbTutorial.TooltipType.town_1_wait_click_hire_archer, true);
				while(!archer_selected)
				{
					yield return new WaitForEndOfFrame();
					archer_selected = PlayerTownStructure.thisStatic.IsUnitSelectedForBattle((int)UnitModel.TypeId.Archer);
				}
			}
		}
		PlayerTownStructure.thisStatic.unitSquareMenu.Hide();
		
		// "To battle! Press battle button!"
		TooltipSystem.thisStatic.tooltip.ShowForced(ProjectSettingsDbTutorial.TooltipType.town_1_wait_click_campaign, true);
	}
	
	/// <summary>
	/// Runs only while PlayerTownStructure.IsTutorial is set. If one of the two mapped achievements
	/// is claimable, it guides the player into the achievements window, scrolls to each entry,
	/// waits until each is claimed, and asks for the window to be closed. In every case that passes
	/// the first check, it then starts the PvP track.
	/// </summary>
	public static IEnumerator Track_TownTutorial_3_Achievements()
	{
		if(!PlayerTownStructure.IsTutorial)
			yield break;
		
		var windowsPanel = GameObject.FindObjectOfType(typeof(WindowsPanel)) as WindowsPanel;
		while (null == PlayerTownStructure.thisStatic)
			yield return new WaitForEndOfFrame();
		while (!PlayerTownStructure.thisStatic.Started)
			yield return new WaitForEndOfFrame();
		while (windowsPanel.IsOpenForTooltips)
			yield return new WaitForEndOfFrame();
		
		// block town camera
		SetCamerasInputMode(false);
		

		// An empty list skips straight to starting the PvP track.
		var to_claim = ProjectSettingsDbAchievements.GetListToClaim();
		if(to_claim.Count > 0)
		{
			// Only these two achievement ids have guided tooltips; other claimable achievements
			// are ignored.
			var tooltips = new Dictionary<int, ProjectSettingsDbTutorial.TooltipType>();
			tooltips.Add((int)models.content.AchievementModel.TypeId.BuildSpelllTower1st, ProjectSettingsDbTutorial.TooltipType.town_2_wait_click_achievement_claim1);
			tooltips.Add((int)models.content.AchievementModel.TypeId.BattleWin1st, ProjectSettingsDbTutorial.TooltipType.town_2_wait_click_achievement_claim2);
			
			bool not_claimed = false;
			for(int i = 0; i < to_claim.Count; ++i)
			{
				var model = to_claim[i];
				if(tooltips.ContainsKey(model.achievementId))
				{
					not_claimed = true;
					break;
				}
			}
			
			if(not_claimed)
			{	
				// wait to click achievement notifier
				TooltipSystem.thisStatic.tooltip.ShowForced(ProjectSettingsDbTutorial.TooltipType.town_2_wait_click_achievement, true);
				// The window is expected to open from the achievement notifier that the tooltip
				// points at.
				while(!windowsPanel.IsOpenForTooltips)
					yield return new WaitForEndOfFrame();
				
				var achievementWindow = Object.FindObjectOfType(typeof(UITownAchievementsWindow)) as UITownAchievementsWindow;
				var scrollView = achievementWindow.GetComponentInChildren<UIScrollView>();
				
				for(int i = 0; i < to_claim.Count; ++i)
				{
					var model = to_claim[i];
					
					if(!tooltips.ContainsKey(model.achievementId))
						continue;
					
					
					// select type
					var tooltip_type = tooltips[model.achievementId];
					var tooltip = ProjectSettingsDbTutorial.tooltipDict[tooltip_type];
					// The tooltip's pointObject is looked up by name, and it is found only while
					// that entry is active, so the track waits for it after prompting the player
					// to switch tabs.
					var point_object = GameObject.Find(tooltip.pointObject);
					
					// if not visible
					if(null == point_object)
					{
						// show proper tooltip
						TooltipSystem.thisStatic.tooltip.ShowForced(ProjectSettingsDbTutorial.TooltipType.town_2_wait_click_achievement_tab, true);
						while(null == point_object)
						{
							yield return new WaitForEndOfFrame();
							point_object = GameObject.Find(tooltip.pointObject);
						}
					}
					
					// finally show proper tooltip
					TooltipSystem.thisStatic.tooltip.ShowForced(tooltip_type, true);
					
					// scroll to that object
					var tooltip_entry = ProjectSettingsDbTutorial.tooltipDict[tooltip_type];
					// Scrolls the panel so the target entry sits 120 units below the panel origin,
					// using spring strength 4.
					var springPanel = SpringPanel.Begin(scrollView.panel.gameObject, Vector3.up * 120.0f - point_object.transform.localPosition, 4.0f);
					
					// wait for pressing proper button to collect achievement
					while(!UserModel.Instance.progress.claimedAchievements.Contains(model.achievementId))
						yield return new WaitForEndOfFrame();
				}
				
				// close achievements if not
				if(achievementWindow.gameObject.activeSelf)
				{
					TooltipSystem.thisStatic.tooltip.ShowForced(ProjectSettingsDbTutorial.TooltipType.town_2_wait_click_achievement_close, true);
					while(windowsPanel.IsOpenForTooltips)
						yield return new WaitForEndOfFrame();
				}
			} // if(not_claimed)
		}
		
		// Started without waiting, so this coroutine ends as soon as the PvP track begins.
		CoroutineHandler.StartCoroutine_Static(Track_TownTutorial_3_Pvp());
	}
	
	/// <summary>
	/// PvP tutorial, skipped once the Defenses1st metric is above 0. It builds the Workshop and the
	/// first garrison turret. If no defense tower is placed, it guides placing one, and if wave 0
	/// lacks warrior, archer and mage in slots 0 to 2, it guides filling them. It then keeps asking
	/// for a player name until one is set, unlocks the camera and leads to the siege button.
	/// </summary>
	public static IEnumerator Track_TownTutorial_3_Pvp()
	{
		if((int)ProjectSettingsDbAchievements.GetMetric((int)models.content.AchievementModel.TypeId.Defenses1st) > 0)
			yield break;
			
		var windowsPanel = GameObject.FindObjectOfType(typeof(WindowsPanel)) as WindowsPanel;
		 #region PVP
		
		UnityExtensions.ShowIfWasNot(ProjectSettingsDbTutorial.TooltipType.pvp_intro);
		while(!TooltipSystem.WasTooltipShown(ProjectSettingsDbTutorial.TooltipType.pvp_intro))
			yield return new WaitForEndOfFrame();
		
		// build buildings
		{
			int[] ids = { (int)UITownMapBuildingStructure.Ids.Workshop, (int)UITownMapBuildingStructure.Ids.GargisonTurret1 };
			int[] grades = { 0, 0 };
			ProjectSettingsDbTutorial.TooltipType[] select_types =
			{
				ProjectSettingsDbTutorial.TooltipType.pvp_wait_click_workshop,
				ProjectSettingsDbTutorial.TooltipType.pvp_wait_click_garrison_1,
			};
			ProjectSettingsDbTutorial.TooltipType[] build_types =
			{
				ProjectSettingsDbTutorial.TooltipType.pvp_wait_click_workshop_menu_build,
				ProjectSettingsDbTutorial.TooltipType.pvp_wait_click_garrison_menu_build,
			};
			ProjectSettingsDbTutorial.TooltipType[] finish_types =
			{
				ProjectSettingsDbTutorial.TooltipType.pvp_wait_click_workshop_finish,
				ProjectSettingsDbTutorial.TooltipType.pvp_wait_click_garrison_finish,
			};
			yield return CoroutineHandler.StartCoroutine_Static(BuildBuildings(ids, grades, select_types, build_types, finish_types));
		}
		bool aTowerIsBuilt = AnyTowerIsBuilt();
		
		var garrisonUnits = PlayerTownStructure.thisStatic.garrisonUnits;
		
		// we need at least one archer, one warrior and one mage
		bool unitsAreHired = CheckIfUnitIsHired(0, 0, (int)UnitModel.TypeId.Warrior) && CheckIfUnitIsHired(0, 1, (int)UnitModel.TypeId.Archer) && CheckIfUnitIsHired(0, 2, (int)UnitModel.TypeId.Mage);
		if(!aTowerIsBuilt || !unitsAreHired)
		{
			// wait to click the garrison tooltip
			TooltipSystem.thisStatic.tooltip.ShowForced(ProjectSettingsDbTutorial.TooltipType.pvp_wait_click_garrison_2, true); //"Lets set up defense wave"
			
			while(!PlayerTownStructure.thisStatic.buildingMenu.gameObject.activeSelf)
				yield return new WaitForEndOfFrame();
			
			// ------- add first tower
			// wait to close menu, to click garrison building or click garrison towers tab
			if(!aTowerIsBuilt)
			{
				// wait to click garrison tower tab
				TooltipSystem.thisStatic.tooltip.ShowForced(ProjectSettingsDbTutorial.TooltipType.pvp_wait_click_garrison_towers, true); //"Here you can set up your defence"
				
				while(!PlayerTownStructure.thisStatic.garrisonTowers.gameObject.activeSelf)
					yield return new WaitForEndOfFrame();

				// say of what this garrison towers window is about
				TooltipSystem.thisStatic.tooltip.ShowForced(ProjectSettingsDbTutorial.TooltipType.pvp_wait_click_garrison_towers_intro, true);
				// Each explanatory step uses the same order: show the tooltip, call RemoveTooltip,
				// then wait until WasTooltipShown reports it.
				TooltipSystem.RemoveTooltip(ProjectSettingsDbTutorial.TooltipType.pvp_wait_click_garrison_towers_intro);
				while(!TooltipSystem.WasTooltipShown(ProjectSettingsDbTutorial.TooltipType.pvp_wait_click_garrison_towers_intro))
					yield return new WaitForEndOfFrame();
				
				
				// wait to click slot available for tower placement
				var wait_click_garrison_tower_player_types = new ProjectSettingsDbTutorial.TooltipType[]
				{
					ProjectSettingsDbTutorial.TooltipType.pvp_wait_click_garrison_towers_slot1,
					ProjectSettingsDbTutorial.TooltipType.pvp_wait_click_garrison_towers_slot2,
					ProjectSettingsDbTutorial.TooltipType.pvp_wait_click_garrison_towers_slot3,
				};
				for(int i = 0; i < 3; ++i)
					TooltipSystem.thisStatic.tooltip.ShowForced(wait_click_garrison_tower_player_types[i], true);
				
				// remove tooltip
				for(int i = 0; i < 3; ++i)
					TooltipSystem.RemoveTooltip(wait_click_garrison_tower_player_types[i]);
				
				// wait for select
				int player_tower_index = -1;
				// The player picks one of three tower slots. The index of the first slot tooltip
				// reported as shown is kept and later selects the matching build tooltip. Example:
				// slot2 reported gives index 1 and the build2 tooltip.
				while(player_tower_index < 0)
				{
					for(int i = 0; i < 3; ++i)
						if(TooltipSystem.WasTooltipShown(wait_click_garrison_tower_player_types[i]))
						{
							player_tower_index = i;
							RemoveClickProxies();
							break;
						}
					yield return new WaitForEndOfFrame();
				}
				
				// wait to click available tower slot
				{
					var wait_click_garrison_tower_shop_types = new ProjectSettingsDbTutorial.TooltipType[]
					{
						ProjectSettingsDbTutorial.TooltipType.pvp_wait_click_garrison_towers_select1,
						ProjectSettingsDbTutorial.TooltipType.pvp_wait_click_garrison_towers_select2,
						ProjectSettingsDbTutorial.TooltipType.pvp_wait_click_garrison_towers_select3,
					};
					
					// say about tooltip
					TooltipSystem.thisStatic.tooltip.ShowForced(ProjectSettingsDbTutorial.TooltipType.pvp_wait_click_garrison_towers_pre_select, true);
					TooltipSystem.RemoveTooltip(ProjectSettingsDbTutorial.TooltipType.pvp_wait_click_garrison_towers_pre_select);
					while(!TooltipSystem.WasTooltipShown(ProjectSettingsDbTutorial.TooltipType.pvp_wait_click_garrison_towers_pre_select))
						yield return new WaitForEndOfFrame();
					
					// wait to select a tower or upgrade slot types of tooltip
					for(int i = 0; i < 3; ++i)
						TooltipSystem.thisStatic.tooltip.ShowForced(wait_click_garrison_tower_shop_types[i], true);
					
					for(int i = 0; i < 3; ++i)
						TooltipSystem.RemoveTooltip(wait_click_garrison_tower_shop_types[i]);
					
					int shop_tower_index = -1;
					// The same wait for one of the three shop entries; any of them ends it.
					while(shop_tower_index < 0)
					{
						for(int i = 0; i < 3; ++i)
							if(TooltipSystem.WasTooltipShown(wait_click_garrison_tower_shop_types[i]))
							{
								RemoveClickProxies();
								shop_tower_index = i;
								break;
							}
						yield return new WaitForEndOfFrame();
					}
				}
				
				// say about tooltip how to use it or go next
				{
					var wait_click_garrison_tower_build_types = new ProjectSettingsDbTutorial.TooltipType[]
					{
						ProjectSettingsDbTutorial.TooltipType.pvp_wait_click_garrison_towers_build1,
						ProjectSettingsDbTutorial.TooltipType.pvp_wait_click_garrison_towers_build2,
						ProjectSettingsDbTutorial.TooltipType.pvp_wait_click_garrison_towers_build3,
					};
					var wait_click_garrison_tower_build_type = wait_click_garrison_tower_build_types[player_tower_index];
					
					TooltipSystem.thisStatic.tooltip.ShowForced(wait_click_garrison_tower_build_type, true);
					TooltipSystem.RemoveTooltip(wait_click_garrison_tower_build_type);
					while(!TooltipSystem.WasTooltipShown(wait_click_garrison_tower_build_type))
						yield return new WaitForEndOfFrame();
					
					// Holds until at least one defense tower id is non-zero.
					while(!AnyTowerIsBuilt())
						yield return new WaitForEndOfFrame();
				}
				
				TooltipSystem.thisStatic.tooltip.ShowForced(ProjectSettingsDbTutorial.TooltipType.pvp_wait_click_garrison_towers_done, true);
				while(windowsPanel.IsOpenForTooltips)
					yield return new WaitForEndOfFrame();
			}
			
			
			
			// ------- click tower or click garrison units tab
			if(!unitsAreHired)
			{
				// wait to click garrison unit tab
				TooltipSystem.thisStatic.tooltip.ShowForced(ProjectSettingsDbTutorial.TooltipType.pvp_wait_click_garrison_units, true); //"Here you can set up your squads/units"
				
				while(!PlayerTownStructure.thisStatic.garrisonUnits.gameObject.activeSelf)
					yield return new WaitForEndOfFrame();
				
				// block units shop scroll!
				UIScrollView squadShopScrollView = garrisonUnits.squadScrollView;
				// The squad scroll is frozen before the squads load, and again before each slot
				// prompt.
				squadShopScrollView.enabled = false;
				
				// wait to fill squadList
				while(garrisonUnits.squadList.Count == 0)
					yield return new WaitForEndOfFrame();
				
				// take first
				var squad = garrisonUnits.squadList[0];
				
				// wait to fill unitList
				while(squad.unitList.Count < 4)
					yield return new WaitForEndOfFrame();
				
				// dismiss not needed units
				if(!CheckIfUnitIsHired(0, 0, (int)UnitModel.TypeId.Warrior, squad))
					squad.unitList[0].Dismiss();
				// A slot holding the wrong type is dismissed. Slots that already hold the right
				// type keep their unit, and their prompt below is skipped.
				if(!CheckIfUnitIsHired(0, 1, (int)UnitModel.TypeId.Archer, squad))
					squad.unitList[1].Dismiss();
				if(!CheckIfUnitIsHired(0, 2, (int)UnitModel.TypeId.Mage, squad))
					squad.unitList[2].Dismiss();
				
				if(!CheckIfUnitIsHired(0, 0, (int)UnitModel.TypeId.Warrior, squad))
				{
					// block squad! can't go next until warrior is established in squad
					squadShopScrollView.enabled = false;
					squad.unitShop.shopScrollView.enabled = false;
					
					TooltipSystem.thisStatic.tooltip.ShowForced(ProjectSettingsDbTutorial.TooltipType.pvp_wait_click_garrison_units_intro, true); //"We need 1 warrior in this slot
					
					// Each slot prompt first waits for the player to open the squad's shop and
					// then waits for the right type to appear in that slot.
					while(!squad.IsShopOpen)
						yield return new WaitForEndOfFrame();

					TooltipSystem.thisStatic.tooltip.ShowForced(ProjectSettingsDbTutorial.TooltipType.pvp_wait_click_garrison_units_select_warrior, true); //"We need 1 warrior in this slot
					
					while(!CheckIfUnitIsHired(0, 0, (int)UnitModel.TypeId.Warrior, squad))
						yield return new WaitForEndOfFrame();
				}
				
				if(!CheckIfUnitIsHired(0, 1, (int)UnitModel.TypeId.Archer, squad))
				{
					// block squad! can't go next until archer is established in squad
					squadShopScrollView.enabled = false;
					squad.unitShop.shopScrollView.enabled = false;
					
					TooltipSystem.thisStatic.tooltip.ShowForced(ProjectSettingsDbTutorial.TooltipType.pvp_wait_click_garrison_units_slot2, true); //"We need 1 archer in this slot
					
					while(!squad.IsShopOpen)
						yield return new WaitForEndOfFrame();

					TooltipSystem.thisStatic.tooltip.ShowForced(ProjectSettingsDbTutorial.TooltipType.pvp_wait_click_garrison_units_select_archer, true); //"We need 1 archer in this slot
					
					while(!CheckIfUnitIsHired(0, 1, (int)UnitModel.TypeId.Archer, squad))
						yield return new WaitForEndOfFrame();
				}
				
				if(!CheckIfUnitIsHired(0, 2, (int)UnitModel.TypeId.Mage, squad))
				{
					// block squad! can't go next until mage is established in squad
					squadShopScrollView.enabled = false;
					squad.unitShop.shopScrollView.enabled = false;
			
					TooltipSystem.thisStatic.tooltip.ShowForced(ProjectSettingsDbTutorial.TooltipType.pvp_wait_click_garrison_units_slot3, true); //"We need 1 mage in this slot
					
					while(!squad.IsShopOpen)
						yield return new WaitForEndOfFrame();
					
					TooltipSystem.thisStatic.tooltip.ShowForced(ProjectSettingsDbTutorial.TooltipType.pvp_wait_click_garrison_units_select_mage, true); //"We need 1 mage in this slot
					
					while(!CheckIfUnitIsHired(0, 2, (int)UnitModel.TypeId.Mage, squad))
						yield return new WaitForEndOfFrame();
				}
				
				// structure and units set-up ok! So now set 2nd wave
				TooltipSystem.thisStatic.tooltip.ShowForced(ProjectSettingsDbTutorial.TooltipType.pvp_wait_click_garrison_units_second_wave, true); //"Second wave?
				// The second-wave tip waits only for the tooltip to hide and the windows to close;
				// it does not check that a second wave was set.
				while(TooltipSystem.thisStatic.tooltip.gameObject.activeSelf)
					yield return new WaitForEndOfFrame();
				
				while(windowsPanel.IsOpenForTooltips)
					yield return new WaitForEndOfFrame();
			}
		}
		
		// wait for the player to enter a name
		while(string.IsNullOrEmpty(UserModel.Instance.name))
		{
			TooltipSystem.thisStatic.tooltip.ShowForced(ProjectSettingsDbTutorial.TooltipType.pvp_wait_click_garrison_units_done, true);
			while(TooltipSystem.thisStatic.tooltip.gameObject.activeSelf)
				yield return new WaitForEndOfFrame();
			
			// open nameplate to name
			windowsPanel.Activate(PlayerTownStructure.thisStatic.siegeButton.nameWindow);
			while(!PlayerTownStructure.thisStatic.siegeButton.nameWindow.gameObject.activeSelf)
				yield return new WaitForEndOfFrame();
			
			// wait to close
			while(PlayerTownStructure.thisStatic.siegeButton.nameWindow.gameObject.activeSelf)
				yield return new WaitForEndOfFrame();
				
			// should finish close and begin matchmaking after
			while(windowsPanel.IsOpenForTooltips)
				yield return new WaitForEndOfFrame();
		}
		
		// Camera input comes back here, after both garrison steps and the name step.
		SetCamerasInputMode(true);
		
		
		// wait to click seige button
		TooltipSystem.thisStatic.tooltip.ShowForced(ProjectSettingsDbTutorial.TooltipType.pvp_wait_click_seige2, true); //"wait for pvp window
		
		// The go tooltip is shown once the PvP enemy window opens.
		while(!PlayerTownStructure.thisStatic.siegeButton.pvpEnemyWindow.gameObject.activeSelf)
			yield return new WaitForEndOfFrame();
		
		
		TooltipSystem.thisStatic.tooltip.ShowForced(ProjectSettingsDbTutorial.TooltipType.pvp_wait_click_seige_go, true);
		
		#endregion
	}
	
	/// <summary>
	/// True when any of defense slots 0 to 2 has a non-zero tower id; id 0 means the slot is empty.
	/// The towers list must have at least three entries.
	/// </summary>
	static bool AnyTowerIsBuilt()
	{
		return UserModel.Instance.defense.towers[0].id != 0 ||
			   UserModel.Instance.defense.towers[1].id != 0 ||
			   0 != UserModel.Instance.defense.towers[2].id;
	}
	
	/// <summary>
	/// Waits until at least one team 1 entity exists that is neither a tower nor a nexus, then
	/// waits until there are none. It then shows the tower-destroyed tip if the engine still holds
	/// any entities. Both counts are taken once per frame.
	/// </summary>
	public static IEnumerator Track_BattleTutorial_2_TowerDestroyed()
	{
		while (null == CuteTowers.thisStatic || null == CuteTowers.thisStatic.systemPlayer)
			yield return new WaitForEndOfFrame();
		
		// wait for units
		int unitCountTotal = 0;
		while(unitCountTotal == 0)
		{
			unitCountTotal = 0;
			
			foreach (Entity entity in CuteTowers.thisStatic.battleEngine.Engine.entities)
			{
				ComponentTowerMarker towerMarker = (ComponentTowerMarker)entity.GetComponent(typeof(ComponentTowerMarker));
				if (towerMarker != null)
					continue;

				ComponentNexusMarker nexusMarker = (ComponentNexusMarker)entity.GetComponent(typeof(ComponentNexusMarker));
				if (nexusMarker != null)
					continue;

				ComponentTeam team= (ComponentTeam)entity.GetComponent(typeof(ComponentTeam));
				if (null == team || team.number != 1)
					continue;
				unitCountTotal++;
			}
			
			yield return new WaitForEndOfFrame();
		}
		
		// track them, wait for destroping them all
		int unitsCountCurrent = unitCountTotal;
		while(unitsCountCurrent != 0)
		{
			unitsCountCurrent = 0;

			foreach (Entity entity in CuteTowers.thisStatic.battleEngine.Engine.entities)
			{
				ComponentTowerMarker towerMarker = (ComponentTowerMarker)entity.GetComponent(typeof(ComponentTowerMarker));
				if (towerMarker != null)
					continue;

				ComponentNexusMarker nexusMarker = (ComponentNexusMarker)entity.GetComponent(typeof(ComponentNexusMarker));
				if (nexusMarker != null)
					continue;

				ComponentTeam team= (ComponentTeam)entity.GetComponent(typeof(ComponentTeam));
				if (null == team || team.number != 1)
					continue;
				unitsCountCurrent++;
			}
			
			yield return new WaitForEndOfFrame();
		}
		
		if (CuteTowers.thisStatic.battleEngine.Engine.entities.Count > 0)
		{
			TooltipSystem.thisStatic.tooltip.ShowForced(ProjectSettingsDbTutorial.TooltipType.battle_pvp_say_tower_was_destroed, true);
		}
	}
	
	/// <summary>
	/// Town step after PvP. It shows the rating tip and then one of two wave tips, depending on
	/// whether defense wave 1 has units. It then leads the player to upgrade warriors unless that
	/// step's tooltip was already shown, and finally turns on notifications and pushes. The saved
	/// waves list must hold at least two entries.
	/// </summary>
	public static IEnumerator Track_TownTutorial_4_UpgradeSpell()
	{
		var windowsPanel = GameObject.FindObjectOfType(typeof(WindowsPanel)) as WindowsPanel;
		while (null == PlayerTownStructure.thisStatic)
			yield return new WaitForEndOfFrame();
		while (!PlayerTownStructure.thisStatic.Started)
			yield return new WaitForEndOfFrame();
		while (windowsPanel.IsOpenForTooltips)
			yield return new WaitForEndOfFrame();
		
		// block town camera
		SetCamerasInputMode(false);

		UnityExtensions.ShowIfWasNot(ProjectSettingsDbTutorial.TooltipType.town_3_say_you_gain_rating_in_pvp);
		while(TooltipSystem.thisStatic.tooltip.gameObject.activeSelf)
			yield return new WaitForEndOfFrame();
		
		var wave = UserModel.Instance.defense.waves[1];
		if(null != wave.units && wave.units.Length >= 1)
			UnityExtensions.ShowIfWasNot(ProjectSettingsDbTutorial.TooltipType.town_3_say_you_did_well_setting_wave);
		else
			UnityExtensions.ShowIfWasNot(ProjectSettingsDbTutorial.TooltipType.town_3_say_you_should_set_second_wave);
		// If a wave tip is visible, the track waits for it to hide and saves both wave tips, so
		// neither is offered again.
		if(TooltipSystem.thisStatic.tooltip.gameObject.activeSelf)
		{
			while(TooltipSystem.thisStatic.tooltip.gameObject.activeSelf)
				yield return new WaitForEndOfFrame();
			
			TooltipSystem.SaveTooltip(ProjectSettingsDbTutorial.TooltipType.town_3_say_you_did_well_setting_wave);
			TooltipSystem.SaveTooltip(ProjectSettingsDbTutorial.TooltipType.town_3_say_you_should_set_second_wave);
		}
		
		// When the warrior-upgrade step was already completed, the camera is unlocked and the
		// track ends before notifications are touched.
		if(TooltipSystem.WasTooltipShown(ProjectSettingsDbTutorial.TooltipType.town_3_wait_click_warriors_warrior_upgrade))
		{
			SetCamerasInputMode(true);
			yield break;
		}
		
		TooltipSystem.thisStatic.tooltip.ShowForced(ProjectSettingsDbTutorial.TooltipType.town_3_say_you_can_upgrade_warriors, true);
		// Holds until the warrior-upgrade click tooltip is reported shown; only then are
		// notifications and pushes allowed.
		while (!TooltipSystem.WasTooltipShown (ProjectSettingsDbTutorial.TooltipType.town_3_wait_click_warriors_warrior_upgrade)) {
			yield return new WaitForEndOfFrame ();
		}
		InsightCenter.Daltaria.SetNotificationsAllowed (true);
		InsightCenter.Daltaria.SetPushesAllowed (true);
	}
}
