/*
 * Renders town buildings at a chosen grade through the building-info camera and passes each result
 * to a callback as a Texture2D. One lazily created instance lives on that camera. Enabling it
 * moves the town map onto the camera's layer and hides level labels, and disabling it restores
 * them. A single request positions the camera and waits for OnPostRender, while a batch is stepped
 * in Update, issuing one single request at a time once each building's texture is ready.
 */
using UnityEngine;

public class RenderTextureGrabber : MonoBehaviour {
	
	public delegate void TextureGrabDelegate(int id, int grade, Texture2D texture);
	
	
	/// <summary>
	/// Spawn creates this on the first request, and every later request reuses it.
	/// </summary>
	static RenderTextureGrabber _instance = null;
	
	private int buildingId;
	private int buildingGrade;
	private TextureGrabDelegate OnTextureGrab;
	
	private int batchProgress;
	private int[] batchBuildingIds;
	private int[] batchBuildingGrades;
	private TextureGrabDelegate OnBatchTexturesGrab;
	
	private static void Spawn() {
		Camera cam = PlayerTownStructure.thisStatic.buildingInfoCamera;
		cam.gameObject.layer = LayerMask.NameToLayer("Building info");
		// The camera renders only the Building info layer, which OnEnable moves the town map onto.
		cam.cullingMask = (1 << LayerMask.NameToLayer("Building info"));
		_instance = cam.gameObject.GetOrAddComponent<RenderTextureGrabber>();
	}
	
	public static void RequestGrabTextures(int[] batchBuildingIds, int[] batchBuildingGrades, TextureGrabDelegate OnBatchTexturesGrab) {
		if (null == _instance) {
			Spawn();
		}
		if (OnBatchTexturesGrab == null) { 
			return;
		}

		// Every building in the batch gets its requested grade texture up front, so Update only
		// waits for each one to become correct.
		_instance.batchProgress = 0;
		_instance.batchBuildingIds = batchBuildingIds;
		_instance.batchBuildingGrades = batchBuildingGrades;
		for (int i = 0; i < batchBuildingIds.Length; i++) {
			var buildingId = batchBuildingIds[i];
			var buildingGrade = batchBuildingGrades[i];
			var building = UITownMapBuildingStructure.buildings[buildingId];
			building.SetGradeTexture(buildingGrade);
		}
		_instance.OnBatchTexturesGrab = OnBatchTexturesGrab;
		_instance.enabled = true;
	}

	public static void RequestGrabTexture(int buildingId, int buildingGrade, TextureGrabDelegate OnTextureGrab) {
		if(null == _instance) {
			Spawn();
		}
		
		if(OnTextureGrab == null) return;
		
		// The grade is stored before clamping, so the callback gets the requested grade even when
		// the camera uses a lower one.
		_instance.buildingId = buildingId;
		_instance.buildingGrade = buildingGrade;
		
		var building = UITownMapBuildingStructure.buildings[buildingId];
		// Grades past the last camera position use the last one, so grade 5 with three positions
		// uses index 2.
		buildingGrade = Mathf.Min(buildingGrade, building.gradeInfoCameraPositions.Length - 1);
		building.SetGradeTexture(buildingGrade);

		Camera cam = PlayerTownStructure.thisStatic.buildingInfoCamera;

		// Position and size scale with the town camera's root scale, and the size is also
		// multiplied by 0.75.
		cam.transform.localPosition = building.gradeInfoCameraPositions[buildingGrade] * UITownCamera.thisStatic.scaleRoot.localScale.x;
		cam.orthographicSize = building.gradeInfoCameraSizes[buildingGrade] * UITownCamera.thisStatic.scaleRoot.localScale.x * 0.75f;
		
		_instance.OnTextureGrab = OnTextureGrab;
		_instance.enabled = true;
	}
	
	void Update()
    {
        // Runs only in batch mode, and only while no single grab is waiting for OnPostRender.
        if (OnBatchTexturesGrab == null || OnTextureGrab != null)
        {
            return;
        }

        // Past the last batch entry the grabber disables itself, and OnDisable then clears the
        // batch.
        if (this.batchProgress > this.batchBuildingIds.Length - 1) {
			this.enabled = false;
			return;
		}

		// check if texture is currenly resized or invalid
		if (!UITownMapBuildingStructure.IsTextureCorrect(batchBuildingIds[batchProgress], batchBuildingGrades[batchProgress])) {
			// next time
			return;
		}

		RequestGrabTexture(batchBuildingIds[batchProgress], batchBuildingGrades[batchProgress], OnBatchTexturesGrab);
		batchProgress++;
	}
	
	void OnEnable() {
		//Push other gameobjects to unused layer, hide level labels
		var townMapPanel = PlayerTownStructure.thisStatic.townMapPanel;
		townMapPanel.cachedTransform.SetLayerRecursively(LayerMask.NameToLayer("Building info"));
		foreach(var buildingLabel in GameObject.FindGameObjectsWithTag("buildingLabel")) {
			buildingLabel.transform.localScale = new Vector3(0, buildingLabel.transform.localScale.y, buildingLabel.transform.localScale.z);
		}
		PlayerTownStructure.thisStatic.buildingInfoCamera.enabled = true;
	}
	
	void OnDisable() {
		//Return other gameobjects, show level labels
		var townMapPanel = PlayerTownStructure.thisStatic.townMapPanel;
		townMapPanel.cachedTransform.SetLayerRecursively(LayerMask.NameToLayer("NGUI"));
		foreach(var buildingLabel in GameObject.FindGameObjectsWithTag("buildingLabel")) {
			// The label's x scale is restored from its y scale, so labels are taken to be
			// uniformly scaled.
			buildingLabel.transform.localScale = new Vector3(buildingLabel.transform.localScale.y, buildingLabel.transform.localScale.y, buildingLabel.transform.localScale.z);
		}
		PlayerTownStructure.thisStatic.buildingInfoCamera.enabled = false;
		batchBuildingIds = null;
		batchBuildingGrades = null;
		OnBatchTexturesGrab = null;
	}
	
	void OnPostRender() {
		if(OnTextureGrab == null) return;
		
		Texture2D texture = base.camera.targetTexture.GetTexture2D();
		texture.wrapMode = TextureWrapMode.Clamp;
		texture.filterMode = FilterMode.Trilinear;
		
		// After the callback, the building goes back to the user's own grade and the pending
		// callback is cleared. A single request disables the grabber here, while a batch lets
		// Update carry on.
		OnTextureGrab(buildingId, buildingGrade, texture);
		var building = UITownMapBuildingStructure.buildings[buildingId];
		var userBuilding = models.user.UserModel.Instance.GetBuildingWithId(buildingId);
		building.SetGradeTexture(userBuilding.grade);
		OnTextureGrab = null;

		if (OnBatchTexturesGrab == null)
        {
            this.enabled = false;
        }
	}
}
