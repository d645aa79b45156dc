/*
 * Drives one building on the town map: it builds the building's child image, progress bar and
 * caption, shows the image and effect for the building's grade from Resources, and handles taps
 * and menu scrolling. Awake registers each instance in the static buildings dictionary under its
 * buildingId, reads the user's slot and calls UpdateEntry, so the static helpers that look up that
 * dictionary only work for ids whose object has woken. Tapping an unfocused building selects it in
 * the building menu and subscribes the scroll and double-tap handlers. Tapping while the camera is
 * focused detaches those handlers from the selected building and unselects it. A menu scroll moves
 * the selection through ScrollToBuilding to the next or previous id. A double-tap opens the
 * training or spell window, unless a scroll happened within the last two seconds, which is tracked
 * in the shared static lastScrollTime.
 */
using System;
using System.Diagnostics;
using Debug = UnityEngine.Debug;
using System.Linq;
using System.Xml.Serialization;
using System.Collections.Generic;
using JetBrains.Annotations;
using models;
using models.content.building;
using UnityEngine;
using models.user;
using models.user.building;
using models.user.spell;


public class UITownMapBuildingStructure : MonoBehaviour
{
	/// <summary>
	/// The tutorial's names of the building ids.
	/// </summary>
	public enum Ids
	{
		GoldMine = BuildingName.GoldMine,
		Farm = BuildingName.Farm,
		Sawmill = BuildingName.Sawmill,
		Quarry = BuildingName.Quarry,
		SpellTower = BuildingName.SpellTower,
		ArcherTower = BuildingName.Archers,
		MageTower = BuildingName.Mages,
		Workshop = BuildingName.Workshop,
		GargisonTurret1 = BuildingName.Garrison
	}

	/// <summary>
	/// Key into the static buildings dictionary and ProjectSettingsDbBuildings.textureDepths, and
	/// compared against BuildingName values cast to int.
	/// </summary>
	public int buildingId;
	public BuildingType type;
	public string textureFolder;
	/// <summary>
	/// Indexed by grade, and a grade past the end clamps to the last entry. An empty entry clears
	/// the image. gradeTexturePositions, gradeCameraPositions and gradeCameraSizes are read at the
	/// same index, so they must be at least as long.
	/// </summary>
	public string[] gradeTextureNames;
	/// <summary>
	/// Optional effect prefab name per grade; a null array, a shorter array or an empty entry gives
	/// no effect for that grade.
	/// </summary>
	public string[] effects;
	
	public Vector2[] gradeTexturePositions;

	/// <summary>
	/// Used only when a ZoomableObject is present; a size becomes the scale 1 / size, so 2 gives
	/// 0.5.
	/// </summary>
	public Vector2[] gradeCameraPositions;
	public float[]   gradeCameraSizes;
	
	public Vector2[] gradeInfoCameraPositions;
	public float[]   gradeInfoCameraSizes;

	public GameObject buildingCaptionPrefab;

	public UITownBuildingProgressBar progressBarPrefab;
	public UITownBuildingTrainBadge trainBadgePrefab;
	
	public AudioClip selectAudioClip;

	[Range(0, 1)] public float selectVolume = 1f;
	[Range(0, 2)] public float selectPitch  = 1f;

	
	/// <summary>
	/// Created by UpdateEntry. They are serialized, so widgets built through the editor context
	/// menu are kept with the scene.
	/// </summary>
	[SerializeField, HideInInspector] public UITexture texture;
	[SerializeField, HideInInspector] public UITownBuildingProgressBar progressBar;
	[SerializeField, HideInInspector] public UITownBuildingTrainBadge trainBadge;
	[SerializeField, HideInInspector] public UILabel buildingCaption;
	
	/// <summary>
	/// Filled in Awake; a later Awake with the same buildingId replaces the earlier entry.
	/// </summary>
	public static Dictionary<int, UITownMapBuildingStructure> buildings = new Dictionary<int, UITownMapBuildingStructure>();
	
	[HideInInspector] public BuildingSlot buildingSlot;

	/// <summary>
	/// Instance of the current grade's effect prefab; SetGradeEffect destroys it before making the
	/// next one, so there is at most one.
	/// </summary>
	GameObject effect;

	/// <summary>
	/// Looked up once by UpdateEntry and shared by every building; RefreshTexture assigns them, so
	/// it needs UpdateEntry to have run first.
	/// </summary>
	static Shader shader;
	static Shader shaderGrey;
	
	/// <summary>
	/// Grade whose image is shown, which is the slot grade + 1 while upgrading. It starts at -1 so
	/// the first SetGradeTexture(0) in play mode is not skipped by the equal-grade check. Select
	/// sounds play only above 0.
	/// </summary>
	int grade = -1;
	/// <summary>
	/// Slot grade written into the caption text; RefreshTexture relocalizes only when it differs
	/// from the slot.
	/// </summary>
	int caption_grade = -1;
	
	/// <summary>
	/// Used as the label's font size and subtracted from the collider's top edge to place the bar.
	/// </summary>
	const int progressBarLabelSize = 20;
	
	
	ZoomableObject zoomableObject;


	#region Entry
	[ContextMenu("Clear entry")]
	public void ClearEntry () {
		if (null != texture)
		{
			DestroyImmediate(texture.cachedGameObject);
		}
		
		if (null != progressBar)
		{
			DestroyImmediate(progressBar.gameObject);
		}

		if (null != buildingCaption)
		{
			DestroyImmediate(buildingCaption.cachedGameObject);
		}

		texture = null;
		progressBar = null;
	}

	[ContextMenu("Update entry")]
	public void UpdateEntry () {

		var boxCollider = gameObject.GetComponent<BoxCollider>();
		
		if (shader == null)
		{
			shader = Shader.Find("Unlit/Transparent Colored");
		}
		
		if (shaderGrey == null)
		{
			shaderGrey = Shader.Find("Unlit/Transparent Greyscaled");
		}
		
		if (texture == null)
		{
			var textureGameObject = new GameObject("Building Texture");
			
			textureGameObject.layer = LayerMask.NameToLayer("NGUI");
			textureGameObject.transform.parent = transform;
			textureGameObject.transform.localScale = Vector3.one;
			
			texture = textureGameObject.AddComponent<UITexture>();
			texture.shader = shader;
			texture.depth = ProjectSettingsDbBuildings.textureDepths[buildingId];
			texture.pivot = UIWidget.Pivot.TopLeft;
			
			SetGradeTexture(0);
		}
		
		if (progressBar == null)
		{
			var buildingCaptionPosition = boxCollider.center;
			// With collider center y 0 and height 200, the bar sits at y 100 - 20 = 80, shifted 10
			// right of center.
			buildingCaptionPosition.y += boxCollider.size.y / 2 - progressBarLabelSize;
			buildingCaptionPosition.x += 10;

			// These per-id x shifts are repeated for the caption below, so the bar and caption
			// stay aligned.
			if (buildingId == 5)
			{
				buildingCaptionPosition.x += 37;
			} else if (buildingId == 10)
			{
				buildingCaptionPosition.x += 20;
			}
				
			progressBar = (UITownBuildingProgressBar) Instantiate(progressBarPrefab);
			progressBar.gameObject.SetActive(true);
			progressBar.transform.parent = gameObject.transform;
			
			progressBar.transform.localPosition = buildingCaptionPosition;
			progressBar.transform.localScale = Vector3.one;
			
			progressBar.timeLabel.trueTypeFont = Localization.font;
			progressBar.timeLabel.fontSize = progressBarLabelSize;
			progressBar.timeLabel.fontStyle = FontStyle.Bold;
			
			progressBar.SetUnit(0);
			
			// The bar is built hidden and is shown by other code.
			progressBar.gameObject.SetActive(false);
		}


		// Crypt, SecureVault and Port get no caption; OnClick also ignores taps on these ids.
		if (buildingCaption == null && buildingCaptionPrefab != null && buildingId != (int) BuildingName.Crypt && buildingId != (int) BuildingName.SecureVault && buildingId != (int) BuildingName.Port)
		{
			var captionGameObject = Instantiate(buildingCaptionPrefab, Vector3.zero, Quaternion.identity) as GameObject;
			buildingCaption = captionGameObject.GetComponent<UILabel>();
			
			buildingCaption.cachedTransform.parent = transform;
			
			// center town caption over building
			buildingCaption.cachedTransform.localPosition = new Vector3(boxCollider.center.x, boxCollider.center.y + boxCollider.size.y / 2, -10f);

			buildingCaption.cachedTransform.localScale = Vector3.one;
			
			// When called from Awake, grade is -1 or 0 here, so the caption starts hidden until
			// RefreshTexture activates it.
			buildingCaption.cachedGameObject.SetActive(grade > 0);
						
			buildingCaption.GetComponent<UITownBuildingCaption>().buildingId = buildingId;

			if (buildingId == 5)
			{
				buildingCaption.cachedTransform.localPosition += new Vector3(37, 0, 0);
			} else if (buildingId == 10)
			{
				buildingCaption.cachedTransform.localPosition += new Vector3(20, 0, 0);
			} else if (buildingId == 1)
			{
				buildingCaption.cachedTransform.localPosition += new Vector3(6, 8, 0);
			} else if (buildingId == 6)
			{
				buildingCaption.cachedTransform.localPosition += new Vector3(0, -8, 0);
			}
			
			// Fills in the caption text immediately after it is created.
			OnLocalize();
		}
	}

	[ContextMenu("Reset entry")]
	public void ResetEntry () {
		ClearEntry();
		UpdateEntry();
	}
	#endregion
	
	/// <summary>
	/// Loads the image for the grade, clamped to the last name, and compares it with the one shown.
	/// If they differ, it swaps in the loaded image and returns false. The swap changes neither
	/// size, position, shader nor the stored grade. Throws if buildingId was never registered.
	/// </summary>
	public static bool IsTextureCorrect(int buildingId, int buildingGrade)
	{
		buildingGrade = Mathf.Min(buildingGrade, buildings[buildingId].gradeTextureNames.Length-1);
		
		string address = string.Format("Town/Buildings/{0}/{1}", buildings[buildingId].textureFolder, buildings[buildingId].gradeTextureNames[buildingGrade]);
		Texture2D texture2d = Resources.Load<Texture2D>(address);

		bool isRightTexture = buildings[buildingId].texture.mainTexture == texture2d;
		
		if (!isRightTexture)
		{
			buildings[buildingId].texture.mainTexture = texture2d;
		}

		return isRightTexture;
	}
	
	
	/// <summary>
	/// Re-reads the user's slot each time. While upgrading it shows the next grade greyscaled:
	/// grade 2 shows grade 3's image. At the top grade, SetGradeTexture's clamp keeps the last
	/// image. The caption is then activated whatever the grade.
	/// </summary>
	public static void RefreshTexture(int buildingId)
	{
		UITownMapBuildingStructure buildingStructure = buildings[buildingId];
		
		buildingStructure.buildingSlot = UserModel.Instance.GetBuildingWithId(buildingId);
		
		if (buildingStructure.caption_grade != buildingStructure.buildingSlot.grade)
		{
			buildingStructure.caption_grade = buildingStructure.buildingSlot.grade;
			buildingStructure.OnLocalize();
		}
		
		if (buildingStructure.buildingSlot.IsBuildingUpgrading)
		{
			buildingStructure.SetGradeTexture(buildingStructure.buildingSlot.grade + 1);
			buildingStructure.texture.shader = shaderGrey;
		}
		else
		{
			buildingStructure.SetGradeTexture(buildingStructure.buildingSlot.grade);
			buildingStructure.texture.shader = shader;
		}
		
		if (null != buildingStructure.buildingCaption)
		{
			buildingStructure.buildingCaption.cachedGameObject.SetActive(true);
		} 
	}

	/// <summary>
	/// Buildings without a caption are skipped.
	/// </summary>
	public static void SetUpgradeIconActive(int buildingID, bool active)
	{
		if (buildings[buildingID].buildingCaption == null) return;
		
		var upgradeAvailableSprite = buildings[buildingID].buildingCaption.GetComponent<UITownBuildingCaption>().upgradeAvailableSprite;
		upgradeAvailableSprite.gameObject.SetActive(active);
	}
	
	/// <summary>
	/// In play mode, a call with the grade already shown returns at once, so the image, effect and
	/// camera are not reapplied. In the editor it always reloads. The grade is stored before
	/// loading, so in play mode a repeat call after a missing texture does not retry.
	/// </summary>
	public void SetGradeTexture(int grade)
	{
		if (grade >= gradeTextureNames.Length)
		{
			grade = gradeTextureNames.Length - 1;
		}
		
		if (Application.isPlaying)
		{
			if (this.grade == grade)
			{
				return;
			}
		}
		this.grade = grade;

		if (gradeTextureNames != null)
		{
			if (String.IsNullOrEmpty(gradeTextureNames[grade]))
			{
				// Clears only the image; position, effect and camera values stay as they were.
				texture.mainTexture = null;
			}
			else
			{
				Vector2 position = gradeTexturePositions[grade];
				texture.transform.localPosition = position;
				
				string address = string.Format("Town/Buildings/{0}/{1}", textureFolder, gradeTextureNames[grade]);
				texture.mainTexture = Resources.Load<Texture2D>(address);
				if (null == texture.mainTexture) {
					Debug.LogWarning("No such texture: " + gradeTextureNames [grade]);
					return;
				}
				
				// Displayed at half the texture's pixel size: 512x256 becomes 256x128.
				texture.width = texture.mainTexture.width / 2;
				texture.height = texture.mainTexture.height / 2;
				
				// Reads this.grade, so it must follow the assignment above.
				SetGradeEffect();
				
				if (zoomableObject != null)
				{
					zoomableObject.position = gradeCameraPositions[grade];
					zoomableObject.scale = 1 / (gradeCameraSizes[grade]);
				}
			}
		}
	}

	/// <summary>
	/// Shared by all buildings: written on each menu scroll and read by DoubleTapWhileFocus.
	/// </summary>
	static float lastScrollTime = 0;
	
	/// <summary>
	/// Runs on the currently selected building from its scroll handler. It detaches this instance's
	/// handlers and unselects it, then calls Scroll on the target found through UITownMapBuildings,
	/// which must list that id.
	/// </summary>
	public void ScrollToBuilding (int buildingId, bool showBuildingMenu = true)
	{
		if (UITownCamera.focused)
		{
			PlayerTownStructure.thisStatic.buildingMenu.OnBuildingScroll -= buildingMenu_OnBuildingScroll;
			GesturesListeners.thisStatic.doubleTapRecognizer.OnGesture -= DoubleTapWhileFocus;
			
			if (UITownBuildingMenu.selectedBuilding != null)
			{
				if (ProjectSettingsUser.hideBuildingCaptions)
				{
					// Hides the previously selected building's caption again when captions are set
					// to stay hidden.
					buildings[UITownBuildingMenu.selectedBuilding.buildingId].buildingCaption.GetComponent<UITownBuildingCaption>().Toggle(false);
				}
				
				PlayerTownStructure.thisStatic.buildingMenu.UnselectBuilding();
			}
		}
		
		UITownMapBuildings.thisStatic.GetBuilding(buildingId).Scroll(showBuildingMenu);
	}
	
	/// <summary>
	/// Selects this building the way an unfocused tap does, but without collecting resources, and
	/// ends with zoomableObject.Toggle(true).
	/// </summary>
	public void Scroll (bool showBuildingMenu = true)
	{
		if (null != selectAudioClip && !ProjectSettingsUser.soundOff) {
			if (grade > 0) {
				NGUITools.PlaySound (selectAudioClip, selectVolume, selectPitch);
			}
		}
		
		if (!PlayerTownStructure.IsTutorial)
		{
			GesturesListeners.thisStatic.doubleTapRecognizer.OnGesture += DoubleTapWhileFocus;
			// Assignment replaces any earlier OnMotionEnd; the double-tap handler is removed when
			// the camera motion ends.
			UITownCamera.thisStatic.OnMotionEnd = delegate { GesturesListeners.thisStatic.doubleTapRecognizer.OnGesture -= DoubleTapWhileFocus; };
		}
		
		if (showBuildingMenu)
		{
			PlayerTownStructure.thisStatic.buildingMenu.SelectBuilding(this);
			buildings[buildingId].buildingCaption.GetComponent<UITownBuildingCaption>().Toggle(true);
			
			// The scroll handler moves to this building, so the next menu scroll steps from its
			// id.
			PlayerTownStructure.thisStatic.buildingMenu.OnBuildingScroll += buildingMenu_OnBuildingScroll;
		}
		
		zoomableObject.Toggle(true);
	}
	
	/// <summary>
	/// zoomableObject is fetched first so SetGradeTexture inside UpdateEntry can set its camera
	/// values. caption_grade is set before UpdateEntry so the new caption shows it.
	/// </summary>
	void Awake () {
		zoomableObject = this.GetOrAddComponent<ZoomableObject>();
		
		buildings[buildingId] = this;
		
		buildingSlot = UserModel.Instance.GetBuildingWithId(buildingId);
		
		caption_grade = buildingSlot.grade;
		
		UpdateEntry();
	}
	
	/// <summary>
	/// Loads the effect from the building's texture folder and parents it to the image, so it moves
	/// with it. A load that throws is treated like a missing prefab and only logs a warning.
	/// </summary>
	void SetGradeEffect()
	{
		if (this.effect != null)
		{
			Destroy(this.effect);
		}

		if (effects == null) return;
		if (grade >= effects.Length) return;
		
		string effect = effects[grade];
		if (string.IsNullOrEmpty(effect)) return;

		string address = string.Format("Town/Buildings/{0}/{1}", textureFolder, effect);
		GameObject effectPrefab;
		try
		{
			effectPrefab = Resources.Load<GameObject>(address);
		}
		catch
		{
			effectPrefab = null;
		}
		
		if (null == effectPrefab) {
			Debug.LogWarning("No such effect: " + effect);
			return;
		}
		
		this.effect = (GameObject) Instantiate(effectPrefab);
		
		this.effect.transform.parent = texture.cachedTransform;
		
		this.effect.transform.localPosition = Vector3.zero;
		this.effect.transform.localRotation = Quaternion.identity;
		this.effect.transform.localScale = Vector3.one;
	}
	
	/// <summary>
	/// Outside the tutorial, taps during camera motion are ignored. A tap while focused unfocuses;
	/// otherwise it selects this building.
	/// </summary>
	void OnClick ()
	{
		if (!PlayerTownStructure.IsTutorial && UITownCamera.thisStatic.inMotion)
		{
			return;
		}
		
		if (buildingId == (int) BuildingName.Crypt || buildingId == (int) BuildingName.SecureVault || buildingId == (int) BuildingName.Port)
		{
			return;
		}

		if (UITownCamera.focused)
		{
			// The handlers were subscribed on the selected building's instance, which may not be
			// this one, so they are removed from that instance.
			var holder = UITownBuildingMenu.selectedBuilding != null ? buildings[UITownBuildingMenu.selectedBuilding.buildingId] : this;
			PlayerTownStructure.thisStatic.buildingMenu.OnBuildingScroll -= holder.buildingMenu_OnBuildingScroll;
			GesturesListeners.thisStatic.doubleTapRecognizer.OnGesture -= holder.DoubleTapWhileFocus;
			
			if (UITownBuildingMenu.selectedBuilding != null)
			{
				if (ProjectSettingsUser.hideBuildingCaptions)
				{
					buildings[UITownBuildingMenu.selectedBuilding.buildingId].buildingCaption.GetComponent<UITownBuildingCaption>().Toggle(false);
				}

				PlayerTownStructure.thisStatic.buildingMenu.UnselectBuilding();
			}
		}
		else
		{
			if (null != selectAudioClip && !ProjectSettingsUser.soundOff) 
			{
				if (grade > 0)
				{
					NGUITools.PlaySound (selectAudioClip, selectVolume, selectPitch);
				}
			}
			
			if (!PlayerTownStructure.IsTutorial)
			{
				GesturesListeners.thisStatic.doubleTapRecognizer.OnGesture += DoubleTapWhileFocus;
				UITownCamera.thisStatic.OnMotionEnd = delegate { GesturesListeners.thisStatic.doubleTapRecognizer.OnGesture -= DoubleTapWhileFocus; };
			}
		
			PlayerTownStructure.thisStatic.buildingMenu.SelectBuilding(this);
			buildings[buildingId].buildingCaption.GetComponent<UITownBuildingCaption>().Toggle(true);
			
			// Removing before adding keeps repeated taps from stacking duplicate subscriptions.
			PlayerTownStructure.thisStatic.buildingMenu.OnBuildingScroll -= buildingMenu_OnBuildingScroll;
			PlayerTownStructure.thisStatic.buildingMenu.OnBuildingScroll += buildingMenu_OnBuildingScroll;
			
			UITownMapBuildingStructureResource resource = GetComponent<UITownMapBuildingStructureResource>();
			// Tapping a resource building whose collect badge is showing also collects it.
			if (resource != null && resource.collectBadge.Enabled) {
				UITownMapResourceIcon.Collect (this, Vector3.zero, null);
			}
		}

		
		zoomableObject.Toggle(false);
	}

	/// <summary>
	/// Stamps the scroll time, then moves the selection; the next and previous ids wrap around the
	/// scroll order.
	/// </summary>
	void buildingMenu_OnBuildingScroll (bool next)
	{
		lastScrollTime = Time.realtimeSinceStartup;
		
		if (next)
		{
			ScrollToBuilding(UITownMapBuildings.thisStatic.GetNextBuildingId(buildingId), true);
		}
		else
		{
			ScrollToBuilding(UITownMapBuildings.thisStatic.GetPreviousBuildingId(buildingId), true);
		}
	}
	
	/// <summary>
	/// A double-tap within 2 s of a scroll is ignored and the handler stays subscribed: a scroll at
	/// 10.0 and a tap at 11.5 give 1.5. Past that check the handler removes itself, even when a
	/// window is open. Unit buildings open training, SpellTower opens spells, and other ids do
	/// nothing.
	/// </summary>
	void DoubleTapWhileFocus(TapGesture gesture)
	{
		float delay = Time.realtimeSinceStartup - lastScrollTime;
		if (delay < 2.0f) {
			return;
		}

		GesturesListeners.thisStatic.doubleTapRecognizer.OnGesture -= DoubleTapWhileFocus;
		
		var windowsPanel = FindObjectOfType<WindowsPanel>();
		if (windowsPanel.IsLogicallyOpen) {
			return;
		}

		switch ((BuildingName) buildingId)
		{
			case BuildingName.Warriors:
			case BuildingName.Archers:
			case BuildingName.Mages:
			case BuildingName.Workshop:
				PlayerTownStructure.thisStatic.buildingMenu.trainButton.OpenWindow(buildingId);
				break;
			case BuildingName.SpellTower:
				PlayerTownStructure.thisStatic.buildingMenu.spellsButton.OpenWindow();
				break;
		}
	}

	void OnEnable () {
		OnLocalize();
	}

	/// <summary>
	/// Builds the key from the upper-cased type string and appends caption_grade, so grade 3 gives
	/// the localized name followed by " (3)". Does nothing without a caption.
	/// </summary>
	public void OnLocalize()
	{
		var captionKey = ProjectSettingsDbBuildings.GetTypeString(buildingId).ToUpper();
		string key = string.Format("BUILDING_CAPTION_{0}", captionKey);
		if (buildingCaption != null)
		{
			buildingCaption.text = Localization.Get(key) + " (" + caption_grade + ")";
		}
	}
}
