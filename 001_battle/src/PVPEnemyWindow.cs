/*
 * Shows an opponent before a PvP fight. On enable, if a name is set, GetDefense requests a preview
 * from the server, fills unitGrades from the returned units and passes unit ids and the defense
 * layout to SetEnemyDefense. That method builds unit cards in a scrolling grid and tower and
 * barrier markers on a small map, then destroys the previous objects and refreshes the grid. The
 * visit and profile buttons stay disabled until the preview arrives, then open the town's or the
 * battle scene's windows.
 */
using UnityEngine;
using System.Collections.Generic;
using models.content;
using models.user;
using models.user.battle;
using models.user.defense;
using models.content.level;
using Rendering.Utilities;

public class PVPEnemyWindow : MonoBehaviour
{
	public UILabel labelEnemyName;
	public UILabel labelEnemyLevel;
	public UILabel labelEnemyRating;

	public UILabel labelNoDefense;
	public UILabel labelFindingEnemy;
	public UIPanel enemyInfoPanel;
	public GameObject enemyUnitsObject;
	public UIGrid enemyUnitGrid;
	public UISprite enemyUnitPrefab;
	public UIScrollView enemyScrollView;
	public UILabel labelRating;
	public UIButton visitButton;
	public UIButton profileButton;

	public UISprite enemyDefenseMap;
	public UISprite towerPrefab;
	public UISprite barrierPrefab;
		
	[HideInInspector]
	public string defense_id;
	[HideInInspector]
	public string enemy_name;
	[HideInInspector]
	public bool is_bot;

	/// <summary>
	/// These hold the current objects and the objects waiting to be destroyed. MarkOldEnemyUnits
	/// moves the first into the second, and ClearOldEnemyUnits destroys them once the new set is
	/// built.
	/// </summary>
	List<GameObject> enemyUnitList;
	List<GameObject> oldUnitList;
	List<GameObject> enemyDefenseObjectList;
	List<GameObject> oldEnemyDefenseObjectList;

	bool opponentLoaded;
	/// <summary>
	/// Grades per unit id, filled by GetDefense, read by SetEnemyDefense, then emptied in
	/// ClearOldEnemyUnits.
	/// </summary>
	Dictionary<int, UnitGrade> unitGrades;
	PreviewResult preview_result;
	
	public void SetEnemyDefense (int[] enemyUnits, DefenseModel defenseModel)
	{
		// The map image is split into a 39 by 5 tile grid used to place defense objects.
		float tileSizeX = enemyDefenseMap.width / 39f;
		float tileSizeY = enemyDefenseMap.height / 5f;
		
		MarkOldEnemyUnits ();

		UnitTypeHelperVisual unitTypeHelper = ProjectSettingsSceneLoader.unitTypeHelper;
		
		if (enemyUnits != null)
		foreach (int unitId in enemyUnits)
		{
			// An id without a stored grade gets a default UnitGrade.
			UnitGrade unitGrade = unitGrades.ContainsKey(unitId) ? unitGrades[unitId] : new UnitGrade();
			
			UnitModel unit = unitTypeHelper.GetStatsForId (unitId);
			bool isTower = UnitModel.idToType[unitId] == UnitType.Tower;
			string objectName = isTower ? "tower with hp: " : "unit with hp: ";
			int health = unit.GetHealth(unitGrade.healthGrade);
			
			GameObject instance = Instantiate (enemyUnitPrefab.gameObject) as GameObject;
			instance.SetActive (true);			
			
			// The name holds int.MaxValue minus health as 10 digits, so with the same prefix
			// higher health sorts first, e.g. health 200 gives 2147483447, ahead of health 100
			// with 2147483547.
			instance.name = objectName + (int.MaxValue - health).ToString ("d10");
			PVPEnemyUnit enemyUnit = instance.GetComponent<PVPEnemyUnit> ();
			instance.transform.parent = enemyUnitGrid.gameObject.transform;
			instance.transform.localScale = Vector3.one;
			instance.transform.localPosition = Vector3.zero;
			
			enemyUnit.portrait.spriteName = ProjectSettingsDbUnits.sprites[unitId];
			enemyUnit.typeIcon.spriteName = ProjectSettingsDbUnits.spritesTypes[unitId];
			
			enemyUnit.SetID (unitId);
			// The level shown is 1 plus the three grades, e.g. grades 2, 1 and 0 give 4.
			enemyUnit.levelLabel.text = (1 + unitGrade.healthGrade + unitGrade.attackGrade + unitGrade.speedGrade).ToString ();
			
			if (isTower)
			{
				enemyUnit.stats.SetStats (unitGrade.healthGrade, unitGrade.attackGrade);
			}
			else
			{
				enemyUnit.stats.SetStats (unitGrade.healthGrade, unitGrade.attackGrade, unitGrade.speedGrade);
			}
			
			enemyUnitList.Add (instance);			
		}

		if (defenseModel != null)
		foreach (DefenseNodeModel item in defenseModel.objects)
		{
			GameObject instance = null;		
			
			// Type 1 is a tower and type 2 a barrier; any other type is skipped.
			switch (item.object_type)
			{
			case 1 :
				instance = Instantiate (towerPrefab.gameObject) as GameObject;
				instance.SetActive (true);			
				instance.name = string.Format ("tower {0} {1}", item.x, item.y);
				break;
				
			case 2 :
				instance = Instantiate (barrierPrefab.gameObject) as GameObject;
				instance.SetActive (true);			
				instance.name = string.Format ("barrier {0} {1}", item.x, item.y);
				break;
			}
			
			if (null != instance)
			{
				instance.transform.parent = enemyDefenseMap.gameObject.transform;
				instance.transform.localScale = Vector3.one;
				instance.transform.localPosition = Vector3.zero;
				
				// x is offset by 6, both coordinates are halved, and half a tile is added, e.g. x
				// 8 and y 2 land at 1.5 tile widths and 1.5 tile heights.
				instance.transform.localPosition = new Vector3 (((item.x - 6.0f) / 2.0f + 0.5f) * tileSizeX, (item.y / 2.0f + 0.5f) * tileSizeY, 0);
				enemyDefenseObjectList.Add (instance);	
			}		
		}

		// Old objects are destroyed only after the new ones exist.
		ClearOldEnemyUnits ();		
		RefreshEnemyDefense ();
	}
	
	public void SetEnemyNameLevelRating (string name, int level, int rating)
	{
		labelEnemyName.text = name;
		labelEnemyLevel.text = level.ToString ();
		labelEnemyRating.text = rating.ToString ();
	}
	
	bool OpponentLoaded
	{
		get
		{
			return opponentLoaded;
		}
		
		set
		{
			opponentLoaded = value;
			labelFindingEnemy.gameObject.SetActive (! opponentLoaded);
			labelEnemyLevel.gameObject.SetActive (value);
			// While loading, the info panel is dimmed to 20% opacity and the finding-opponent
			// label shows.
			enemyInfoPanel.alpha = opponentLoaded ? 1 : 0.2f;
		}
	}
	
	void Awake () 
	{
		towerPrefab.gameObject.SetActive (false);
		barrierPrefab.gameObject.SetActive (false);
		enemyUnitPrefab.gameObject.SetActive (false);
		
		enemyUnitList = new List<GameObject> ();		
		oldUnitList = new List<GameObject> ();		
		enemyDefenseObjectList = new List<GameObject> ();		
		oldEnemyDefenseObjectList = new List<GameObject> ();		
		unitGrades = new Dictionary<int, models.content.level.UnitGrade> ();
	}

	void RefreshEnemyDefense () 
	{
		bool hasEnemyUnits = enemyUnitList.Count > 0;
		enemyUnitsObject.SetActive (hasEnemyUnits);
		labelNoDefense.gameObject.SetActive (! hasEnemyUnits);	
		
		UIPanel unitPanel = enemyUnitGrid.GetComponent<UIPanel> ();
		
		// Passes the cell width and card count to set up horizontal scrolling.
		unitPanel.SetHorizontalScroll (enemyUnitGrid.cellWidth, enemyUnitList.Count);
		
		enemyUnitGrid.repositionNow = true;
	}

	void MarkOldEnemyUnits ()
	{
		foreach (var obj in enemyUnitList)
		{
			oldUnitList.Add (obj);
		}
		
		enemyUnitList.Clear ();

		foreach (var obj in enemyDefenseObjectList)
		{
			oldEnemyDefenseObjectList.Add (obj);
		}
		
		enemyDefenseObjectList.Clear ();
	}

	void ClearOldEnemyUnits ()
	{
		foreach (var obj in oldUnitList)
		{
			Destroy (obj);
		}
		
		oldUnitList.Clear ();
		unitGrades.Clear ();

		foreach (var obj in oldEnemyDefenseObjectList)
		{
			Destroy (obj);
		}

		oldEnemyDefenseObjectList.Clear ();
	}

	void GetDefense()
	{
		preview_result = null;
		// Visit is hidden when the opponent is the player, and profile is hidden for bots as well;
		// both stay disabled until the preview loads.
		visitButton.gameObject.SetActive (UserModel.Instance.name != enemy_name);
		visitButton.isEnabled = false;		
		profileButton.gameObject.SetActive (UserModel.Instance.name != enemy_name && !is_bot);
		profileButton.isEnabled = false;

		OpponentLoaded = false;
	
		PreviewCommand c = new PreviewCommand (enemy_name, is_bot);
		c.Run
		(
			null,
			(result) =>
			{
				preview_result = result;
				
				BattleModel bm = result.battle;
				
				string enemyName = bm.enemyName;
				
				int level = (int)bm.enemyLevel;
				int rating = (int)bm.enemyRating;
				
				SetEnemyNameLevelRating (enemyName, level, rating);

				labelRating.gameObject.SetActive(rating > 0);
				labelRating.text = rating.ToString();
				
				int[] enemyUnits = new int[bm.enemyUnits.Count];
				unitGrades.Clear ();
				
				for (int i = 0; i < bm.enemyUnits.Count; ++ i)
				{
					UnitGrade unitGrade = new UnitGrade ();
					
					unitGrade.id = bm.enemyUnits[i].id;
					unitGrade.healthGrade = bm.enemyUnits[i].healthGrade;
					unitGrade.attackGrade = bm.enemyUnits[i].attackGrade;
					unitGrade.speedGrade = bm.enemyUnits[i].speedGrade;
					
					enemyUnits[i] = unitGrade.id;					
					// Dictionary.Add throws on a repeated key, so each unit id must appear only
					// once in the response.
					unitGrades.Add (unitGrade.id, unitGrade);
				}
				
				SetEnemyDefense (enemyUnits, result.battle.enemyDefense);
				PlayerTownStructure.thisStatic.ResourceCountUpdate (UserModel.Instance.wallet);

				OpponentLoaded = true;
				visitButton.isEnabled = true;
				profileButton.isEnabled = !is_bot;
			},
			(error) =>
			{
				// On error the window stays in its loading state with the buttons disabled, and
				// only the gold animation and resource counters are settled.
				Debug.Log (JsonFx.Json.JsonWriter.Serialize (error));
				PlayerTownStructure.thisStatic.gold.FinishAnimation ();
				PlayerTownStructure.thisStatic.ResourceCountUpdate (UserModel.Instance.wallet);
			}
		);
	}

	private void OnEnable()
	{
		preview_result = null;

		if (!string.IsNullOrEmpty (enemy_name))
		{
			GetDefense ();
		}

		// Set replaces any existing handler, so enabling the window again does not stack
		// callbacks; OnDisable removes them.
		EventDelegate.Set( visitButton.onClick, new EventDelegate.Callback(OnVisitButtonClick) );
		EventDelegate.Set( profileButton.onClick, new EventDelegate.Callback(OnProfileButtonClick) );
	}
	
	private void OnDisable()
	{
		EventDelegate.Remove( visitButton.onClick, new EventDelegate.Callback(OnVisitButtonClick) );
		EventDelegate.Remove( profileButton.onClick, new EventDelegate.Callback(OnProfileButtonClick) );
	}	
	
	void OnVisitButtonClick()
	{
		WindowsPanel panel = FindObjectOfType<WindowsPanel>();
		// In scene 1 the visit starts at once; in other scenes the windows panel closes first and
		// the visit runs in its close callback.
		if (Application.loadedLevel == 1)
		{
			PlayerMenuPopUp.Visit(enemy_name, preview_result, false);
		}
		else
		{
			panel.Close (() => {
				PlayerMenuPopUp.Visit(enemy_name, preview_result, false);
			} );
		}
	}

	void OnProfileButtonClick()
	{	
		// Scene 1 uses the town's profile window and other scenes use the battle UI's, each opened
		// with back-button support.
		if (Application.loadedLevel == 1)
		{
			Window clickedWindow = PlayerTownStructure.thisStatic.profileWindow.GetComponent<Window>();
			clickedWindow.useBackButton = true;
			PlayerTownStructure.thisStatic.profileWindow.Show(enemy_name);
		}
		else
		{
			Window clickedWindow = UIBattlePlayer.thisStatic.profile.GetComponent<Window>();
			clickedWindow.useBackButton = true;
			UIBattlePlayer.thisStatic.profile.Show(enemy_name);
		}
	}
}
