/*
 * One slot in the window's hand row. SetUnitID sets the unit and type sprites and calls Refresh,
 * which decides visibility. A unit that is not unlocked is hidden only when its building is an
 * embassy. Awake hides the label and sprites; from then on Update shows them each frame once a
 * unit is assigned, with the user's count as "x3" and the label hidden at zero.
 */
using UnityEngine;
using models.user;
using models.content.building;

public class UITownSquareWindowHandUnit : MonoBehaviour 
{
    public UILabel countLabel;
    public UISprite unitSprite;
    public UISprite typeSprite;

    [System.NonSerialized]
    public UITownSquareWindow window;
    
    /// <summary>
    /// Zero means no unit has been assigned yet; Update and OnEnable do nothing until SetUnitID
    /// runs.
    /// </summary>
    private int unitID;  
    private models.content.UnitModel model;

    private Color normalColor   = new Color(0.5f, 0.5f, 0.5f, 1f);
    private Color selectedColor = new Color(1f, 1f, 1f, 1f);
    private Color disabledColor = new Color(0.3f, 0.3f, 0.3f, 1f);
    private Color disabledFrameColor = new Color(240 / 255f, 240 / 255f, 240 / 255f, 1f);
   
    public void SetUnitID(int id) 
    {
        unitID              = id;
        unitSprite.spriteName = ProjectSettingsDbUnits.sprites[unitID];
        typeSprite.spriteName = ProjectSettingsDbUnits.spritesTypes[id];
        Refresh();
    }
    public void Refresh()
    {
        // The local model is the user data; the field this.model receives the unit's stats from
        // unitTypeHelper.
        var model = UserModel.Instance;
        this.model          = ProjectSettingsSceneLoader.unitTypeHelper.GetStatsForId(unitID);
        
        var unlocked        = model.GetUnlockedUnits();
        
        // A locked unit stays visible unless the building that provides it is one of the
        // embassies.
        if (!unlocked.Contains(unitID))
        {
            var buildingModel   = BuildingModel.GetByUnitId(unitID);
            var isEmbassyUnit = BuildingModel.embassies.Contains(buildingModel.buildingId);
            
            if (isEmbassyUnit)
            {
                gameObject.SetActive(false);
            }
            else
            {
                gameObject.SetActive(true);
            }
        }
        else
        {
           gameObject.SetActive(true);
           unitSprite.color    = selectedColor;
           var cost            = PlayerTownStructure.GetUnitCostFood(unitID, -1);
        }
        
        OnLocalize();
	}

	void Awake() 
	{
		countLabel.gameObject.SetActive(false);
		unitSprite.gameObject.SetActive(false);
        typeSprite.gameObject.SetActive(false);
	}
    
    void OnEnable() {
        if (unitID > 0)
        {
            OnLocalize();
        }
    }

	void Update() 
	{
        // Until SetUnitID runs, the elements Awake hid stay hidden.
        if (unitID < 1) return;
			
		var userUnit              = UserModel.Instance.GetUnitById(unitID);
		
		countLabel.gameObject.SetActive(true);
		unitSprite.gameObject.SetActive(true);
        typeSprite.gameObject.SetActive(true);
		countLabel.text     = userUnit.count > 0 ? "x" + userUnit.count : string.Empty;
        countLabel.gameObject.SetActive(userUnit.count > 0);
	}
    
    private void OnLocalize() {
        var key             = string.Format("UNIT_CAPTION_{0}", unitID);
        var embassyModel    = BuildingModel.GetByUnitId(unitID);
        var embassyType     = ProjectSettingsDbBuildings.GetTypeString(embassyModel.buildingId);
        var embassyKey      = string.Format("REQUIRES_NTH_LEVEL_OF_{0}", embassyType.ToUpper());

        var locale          = Localization.Get(embassyKey);
    }
}
