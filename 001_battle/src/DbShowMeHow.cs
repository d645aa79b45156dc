/*
 * Drives the town scene's context hints as coroutines: each one moves the camera, shows the mentor
 * tooltip (showMeHow), points arrow sprites at scene objects and then polls UI state at the end of
 * every frame to advance step by step. Arrows are created by PointAt and tracked in one static
 * set. RemoveArrows clears them before each new step, and TweenFade fades them out and unregisters
 * them. Most public entry points return at once when PlayerTownStructure.thisStatic is null.
 * Several skip their hint during the tutorial. Multi-step flows hand off to private coroutines
 * through CoroutineHandler.StartCoroutine_Static.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using models;
using models.content;
using models.content.building;
using models.user;
using models.user.building;
using models.user.spell;

/// <summary>
/// The string constants are passed to GameObject.Find, so each must match the scene hierarchy
/// exactly. Most are full slash-separated paths from the root. town_square and building_menu_finish
/// are bare object names, which Find matches by name alone.
/// </summary>
public static class DbShowMeHow {
	public const string building_menu_upgrade = "UI town scene/GUI/GUI camera/HUD panel/HUD bottom central/Grid/Entry 1/Upgrade button";
	public const string building_info_upgrade = "UI town scene/GUI/GUI camera/Windows panel/Building info window/Info area/Upgrade/Upgrade button";
	public const string defense_button = "UI town scene/GUI/GUI camera/HUD panel/HUD bottom left/Defense button";
	public const string attack_button = "UI town scene/GUI/GUI camera/HUD panel/HUD bottom right/Attack button";
	public const string town_square = "Town Square";
	public const string pvp_button = "UI town scene/GUI/GUI camera/Windows panel/Map/PVP Panel/PVP button";
	public const string pve_go_button = "UI town scene/GUI/GUI camera/Windows panel/Map/Quest info window/Go button";
	public const string building_menu_finish = "Finish upgrade button";

	/// <summary>
	/// Holds every live arrow made by PointAt. RemoveArrows empties it, and a finished fade removes
	/// its own arrow. EmbassyBuild_CampaignRequired reads Count to tell when its arrow has faded
	/// away.
	/// </summary>
	static HashSet<GameObject> arrows = new HashSet<GameObject>();

	public static readonly string[] townHUD = {
		"UI town scene/GUI/GUI camera/HUD panel/HUD top left/Rating",
		"UI town scene/GUI/GUI camera/HUD panel/HUD top left/Level progress bar",
		"UI town scene/GUI/GUI camera/HUD panel/HUD top left/Background",
		"UI town scene/GUI/GUI camera/HUD panel/HUD top left/Quests/0 Spell Tower Quest",
		"UI town scene/GUI/GUI camera/HUD panel/HUD top left/Quests/1 PvE Quest",
		"UI town scene/GUI/GUI camera/HUD panel/HUD top left/Quests/2 PvP Quest",
		"UI town scene/GUI/GUI camera/HUD panel/HUD bottom left/Decor",
		"UI town scene/GUI/GUI camera/HUD panel/HUD bottom right/Decor",
		"UI town scene/GUI/GUI camera/HUD panel/HUD top right/Decor/Right Top 2",
		"UI town scene/GUI/GUI camera/HUD panel/HUD top right/Decor/Right Top 3",
		"UI town scene/GUI/GUI camera/HUD panel/HUD top right/Decor/Right",
		"UI town scene/GUI/GUI camera/HUD panel/HUD top right/Decor/Arrows",
		"UI town scene/GUI/GUI camera/HUD panel/HUD top right/Shield",
		"UI town scene/GUI/GUI camera/HUD panel/HUD top right/GPGS button",
		"UI town scene/GUI/GUI camera/HUD panel/HUD top right/GI button",
		"UI town scene/GUI/GUI camera/HUD panel/HUD bottom left/Defense Log button",
		"UI town scene/GUI/GUI camera/HUD panel/HUD bottom left/Achievements button",
		"UI town scene/GUI/GUI camera/HUD panel/HUD bottom left/Defense button",
		"UI town scene/GUI/GUI camera/HUD panel/HUD bottom right/Attack button",
		"UI town scene/GUI/GUI camera/HUD panel/HUD bottom right/Available upgrades button",
		"UI town scene/GUI/GUI camera/HUD panel/HUD bottom right/Top players button",
		"UI town scene/GUI/GUI camera/HUD panel/HUD bottom right/Settings button",
		"UI town scene/GUI/GUI camera/HUD panel/HUD bottom central/Grid/Entry 1",
		"UI town scene/GUI/GUI camera/HUD panel/HUD bottom central/Grid/Entry 2",
		"UI town scene/GUI/GUI camera/HUD panel/HUD bottom central/Grid/Entry 3",
		"UI town scene/GUI/GUI camera/HUD panel/HUD bottom central/Grid/Entry 4"
	};

	/// <summary>
	/// GoToPvp sets this to false once the town has loaded and the GUI is empty, even when it then
	/// skips the hint.
	/// </summary>
	public static bool go_to_pvp_to_show = true;
	public static bool social_like_show = true;

	/// <summary>
	/// Creates or positions the arrow through TooltipSystem.PointAtTransform, resets it to full
	/// opacity and registers it. When autoDestroy is set it also attaches the default fade, so the
	/// arrow stays for 3 s and then fades over 1 s. Callers that pass false keep the arrow until
	/// they call TweenFade or RemoveArrows themselves.
	/// </summary>
	public static UISprite PointAt(GameObject point_object, Tutorial.TooltipArrowDirection pointDirection, bool autoDestroy = true) {
		UISprite arrow = null;
		TooltipSystem.PointAtTransform(ref arrow, point_object.transform, pointDirection);
		// The arrow is turned off while alpha is reset and the tween is attached, then turned back
		// on. It is added to the set only after this setup.
		arrow.gameObject.SetActive(false);
		arrow.alpha = 1;
		if (autoDestroy) {
			TweenFade(arrow.cachedGameObject);
		}
		arrow.gameObject.SetActive(true);
		arrows.Add(arrow.gameObject);
		return arrow;
	}
	
	
	/// <summary>
	/// Returns null without creating anything when no object has that path or name. Callers
	/// therefore null-check the result before fading it.
	/// </summary>
	public static UISprite PointAt(string point_object_name, Tutorial.TooltipArrowDirection pointDirection, bool autoDestroy = true) {
		GameObject point_object = GameObject.Find(point_object_name);
		if (null == point_object) {
			return null;
		}
		return PointAt(point_object, pointDirection, autoDestroy);
	}
	
	/// <summary>
	/// Fades alpha to 0 over tween_time seconds after tween_delay seconds. Because ignoreTimeScale
	/// is set, the fade runs on real time even while Time.timeScale is changed. When it finishes,
	/// the callback unregisters and destroys the object, which shrinks the arrows set.
	/// </summary>
	public static void TweenFade(GameObject go, float tween_time = 1, float tween_delay = 3) {
		TweenAlpha tween = TweenAlpha.Begin(go, tween_time, 0f);
		tween.ignoreTimeScale = true;
		tween.delay = tween_delay;
		EventDelegate.Set(tween.onFinished, () => {
			arrows.Remove(go);
			GameObject.Destroy(go);
		});
	}
	
	/// <summary>
	/// Stops every tracked arrow at once. Null entries are arrows already destroyed elsewhere,
	/// which Unity compares equal to null, and they are skipped. Clear then empties the set,
	/// including those stale entries.
	/// </summary>
	public static void RemoveArrows() {
		foreach (GameObject arrow in arrows) {
			if (null == arrow) {
				continue;
			}
			// Tweeners are disabled before Destroy so a fade in progress does not reach its
			// onFinished callback. That callback would remove the arrow from the set while this
			// loop is still iterating over it.
			UITweener[] tweeners = arrow.GetComponents<UITweener>();
			foreach (UITweener ta in tweeners) {
				ta.enabled = false;
			}
			GameObject.Destroy(arrow);
		}
		arrows.Clear();
	}
	/// <summary>
	/// Looks up the building's map structure and the player's slot, and uses the slot's grade as an
	/// index into gradeCameraPositions, one position per grade. Without force the camera animates
	/// for 0.3 s to that position at the far zoom. With force it only stores the position in
	/// UITownCamera.resetPosition.
	/// </summary>
	public static void CameraToBuilding(int buildingId, bool force = false) {
		UITownMapBuildingStructure ms = UITownMapBuildingStructure.buildings[buildingId];
		BuildingSlot slot = UserModel.Instance.GetBuildingWithId(buildingId);

		if (force == false) {
			float camera_far_zoom = UITownCamera.thisStatic.CalculateFarZoom();
			UITownCamera.thisStatic.Focus(0.3f, ms.gradeCameraPositions[slot.grade], camera_far_zoom);
		} else {
			UITownCamera.resetPosition = ms.gradeCameraPositions[slot.grade];
		}
	}

	/// <summary>
	/// Guides the player to whichever upgrade is already running. The building comes from the first
	/// upgrading unit, or is the fixed id 10 when only a tower upgrade is running. The flow ends
	/// when neither list has entries.
	/// </summary>
	public static IEnumerator AnotherUpgradeIsActive() {
		if (null == PlayerTownStructure.thisStatic) {
			yield break;
		}
		if (PlayerTownStructure.IsTutorial) {
			yield break;
		}

		int buildingID = 0;
		if (PlayerTownStructure.thisStatic.UpgradingUnitIDs.Length > 0) {
			buildingID = BuildingModel.GetByUnitId(PlayerTownStructure.thisStatic.UpgradingUnitIDs[0]).buildingId;
		} else if (PlayerTownStructure.thisStatic.UpgradingTowerIDs.Length > 0) {
			buildingID = 10;
		}

		if (buildingID == 0) {
			yield break;
		}
		
		// The camera moves first, then open windows are closed. The loop waits until the panel
		// reports it is no longer open for tooltips, so the arrow is not placed behind a closing
		// window.
		CameraToBuilding(buildingID);

		RemoveArrows();
		WindowsPanel windowsPanel = Object.FindObjectOfType<WindowsPanel>();
		windowsPanel.Close();
		while (windowsPanel.IsOpenForTooltips) {
			yield return new WaitForEndOfFrame();
		}

		Unzoom.Invoke();
		// The final value is false, so the camera stays locked while the already shown mentor
		// tooltip is up. No text is set here, and if showMeHow is not active the wait below ends
		// at once.
		UITownCamera.thisStatic.inputEnabled = true;
		UITownCamera.thisStatic.inputEnabled = false;
		UISprite arrow = PointAt(ProjectSettingsDbBuildings.GetMapName((BuildingName)buildingID), Tutorial.TooltipArrowDirection.down, false);
		while (PlayerTownStructure.thisStatic.showMeHow.gameObject.activeSelf) {
			yield return new WaitForEndOfFrame();
		}
		if (null != arrow) {
			TweenFade(arrow.cachedGameObject);
		}
		UITownCamera.thisStatic.inputEnabled = true;
		
		// Waits for the player to open a building's action menu. The next step happens only if
		// that building is the one being upgraded and its finish-upgrade button is visible.
		while (false == PlayerTownStructure.thisStatic.buildingMenu.buttonsGrid.gameObject.activeSelf) {
			yield return new WaitForEndOfFrame();
		}
		
		RemoveArrows();
		
		if (buildingID != UITownBuildingMenu.selectedBuilding.buildingId) {
			yield break;
		}
		
		if (false == PlayerTownStructure.thisStatic.buildingMenu.finishUpgradeButton.gameObject.activeSelf) {
			yield break;
		}
		
		PointAt(PlayerTownStructure.thisStatic.buildingMenu.finishUpgradeButton.gameObject, Tutorial.TooltipArrowDirection.down);

		while (PlayerTownStructure.thisStatic.buildingMenu.buttonsGrid.gameObject.activeSelf) {
			yield return new WaitForEndOfFrame();
		}
		
		RemoveArrows();
	}
	/// <summary>
	/// Unlike most flows, this moves the camera with force, so it only sets the reset position, and
	/// the arrow fades on its own. ShowMeHow_ToUpgradeCastle then continues once the player opens
	/// the castle's menu.
	/// </summary>
	public static IEnumerator BuildingUpgrade_CastleLevelRequired() {
		if (null == PlayerTownStructure.thisStatic) {
			yield break;
		}

		CameraToBuilding((int)BuildingName.Castle, true);

		RemoveArrows();
		WindowsPanel windowsPanel = Object.FindObjectOfType<WindowsPanel>();
		windowsPanel.Close();
		while (windowsPanel.IsOpenForTooltips) {
			yield return new WaitForEndOfFrame();
		}

		Unzoom.Invoke();
		UITownCamera.thisStatic.inputEnabled = true;
		PointAt(ProjectSettingsDbBuildings.GetMapName(BuildingName.Castle), Tutorial.TooltipArrowDirection.down);

		CoroutineHandler.StartCoroutine_Static (ShowMeHow_ToUpgradeCastle());
	}

	public static IEnumerator CanBuildNewEmbassy(int buildingId, int grade) {
		yield break;
	}
	
	/// <summary>
	/// Shows the player-level message after closing windows. {COLOUR1} is replaced with a colour
	/// tag in the text. The auto-fading arrow at the attack button appears only after the player
	/// dismisses the tooltip.
	/// </summary>
	public static IEnumerator CastleUpgrade_PlayerLevelRequired() {
		if (null == PlayerTownStructure.thisStatic) {
			yield break;
		}
		
		RemoveArrows();

		WindowsPanel windowsPanel = Object.FindObjectOfType<WindowsPanel>();
		windowsPanel.Close();
		while (windowsPanel.IsOpenForTooltips) {
			yield return new WaitForEndOfFrame();
		}

		PlayerTownStructure.thisStatic.showMeHow.text.text = Localization.Get("SMH_PLAYER_LEVEL_REQUIRED_CASTLE").Replace("{COLOUR1}", "[1C5490]");
		PlayerTownStructure.thisStatic.showMeHow.SetPlainText(Tutorial.TooltipMentor.female, Tutorial.TooltipMentorPosition.left, -120f);

		while (PlayerTownStructure.thisStatic.showMeHow.gameObject.activeSelf) {
			yield return new WaitForEndOfFrame();
		}

		PointAt(attack_button, Tutorial.TooltipArrowDirection.right);
	}
	
	/// <summary>
	/// When the castle grade is already at or past the number of defined grades, there is no castle
	/// upgrade to suggest. The flow then only shows a reassurance message with the camera locked,
	/// and exits once it is dismissed.
	/// </summary>
	public static IEnumerator CollectWhenStorageIsFull(ResourceType resourceType) {
		if (null == PlayerTownStructure.thisStatic) {
			yield break;
		}
		
		BuildingModel castleModel = BuildingModel.GetById((int)BuildingName.Castle);
		BuildingSlot castleSlot = UserModel.Instance.GetBuildingWithId((int)BuildingName.Castle);
		if (castleSlot.grade >= castleModel.grades.Count) {
			PlayerTownStructure.thisStatic.showMeHow.text.text = Localization.Get("SMH_STORAGE_IS_FULL_BUT_IT_IS_OK");
			PlayerTownStructure.thisStatic.showMeHow.SetPlainText(Tutorial.TooltipMentor.female, Tutorial.TooltipMentorPosition.left, -120f);
			UITownCamera.thisStatic.inputEnabled = false;
			while (PlayerTownStructure.thisStatic.showMeHow.gameObject.activeSelf) {
				yield return new WaitForEndOfFrame();
			}
			UITownCamera.thisStatic.inputEnabled = true;
			yield break;
		}
		
		CameraToBuilding((int)BuildingName.Castle);

		RemoveArrows();
		WindowsPanel windowsPanel = Object.FindObjectOfType<WindowsPanel>();
		windowsPanel.Close();
		while (windowsPanel.IsOpenForTooltips) {
			yield return new WaitForEndOfFrame();
		}

		Unzoom.Invoke();
		UITownCamera.thisStatic.inputEnabled = true;
		// Builds the localization key from the enum name in upper case; a member named X gives
		// RESOURCE_X_GENETIVE. The localized resource name is then formatted into the {0} slot of
		// SMH_STORAGE_IS_FULL.
		string key_resource = string.Format("RESOURCE_{0}_GENETIVE", resourceType.ToString().ToUpper());
		PlayerTownStructure.thisStatic.showMeHow.text.text = string.Format(Localization.Get("SMH_STORAGE_IS_FULL"), Localization.Get(key_resource));
		PlayerTownStructure.thisStatic.showMeHow.SetPlainText(Tutorial.TooltipMentor.female, Tutorial.TooltipMentorPosition.left, -120f);
		// Input is unlocked after Unzoom and then locked again once the tooltip is set. The camera
		// stays fixed on the castle until the message is dismissed.
		UITownCamera.thisStatic.inputEnabled = false;
		UISprite arrow = PointAt(ProjectSettingsDbBuildings.GetMapName(BuildingName.Castle), Tutorial.TooltipArrowDirection.down, false);
		while (PlayerTownStructure.thisStatic.showMeHow.gameObject.activeSelf) {
			yield return new WaitForEndOfFrame();
		}
		if (null != arrow) {
			TweenFade(arrow.cachedGameObject);
		}
		UITownCamera.thisStatic.inputEnabled = true;
		
		CoroutineHandler.StartCoroutine_Static (ShowMeHow_ToUpgradeCastle());
	}

	/// <summary>
	/// The slot's current grade indexes the model's grades, so the campaign read is the requirement
	/// stored for that index. A grade argument of 0 selects the message for a building not yet
	/// built, which includes the race name. Any other grade selects the upgrade message.
	/// </summary>
	public static IEnumerator EmbassyBuild_CampaignRequired(int buildingId, int grade) {
		if (null == PlayerTownStructure.thisStatic) {
			yield break;
		}
		UserModel userModel = UserModel.Instance;
		BuildingSlot buildingSlot = userModel.GetBuildingWithId(buildingId);
		BuildingModel buildingModel = BuildingModel.GetById(buildingId);
		Grade buildingGrade = buildingModel.grades[buildingSlot.grade];

		RemoveArrows();
		UITownCamera.thisStatic.inputEnabled = false;
		
		string key_campaign_caption = string.Format("QUEST_CAPTION_{0}", buildingGrade.requiredCampaignId);
		if (grade == 0) {
			string message_base = Localization.Get("SMH_CAMPAIGN_REQUIRED");
			// The race key is built from the building's type string in upper case, for example
			// RACE_<TYPE>_INSTRUMENTAL. {RACE_NAME} and {CAMPAIGN_CAPTION} are replaced in order.
			string key_race = string.Format("RACE_{0}_INSTRUMENTAL", ProjectSettingsDbBuildings.GetTypeString(buildingId).ToUpper());
			PlayerTownStructure.thisStatic.showMeHow.text.text = message_base.Replace("{RACE_NAME}", Localization.Get(key_race)).Replace("{CAMPAIGN_CAPTION}", Localization.Get(key_campaign_caption));
		} else {
			string message_base = Localization.Get("SMH_CAMPAIGN_REQUIRED_FOR_UPGRADE");
			PlayerTownStructure.thisStatic.showMeHow.text.text = message_base.Replace("{CAMPAIGN_CAPTION}", Localization.Get(key_campaign_caption));
		}
		
		PlayerTownStructure.thisStatic.showMeHow.SetPlainText(Tutorial.TooltipMentor.female, Tutorial.TooltipMentorPosition.right, -120f);
		
		UISprite arrow = PointAt(attack_button, Tutorial.TooltipArrowDirection.left, false);
		
		while (PlayerTownStructure.thisStatic.showMeHow.gameObject.activeSelf) {
			yield return new WaitForEndOfFrame();
		}
		if (null != arrow) {
			TweenFade(arrow.cachedGameObject);
		}

		// After dismissal the arrow is on its default fade, visible for about 3 s and then fading
		// for 1 s. The loop polls for the adventure map only while some arrow still exists. If the
		// player has not opened the map before the fade empties the set, the flow ends without
		// pointing at the mission.
		UITownCamera.thisStatic.inputEnabled = true;
		AdventureMap adventureMap = null;
		while (null == adventureMap) {
			if (arrows.Count == 0) {
				break;
			}
			
			adventureMap = Object.FindObjectOfType<AdventureMap>();
			yield return new WaitForEndOfFrame();
		}

		if (null != adventureMap) {
			RemoveArrows();
			// requiredCampaignId is used both to scroll the map and as an index into missionList,
			// so mission indices must line up with campaign ids. Only the three embassy names get
			// an arrow. One of them points up and the others point down.
			adventureMap.ScrollToMission((int)buildingGrade.requiredCampaignId);
			
			List<MockBattleOnTap> missions = adventureMap.missionList;
			MockBattleOnTap mission = missions[(int)buildingGrade.requiredCampaignId];
			
			switch ((BuildingName)buildingId) {
			case BuildingName.Embassy_Elves:
				PointAt(mission.gameObject, Tutorial.TooltipArrowDirection.down);
				break;
			case BuildingName.Embassy_Desertians: 
				PointAt(mission.gameObject, Tutorial.TooltipArrowDirection.down);
				break;
			case BuildingName.Embassy_Dwarves:
				PointAt(mission.gameObject, Tutorial.TooltipArrowDirection.up);
				break;
			}
		}
	}

	/// <summary>
	/// Waits until the town is loaded and no GUI is open, then locks the camera and points at the
	/// quest entry without a fade. When the collect message appears, that arrow is replaced with
	/// one on its Collect button. Input is restored after the message closes.
	/// </summary>
	public static IEnumerator FinishSpellTowerQuest() {
		if (null == PlayerTownStructure.thisStatic) {
			yield break;
		}
		
		while (false == PlayerTownStructure.thisStatic.Loaded) {
			yield return new WaitForEndOfFrame();
		}
		while (false == PlayerTownStructure.thisStatic.IsGUIEmpty) {
			yield return new WaitForEndOfFrame();
		}
		
		UITownCamera.thisStatic.inputEnabled = false;
		
		PlayerTownStructure.thisStatic.showMeHow.text.text = string.Format(Localization.Get("SMH_CLAIM_SPELLTOWER_QUEST"));
		PlayerTownStructure.thisStatic.showMeHow.SetPlainText(Tutorial.TooltipMentor.male, Tutorial.TooltipMentorPosition.right, -220f);

		PointAt("UI town scene/GUI/GUI camera/HUD panel/HUD top left/Quests/0 Spell Tower Quest", Tutorial.TooltipArrowDirection.left, false);
		while (false == PlayerTownStructure.thisStatic.quests.spelltower.collect_message.gameObject.activeSelf) {
			yield return new WaitForEndOfFrame();
		}

		RemoveArrows();
		UISprite arrow = PointAt("UI town scene/GUI/GUI camera/HUD panel/HUD top left/Quests/0 Spell Tower Quest/Spell Tower Quest panel/2 Collect message/Collect button", Tutorial.TooltipArrowDirection.down);
		while (PlayerTownStructure.thisStatic.quests.spelltower.collect_message.gameObject.activeSelf) {
			yield return new WaitForEndOfFrame();
		}

		if (null != arrow) {
			TweenFade(arrow.cachedGameObject);
		}

		UITownCamera.thisStatic.inputEnabled = true;
	}
	
	/// <summary>
	/// Points at the finish-upgrade button with no fade. The one-shot click handler removes the
	/// arrow as soon as the button is pressed.
	/// </summary>
	public static IEnumerator FinishUpgradeInquiry() {
		if (null == PlayerTownStructure.thisStatic) {
			yield break;
		}

		if (PlayerTownStructure.IsTutorial) {
			yield break;
		}
		
		PointAt(PlayerTownStructure.thisStatic.buildingMenu.finishUpgradeButton.gameObject, Tutorial.TooltipArrowDirection.down, false);
		
		EventDelegate.Add(PlayerTownStructure.thisStatic.buildingMenu.finishUpgradeButton.imageButton.onClick, () => {
			RemoveArrows();
		}, true);
		
		// The loop ends either when the button leaves the hierarchy, or earlier when the selected
		// building's finishing animation starts. RemoveArrows then runs in either case.
		while (PlayerTownStructure.thisStatic.buildingMenu.finishUpgradeButton.gameObject.activeInHierarchy) {
			if (null != UITownBuildingMenu.selectedBuilding) {
				BuildingSlot building = UserModel.Instance.GetBuildingWithId(UITownBuildingMenu.selectedBuilding.buildingId);
				if (building.IsFinishingAnimationPlaying) {
					break;
				}
			}
			
			yield return new WaitForEndOfFrame();
		}

		RemoveArrows();
	}
	/// <summary>
	/// Runs only when nothing in the GUI was touched since load. It points at the attack button and
	/// waits until either the scene loader's progress bar or the map chooser window is shown. It
	/// then moves the arrow to the PVP button.
	/// </summary>
	public static IEnumerator GoToPvp() {
		if (null == PlayerTownStructure.thisStatic) {
			yield break;
		}

		if (PlayerTownStructure.IsTutorial) {
			yield break;
		}
		
		while (false == PlayerTownStructure.thisStatic.Loaded) {
			yield return new WaitForEndOfFrame();
		}
		while (false == PlayerTownStructure.thisStatic.IsGUIEmpty) {
			yield return new WaitForEndOfFrame();
		}
		
		go_to_pvp_to_show = false;
		
		if (PlayerTownStructure.thisStatic.wasAnyGUIEvent) {
			yield break;
		}
		
		UITownCamera.thisStatic.inputEnabled = false;
		
		PlayerTownStructure.thisStatic.showMeHow.text.text = string.Format(Localization.Get("SMH_GO_TO_PVP"));
		PlayerTownStructure.thisStatic.showMeHow.SetPlainText(Tutorial.TooltipMentor.male, Tutorial.TooltipMentorPosition.left, -220f);

		PointAt(attack_button, Tutorial.TooltipArrowDirection.right, false);
		while (false == ProjectSettingsSceneLoader.thisStatic.progressBar.gameObject.activeInHierarchy && false == PlayerTownStructure.thisStatic.mapChooserWindow.gameObject.activeSelf) {
			yield return new WaitForEndOfFrame();
		}
		
		RemoveArrows();
		UISprite arrow = PointAt(pvp_button, Tutorial.TooltipArrowDirection.down);
		while (PlayerTownStructure.thisStatic.showMeHow.gameObject.activeSelf) {
			yield return new WaitForEndOfFrame();
		}
		if (null != arrow) {
			TweenFade(arrow.cachedGameObject);
		}

		UITownCamera.thisStatic.inputEnabled = true;

		// The moment this hint finished is stored as the string form of Server.Now under the key
		// "Pvp time", and saved at once.
		PlayerPrefs.SetString("Pvp time", Server.Now.ToString());
		PlayerPrefs.Save();
	}
	
	/// <summary>
	/// Selects which reward text GotCrystalsForSocials shows.
	/// </summary>
	public enum SocialType {
		FB,
		Twitter
	}
	
	/// <summary>
	/// Both branches pass the same amount to SetSocialReward and then wait for the tooltip to
	/// close. They differ only in the localization key.
	/// </summary>
	public static IEnumerator GotCrystalsForSocials(SocialType socialType) {
		if (null == PlayerTownStructure.thisStatic) {
			yield break;
		}
		
		if (PlayerTownStructure.IsTutorial) {
			yield break;
		}
		
		if (socialType == SocialType.FB) {
			PlayerTownStructure.thisStatic.showMeHow.SetSocialReward(Localization.Get("SMH_FACEBOOK_CONNECTED_REWARD"), 50);
			while (PlayerTownStructure.thisStatic.showMeHow.gameObject.activeSelf) {
				yield return new WaitForEndOfFrame();
			}
		} else if (socialType == SocialType.Twitter) {
			PlayerTownStructure.thisStatic.showMeHow.SetSocialReward(Localization.Get("SMH_TWITTER_CONNECTED_REWARD"), 50);
			while (PlayerTownStructure.thisStatic.showMeHow.gameObject.activeSelf) {
				yield return new WaitForEndOfFrame();
			}
		}
	}
	
	/// <summary>
	/// Reads the grade just reached, at index grade - 1, so the tower's slot grade must be at least
	/// 1 here. Its unlockSpell, named in upper case, forms the SPELL_CAPTION_ key whose text fills
	/// {0}.
	/// </summary>
	public static IEnumerator GotSpellsForSpelltowerUpgrade() {
		if (null == PlayerTownStructure.thisStatic) {
			yield break;
		}

		if (PlayerTownStructure.IsTutorial) {
			yield break;
		}
		
		BuildingSlot spellTowerSlot = UserModel.Instance.GetBuildingWithId((int)BuildingName.SpellTower);
		BuildingModel spellTowerModel = BuildingModel.GetById((int)BuildingName.SpellTower);
		
		UITownCamera.thisStatic.inputEnabled = false;
				
		Grade spellTowerGrade = spellTowerModel.grades[spellTowerSlot.grade - 1];
		int spellId = (int)spellTowerGrade.unlockSpell;
		string spell_name = ((SpellName)spellId).ToString().ToUpper();
		string key_spell_caption = string.Format("SPELL_CAPTION_{0}", spell_name);
		string text_spell_caption = Localization.Get(key_spell_caption);
		string key_tooltip = "SMH_GOT_SPELLS_FOR_SPELLTOWER_GRADE";
		string text_tooltip = Localization.Get(key_tooltip).Replace("{0}", text_spell_caption).Replace("{COLOUR1}", "[1C5490]");
		
		PlayerTownStructure.thisStatic.showMeHow.text.text = text_tooltip;
		PlayerTownStructure.thisStatic.showMeHow.SetPlainText(Tutorial.TooltipMentor.female, Tutorial.TooltipMentorPosition.left, -120f);
		while (PlayerTownStructure.thisStatic.showMeHow.gameObject.activeSelf) {
			yield return new WaitForEndOfFrame();
		}
		
		UITownCamera.thisStatic.inputEnabled = true;
		
		// The grade is saved under "Spelltower last checked level" only after the tooltip is
		// dismissed.
		PlayerPrefs.SetInt("Spelltower last checked level", spellTowerSlot.grade);
		PlayerPrefs.Save();
	}
	
	/// <summary>
	/// countWarning picks between the two hire-units texts. The rest matches ReplenishYourArmy: the
	/// camera is centred on the town square, locked while the tooltip shows, and the arrow fades
	/// after dismissal.
	/// </summary>
	public static IEnumerator NoUnitsForBattle(bool countWarning = false) {
		if (null == PlayerTownStructure.thisStatic) {
			yield break;
		}
		
		if (PlayerTownStructure.IsTutorial) {
			yield break;
		}
		
		// Камера на центр.
		float camera_far_zoom = UITownCamera.thisStatic.CalculateFarZoom();
		UITownCamera.thisStatic.Focus(0.3f, PlayerTownStructure.thisStatic.townSquare.transform.localPosition, camera_far_zoom);
		
		RemoveArrows();
		Unzoom.Invoke();
		// The final value is false, so the camera stays locked while the tooltip is shown. Input
		// is restored after dismissal.
		UITownCamera.thisStatic.inputEnabled = true;
		UITownCamera.thisStatic.inputEnabled = false;
		
		PlayerTownStructure.thisStatic.showMeHow.text.text = string.Format(Localization.Get(countWarning ? "SMH_NEED_TO_HIRE_UNITS_COUNT" : "SMH_NEED_TO_HIRE_UNITS"));
		PlayerTownStructure.thisStatic.showMeHow.SetPlainText(Tutorial.TooltipMentor.female, Tutorial.TooltipMentorPosition.left, -220f);
		UISprite arrow = PointAt(town_square, Tutorial.TooltipArrowDirection.down, false);
		while (PlayerTownStructure.thisStatic.showMeHow.gameObject.activeSelf) {
			yield return new WaitForEndOfFrame();
		}
		if (null != arrow) {
			TweenFade(arrow.cachedGameObject);
		}

		UITownCamera.thisStatic.inputEnabled = true;
	}
	
	/// <summary>
	/// Same steps as CastleUpgrade_PlayerLevelRequired, using the general player-level message.
	/// </summary>
	public static IEnumerator PlayerLevelRequired() {
		if (null == PlayerTownStructure.thisStatic) {
			yield break;
		}
		
		RemoveArrows();
		
		WindowsPanel windowsPanel = Object.FindObjectOfType<WindowsPanel>();
		windowsPanel.Close();
		while (windowsPanel.IsOpenForTooltips) {
			yield return new WaitForEndOfFrame();
		}

		PlayerTownStructure.thisStatic.showMeHow.text.text = Localization.Get("SMH_PLAYER_LEVEL_REQUIRED").Replace("{COLOUR1}", "[1C5490]");
		PlayerTownStructure.thisStatic.showMeHow.SetPlainText(Tutorial.TooltipMentor.female, Tutorial.TooltipMentorPosition.left, -120f);

		while (PlayerTownStructure.thisStatic.showMeHow.gameObject.activeSelf) {
			yield return new WaitForEndOfFrame();
		}
			
		PointAt(attack_button, Tutorial.TooltipArrowDirection.right);
	}
	
	/// <summary>
	/// Same steps as NoUnitsForBattle, using the text shown after a battle.
	/// </summary>
	public static IEnumerator ReplenishYourArmy() {
		if (null == PlayerTownStructure.thisStatic) {
			yield break;
		}
		
		if (PlayerTownStructure.IsTutorial) {
			yield break;
		}
		
		// Камера на центр.
		float camera_far_zoom = UITownCamera.thisStatic.CalculateFarZoom();
		UITownCamera.thisStatic.Focus(0.3f, PlayerTownStructure.thisStatic.townSquare.transform.localPosition, camera_far_zoom);
		
		RemoveArrows();
		Unzoom.Invoke();
		UITownCamera.thisStatic.inputEnabled = true;
		UITownCamera.thisStatic.inputEnabled = false;
		
		PlayerTownStructure.thisStatic.showMeHow.text.text = Localization.Get("SMH_NEED_TO_HIRE_UNITS_AFTER_BATTLE");
		PlayerTownStructure.thisStatic.showMeHow.SetPlainText(Tutorial.TooltipMentor.female, Tutorial.TooltipMentorPosition.left, -220f);
		UISprite arrow = PointAt(town_square, Tutorial.TooltipArrowDirection.down, false);
		while (PlayerTownStructure.thisStatic.showMeHow.gameObject.activeSelf) {
			yield return new WaitForEndOfFrame();
		}
		if (null != arrow) {
			TweenFade(arrow.cachedGameObject);
		}

		UITownCamera.thisStatic.inputEnabled = true;
	}
	
	
	/// <summary>
	/// The unzoom and the wait for camera motion happen only when some other building is selected.
	/// With no selection the camera goes straight to the spell tower. ShowMeHow_ToUpgradeBuilding
	/// then guides through the upgrade.
	/// </summary>
	public static IEnumerator SpellTraining_BuildingLevelRequired() {
		if (null == PlayerTownStructure.thisStatic) {
			yield break;
		}
		
		BuildingModel buildingModel = BuildingModel.GetById((int)BuildingName.SpellTower);
		
		RemoveArrows();
		WindowsPanel windowsPanel = Object.FindObjectOfType<WindowsPanel>();
		windowsPanel.Close();
		while (windowsPanel.IsOpenForTooltips) {
			yield return new WaitForEndOfFrame();
		}

		if (null != UITownBuildingMenu.selectedBuilding && UITownBuildingMenu.selectedBuilding.buildingId != buildingModel.buildingId) {
			Unzoom.Invoke();
			UITownCamera.thisStatic.inputEnabled = true;
			while (UITownCamera.thisStatic.inMotion) {
				yield return new WaitForEndOfFrame();
			}
		}

		CameraToBuilding((int)buildingModel.buildingId);

		PointAt(ProjectSettingsDbBuildings.GetMapName((BuildingName)buildingModel.buildingId), Tutorial.TooltipArrowDirection.down);
		CoroutineHandler.StartCoroutine_Static (ShowMeHow_ToUpgradeBuilding(buildingModel.buildingId));
	}
	/// <summary>
	/// Looks for something the player can improve after a loss. The one extra frame after the GUI
	/// becomes empty gives the town one more frame before the checks run.
	/// </summary>
	public static IEnumerator ToOvercomeLoose() {
		if (null == PlayerTownStructure.thisStatic) {
			yield break;
		}

		if (PlayerTownStructure.IsTutorial) {
			yield break;
		}

		while (false == PlayerTownStructure.thisStatic.Loaded) {
			yield return new WaitForEndOfFrame();
		}
		while (false == PlayerTownStructure.thisStatic.IsGUIEmpty) {
			yield return new WaitForEndOfFrame();
		}
		
		yield return new WaitForEndOfFrame();

		int units_building_id = 0;
		int unit_id = 0;
		// Scans these building ids in this order and stops at the first built one (grade above 0)
		// that has an unlocked unit which can be trained. unit_id stays 0 until a match is found,
		// so buildings without one are skipped.
		int[] buildings = {
			7, 8, 9,
			12, 13, 14
		};
		foreach (int building in buildings) {
			BuildingSlot building_slot = UserModel.Instance.GetBuildingWithId(building);
			if (building_slot.grade == 0) {
				continue;
			}
			int[] units = building_slot.GetUnlockedUnits();
			foreach (int unit in units) {
				UnitSlot unit_slot = UserModel.Instance.GetUnitById(unit);
				if (unit_slot.CanBeTrained) {
					unit_id = unit_slot.id;
					break;
				}
			}
			if (unit_id == 0) {
				continue;
			}
			units_building_id = building_slot.id;
			break;
		}
		
		int spellId = 0;

		BuildingSlot spelltowerSlot = UserModel.Instance.GetBuildingWithId((int)BuildingName.SpellTower);
		int[] spellsOrdered = spelltowerSlot.GetAllSpells();
		// spellId is the first spell, in the order GetAllSpells returns, that can be upgraded. It
		// stays 0 when none can.
		foreach (int spell in spellsOrdered) {
			SpellSlotModel spellSlot = UserModel.Instance.GetSpellById(spell);
			if (spellSlot.CanBeUpgraded) {
				spellId = spell;
				break;
			}
		}

		// With both a unit and a spell available, Random.Range(0, 2) returns 0 or 1, so each hint
		// is picked about half the time. With only one available, that one runs. With neither,
		// nothing is shown.
		if (units_building_id > 0 && unit_id > 0) {
			if (spellId == 0) {
				CoroutineHandler.StartCoroutine_Static(ToOvercomeLoose_TrainUnit(units_building_id, unit_id));
			} else {
				if (UnityEngine.Random.Range(0, 2) == 0) {
					CoroutineHandler.StartCoroutine_Static(ToOvercomeLoose_TrainUnit(units_building_id, unit_id));
				} else {
					CoroutineHandler.StartCoroutine_Static(ToOvercomeLoose_UpgradeSpell(spellId));
				}
			}
		} else if (spellId > 0) {
			CoroutineHandler.StartCoroutine_Static(ToOvercomeLoose_UpgradeSpell(spellId));
		}
		
		yield return new WaitForEndOfFrame();
	}
	
	/// <summary>
	/// Shows the train-unit hint at the chosen building. After the player opens that building's
	/// menu, it points at the Train button. When the units window opens, it points at the entry for
	/// unitId.
	/// </summary>
	static IEnumerator ToOvercomeLoose_TrainUnit(int buildingId, int unitId) {
		WindowsPanel windowsPanel = Object.FindObjectOfType<WindowsPanel>();
		CameraToBuilding(buildingId, false);
		
		UITownCamera.thisStatic.inputEnabled = false;
		
		string key = "SMH_TRAIN_UNIT";
		
		PlayerTownStructure.thisStatic.showMeHow.text.text = Localization.Get(key);
		PlayerTownStructure.thisStatic.showMeHow.SetPlainText(Tutorial.TooltipMentor.female, Tutorial.TooltipMentorPosition.right, -240f);
		
		UISprite arrow = PointAt(ProjectSettingsDbBuildings.GetMapName((BuildingName)buildingId), Tutorial.TooltipArrowDirection.down, false);
		while (PlayerTownStructure.thisStatic.showMeHow.gameObject.activeSelf) {
			yield return new WaitForEndOfFrame();
		}
		if (null != arrow) {
			TweenFade(arrow.cachedGameObject);
		}

		UITownCamera.thisStatic.inputEnabled = true;
		
		while (false == PlayerTownStructure.thisStatic.buildingMenu.buttonsGrid.gameObject.activeSelf) {
			yield return new WaitForEndOfFrame();
		}
		
		RemoveArrows();

		if (buildingId != UITownBuildingMenu.selectedBuilding.buildingId) {
			yield break;
		}
		
		if (false == PlayerTownStructure.thisStatic.buildingMenu.trainButton.gameObject.activeSelf) {
			yield break;
		}
		
		PointAt(PlayerTownStructure.thisStatic.buildingMenu.trainButton.gameObject, Tutorial.TooltipArrowDirection.down);
		
		// Polls until the menu closes, which ends the flow, or a window opens. The flow continues
		// only if that window is the units building window.
		while (true) {
			if (false == PlayerTownStructure.thisStatic.buildingMenu.buttonsGrid.gameObject.activeSelf) {
				RemoveArrows();
				yield break;
			} else if (windowsPanel.IsOpenForTooltips) {
				RemoveArrows();
				if (PlayerTownStructure.thisStatic.unitsBuilding.gameObject.activeSelf) {
					break;
				} else {
					yield break;
				}
			}
			
			yield return new WaitForEndOfFrame();
		}
		
		string entry_path = "UI town scene/GUI/GUI camera/Windows panel/Building units window/Grid/";
		// Appends the name of the entry whose id matches unitId. With no match only the grid
		// prefix remains, and PointAt returns null when Find locates nothing.
		foreach (UITownBuildingOfUnitsWindowEntry entry in PlayerTownStructure.thisStatic.unitsBuilding.entries) {
			if (entry.id != unitId) {
				continue;
			}
			entry_path += entry.name;
			break;
		}
		
		PointAt(entry_path + "/Train button", Tutorial.TooltipArrowDirection.down);
	}
	
	/// <summary>
	/// Same shape as ToOvercomeLoose_TrainUnit: the spell tower, then the Spells button, then the
	/// matching spell entry's Upgrade button in the spell tower window.
	/// </summary>
	static IEnumerator ToOvercomeLoose_UpgradeSpell(int spellId) {
		WindowsPanel windowsPanel = Object.FindObjectOfType<WindowsPanel>();
		CameraToBuilding((int)BuildingName.SpellTower, false);
		
		UITownCamera.thisStatic.inputEnabled = false;
		
		string key = "SMH_UPGRADE_SPELL";
		
		PlayerTownStructure.thisStatic.showMeHow.text.text = Localization.Get(key);
		PlayerTownStructure.thisStatic.showMeHow.SetPlainText(Tutorial.TooltipMentor.female, Tutorial.TooltipMentorPosition.left, -200f);
		
		UISprite arrow = PointAt(ProjectSettingsDbBuildings.GetMapName(BuildingName.SpellTower), Tutorial.TooltipArrowDirection.down, false);
		while (PlayerTownStructure.thisStatic.showMeHow.gameObject.activeSelf) {
			yield return new WaitForEndOfFrame();
		}
		if (null != arrow) {
			TweenFade(arrow.cachedGameObject);
		}

		UITownCamera.thisStatic.inputEnabled = true;
		
		while (false == PlayerTownStructure.thisStatic.buildingMenu.buttonsGrid.gameObject.activeSelf) {
			yield return new WaitForEndOfFrame();
		}
		
		RemoveArrows();
		
		if (UITownBuildingMenu.selectedBuilding.buildingId != (int)BuildingName.SpellTower) {
			yield break;
		}
		
		if (false == PlayerTownStructure.thisStatic.buildingMenu.spellsButton.gameObject.activeSelf) {
			yield break;
		}
		
		PointAt(PlayerTownStructure.thisStatic.buildingMenu.spellsButton.gameObject, Tutorial.TooltipArrowDirection.down);
		
		while (true) {
			if (false == PlayerTownStructure.thisStatic.buildingMenu.buttonsGrid.gameObject.activeSelf) {
				RemoveArrows();
				yield break;
			} else if (windowsPanel.IsOpenForTooltips) {
				RemoveArrows();
				if (PlayerTownStructure.thisStatic.spellTowerWindow.gameObject.activeSelf) {
					break;
				} else {
					yield break;
				}
			}
			
			yield return new WaitForEndOfFrame();
		}
		
		string entry_path = "UI town scene/GUI/GUI camera/Windows panel/Spell tower window/Spell Grid/";
		UITownSpellTowerWindow spelTower = PlayerTownStructure.thisStatic.spellTowerWindow;
		foreach (UITownSpellTowerWindowShopEntry entry in spelTower.shopEntries) {
			if (entry.id != spellId) {
				continue;
			}
			entry_path += entry.name;
			break;
		}
		
		PointAt(entry_path + "/Upgrade button", Tutorial.TooltipArrowDirection.down);
	}
	
	/// <summary>
	/// Waits for a building menu to open and checks that it belongs to buildingId with the upgrade
	/// button visible. It then points at that button, then at the info window's upgrade button, and
	/// clears the arrows when the window closes.
	/// </summary>
	static IEnumerator ShowMeHow_ToUpgradeBuilding(int buildingId) {
		WindowsPanel windowsPanel = Object.FindObjectOfType<WindowsPanel>();
		
		while (false == PlayerTownStructure.thisStatic.buildingMenu.buttonsGrid.gameObject.activeSelf) {
			yield return new WaitForEndOfFrame();
		}
		
		RemoveArrows();
		
		if (buildingId != UITownBuildingMenu.selectedBuilding.buildingId) {
			yield break;
		}
		
		if (false == PlayerTownStructure.thisStatic.buildingMenu.upgradeButton.gameObject.activeSelf) {
			yield break;
		}
		
		PointAt(PlayerTownStructure.thisStatic.buildingMenu.upgradeButton.gameObject, Tutorial.TooltipArrowDirection.down);
		
		// The menu closing ends the flow. A window opening moves on only if it is the building
		// info window, where the second arrow is placed.
		while (true) {
			if (false == PlayerTownStructure.thisStatic.buildingMenu.buttonsGrid.gameObject.activeSelf) {
				RemoveArrows();
				yield break;
			} else if (windowsPanel.IsOpenForTooltips) {
				RemoveArrows();
				if (PlayerTownStructure.thisStatic.buildingInfo.gameObject.activeSelf) {
					break;
				} else {
					yield break;
				}
			}
			yield return new WaitForEndOfFrame();
		}
		
		PointAt(building_info_upgrade, Tutorial.TooltipArrowDirection.right);

		while (windowsPanel.IsOpenForTooltips) {
			yield return new WaitForEndOfFrame();
		}
		RemoveArrows();
	}
	
	/// <summary>
	/// Same flow as ShowMeHow_ToUpgradeBuilding, fixed to the castle.
	/// </summary>
	static IEnumerator ShowMeHow_ToUpgradeCastle() {
		WindowsPanel windowsPanel = Object.FindObjectOfType<WindowsPanel>();
		
		while (false == PlayerTownStructure.thisStatic.buildingMenu.buttonsGrid.gameObject.activeSelf) {
			yield return new WaitForEndOfFrame();
		}
		
		RemoveArrows();

		if (UITownBuildingMenu.selectedBuilding.buildingId != (int)BuildingName.Castle) {
			yield break;
		}
		
		if (false == PlayerTownStructure.thisStatic.buildingMenu.upgradeButton.gameObject.activeSelf) {
			yield break;
		}
		
		PointAt(PlayerTownStructure.thisStatic.buildingMenu.upgradeButton.gameObject, Tutorial.TooltipArrowDirection.down);
		
		while (true) {
			if (false == PlayerTownStructure.thisStatic.buildingMenu.buttonsGrid.gameObject.activeSelf) {
				RemoveArrows();
				yield break;
			} else if (windowsPanel.IsOpenForTooltips) {
				RemoveArrows();
				if (PlayerTownStructure.thisStatic.buildingInfo.gameObject.activeSelf) {
					break;
				} else {
					yield break;
				}
			}
			yield return new WaitForEndOfFrame();
		}
		
		PointAt(building_info_upgrade, Tutorial.TooltipArrowDirection.right);

		while (windowsPanel.IsOpenForTooltips) {
			yield return new WaitForEndOfFrame();
		}
		
		RemoveArrows();
	}
	
	/// <summary>
	/// Finds the building that trains unitID. It opens that building's info window directly by
	/// setting its id, scrolling the map to it and opening the window. It then points at the
	/// building and chains ShowMeHow_ToUpgradeBuilding.
	/// </summary>
	public static IEnumerator UnitTraining_BuildingLevelRequired(int unitID) {
		if (null == PlayerTownStructure.thisStatic) {
			yield break;
		}

		BuildingModel buildingModel = BuildingModel.GetByUnitId(unitID);
		
		RemoveArrows();
		WindowsPanel windowsPanel = Object.FindObjectOfType<WindowsPanel>();
		windowsPanel.Close();
		while (windowsPanel.IsOpenForTooltips) {
			yield return new WaitForEndOfFrame();
		}
		
		// Unlike SpellTraining_BuildingLevelRequired, this also unzooms when nothing is selected.
		// It waits for the camera to stop before the window is opened.
		if (null == UITownBuildingMenu.selectedBuilding || UITownBuildingMenu.selectedBuilding.buildingId != buildingModel.buildingId) {
			Unzoom.Invoke();
			UITownCamera.thisStatic.inputEnabled = true;
			while (UITownCamera.thisStatic.inMotion) {
				yield return new WaitForEndOfFrame();
			}
		}
		
		PlayerTownStructure.thisStatic.buildingInfo.Set((int)buildingModel.buildingId);
		UITownMapBuildings.thisStatic.GetBuilding((int)buildingModel.buildingId).Scroll(true);
		PlayerTownStructure.thisStatic.buildingInfo.OpenWindow(true);
		
		PointAt(ProjectSettingsDbBuildings.GetMapName((BuildingName)buildingModel.buildingId), Tutorial.TooltipArrowDirection.down);
		CoroutineHandler.StartCoroutine_Static (ShowMeHow_ToUpgradeBuilding((int)buildingModel.buildingId));
	}
	
	/// <summary>
	/// Guides the player to finish the upgrade running on the building that trains unitID. After
	/// the current tooltip is dismissed, it points at that building's finish-upgrade button. It
	/// stops once the menu closes.
	/// </summary>
	public static IEnumerator UnitTraining_FinishCurrentUpgrade(int unitID) {
		if (null == PlayerTownStructure.thisStatic) {
			yield break;
		}
		
		if (PlayerTownStructure.IsTutorial) {
			yield break;
		}
		
		BuildingModel buildingModel = BuildingModel.GetByUnitId(unitID);
		int buildingID = buildingModel.buildingId;
		
		
		RemoveArrows();
		WindowsPanel windowsPanel = Object.FindObjectOfType<WindowsPanel>();
		windowsPanel.Close();
		while (windowsPanel.IsOpenForTooltips) {
			yield return new WaitForEndOfFrame();
		}
		
		if (UITownBuildingMenu.selectedBuilding.buildingId != buildingModel.buildingId) {
			Unzoom.Invoke();
			UITownCamera.thisStatic.inputEnabled = true;
			while (UITownCamera.thisStatic.inMotion) {
				yield return new WaitForEndOfFrame();
			}
		}
		
		// Locks the camera while the already visible tooltip is up. The arrow has no fade until
		// dismissal.
		UITownCamera.thisStatic.inputEnabled = false;
		UISprite arrow = PointAt(ProjectSettingsDbBuildings.GetMapName((BuildingName)buildingID), Tutorial.TooltipArrowDirection.down, false);
		while (PlayerTownStructure.thisStatic.showMeHow.gameObject.activeSelf) {
			yield return new WaitForEndOfFrame();
		}
		if (null != arrow) {
			TweenFade(arrow.cachedGameObject);
		}

		UITownCamera.thisStatic.inputEnabled = true;
		
		while (false == PlayerTownStructure.thisStatic.buildingMenu.buttonsGrid.gameObject.activeSelf) {
			yield return new WaitForEndOfFrame();
		}
		
		RemoveArrows();
		
		if (buildingID != UITownBuildingMenu.selectedBuilding.buildingId) {
			yield break;
		}
		
		if (false == PlayerTownStructure.thisStatic.buildingMenu.finishUpgradeButton.gameObject.activeSelf) {
			yield break;
		}
		
		PointAt(PlayerTownStructure.thisStatic.buildingMenu.finishUpgradeButton.gameObject, Tutorial.TooltipArrowDirection.down);
		
		while (PlayerTownStructure.thisStatic.buildingMenu.buttonsGrid.gameObject.activeSelf) {
			yield return new WaitForEndOfFrame();
		}
		
		RemoveArrows();
	}
	
	/// <summary>
	/// Guides the player to beingUpgraded, the building whose upgrade is already running. The steps
	/// match AnotherUpgradeIsActive from the camera move on: point at it, wait for its menu, then
	/// point at the finish-upgrade button.
	/// </summary>
	public static IEnumerator UpgradeAtAnotherUpgrade(int wantToUpgradeId, BuildingSlot beingUpgraded) {
		if (null == PlayerTownStructure.thisStatic) {
			yield break;
		}
		
		if (PlayerTownStructure.IsTutorial) {
			yield break;
		}

		int buildingID = beingUpgraded.id;

		CameraToBuilding(buildingID);
		
		
		RemoveArrows();
		WindowsPanel windowsPanel = Object.FindObjectOfType<WindowsPanel>();
		windowsPanel.Close();
		while (windowsPanel.IsOpenForTooltips) {
			yield return new WaitForEndOfFrame();
		}
		Unzoom.Invoke();
		UITownCamera.thisStatic.inputEnabled = true;
		// The final value is false, so the camera stays locked until the tooltip is dismissed.
		UITownCamera.thisStatic.inputEnabled = false;
		UISprite arrow = PointAt(ProjectSettingsDbBuildings.GetMapName((BuildingName)buildingID), Tutorial.TooltipArrowDirection.down, false);
		while (PlayerTownStructure.thisStatic.showMeHow.gameObject.activeSelf) {
			yield return new WaitForEndOfFrame();
		}
		if (null != arrow) {
			TweenFade(arrow.cachedGameObject);
		}

		UITownCamera.thisStatic.inputEnabled = true;
		
		while (false == PlayerTownStructure.thisStatic.buildingMenu.buttonsGrid.gameObject.activeSelf) {
			yield return new WaitForEndOfFrame();
		}
		
		RemoveArrows();
		
		if (buildingID != UITownBuildingMenu.selectedBuilding.buildingId) {
			yield break;
		}
		
		if (false == PlayerTownStructure.thisStatic.buildingMenu.finishUpgradeButton.gameObject.activeSelf) {
			yield break;
		}
		
		PointAt(PlayerTownStructure.thisStatic.buildingMenu.finishUpgradeButton.gameObject, Tutorial.TooltipArrowDirection.down);
		
		while (PlayerTownStructure.thisStatic.buildingMenu.buttonsGrid.gameObject.activeSelf) {
			yield return new WaitForEndOfFrame();
		}
		
		RemoveArrows();
	}
}
