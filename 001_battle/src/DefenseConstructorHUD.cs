/*
 * Runs the overlay of the defense-building screen. Start finds the editor, command, wave, tutorial
 * and camera objects by type and subscribes to their events. After each select, build or sell it
 * redraws the tower and barrier count bars and the button states. The stone and wood bars show the
 * wallet held by UserModel, capped by the limit of the building with id 1. Outside the tutorial,
 * the visible menu follows the camera every frame. During the tutorial, RefreshButtons lets only
 * one group of buttons take clicks at a time.
 */
using UnityEngine;
using models.user;
using models.user.building;
using models.user.defense;
using DefenseContructor;
using JsonFx.Json;
using DevToDev;
using static Tutorial;

public class DefenseConstructorHUD : MonoBehaviour
{	
	/// <summary>
	/// Awake sets this, so it refers to the HUD that woke most recently.
	/// </summary>
	public static DefenseConstructorHUD instance;

	public DefenseNodeSetContent	buttonTrasher;
	public DefenseNodeSetContent	buttonElectro;
	public DefenseNodeSetContent	buttonMortar;
	public DefenseNodeSetContent	buttonBarrier;	
	
    public UIButton buttonTryDefense;
    public UIButton buttonTown;
    public UIButton crystalShopButton;
	
    public GameObject constructorMenu;	
    public GameObject wavesMenu;

    public UnitCountBar towerBar;
    public UnitCountBar barrierBar;

    public UIPanel resourcesPanel;
    public ResourceStructure stone;
    public ResourceStructure wood;
    public CrystalsStructure crystal;
	
    public ShowMeHow showMeHow;
	
	
	/// <summary>
	/// These references are filled by FindObjectOfType in Start. RefreshButtons and every callback
	/// below read them, so they must not run before Start.
	/// </summary>
	DefenseEditor 		    defenseEditor;
	DefenseCommands 	    defenseCommands;
	DefenseWaves 		    defenseWaves;
	DefenseTutorial 	    defenseTutorial;
	DefenseCamera		    defenseCamera;
	
	public UITownCrystalShopWindow crystalShopWindow;

	void  Awake()
	{
		instance = this;
	}

    /// <summary>
    /// The limit from the building with id 1 caps only wood and stone. Crystals get no maximum
    /// here. The current values are then copied from the same wallet.
    /// </summary>
    public void UpdateResources()
    {
        var usermodel = UserModel.Instance;
        BuildingSlot bunker = usermodel.GetBuildingWithId(1);
        int resources_limit = bunker.GetLimit();

        wood.MaximumValue = resources_limit;
        stone.MaximumValue = resources_limit;
        
        ResourceCountUpdate (usermodel.wallet);
    }
    
    /// <summary>
    /// Sets current values only and leaves the caps alone. DefenseCommands calls this after buys
    /// and sells to resync the bars with the wallet.
    /// </summary>
    public void ResourceCountUpdate (WalletModel wallet)
    {
        wood.CurrentValue = wallet.wood;
        stone.CurrentValue = wallet.stone;
        crystal.CurrentValue = wallet.crystal;
    }

    /// <summary>
    /// The selected node is ignored; any node operation just brings the constructor menu forward.
    /// </summary>
    public void MenuAction(DefenseNode selectedNode)
    {
        ShowConstructorMenu ();
    }
	
	public void ShowConstructorMenu ()
	{
		constructorMenu.SetActive (true);
		wavesMenu.SetActive (false);
		RefreshButtons ();
	}
	
	public void ShowWavesMenu ()
	{
		constructorMenu.SetActive (false);
		wavesMenu.SetActive (true);
		RefreshButtons ();
	}

	
    /// <summary>
    /// Outside an unfinished tutorial, every button is enabled. The crystal shop is the exception:
    /// it stays off while showMeHow is visible.
    /// </summary>
    public void RefreshButtons()
    {
			buttonTrasher.RefreshCostColor ();
        	buttonElectro.RefreshCostColor ();
        	buttonMortar.RefreshCostColor ();
		bool afford_tower = defenseEditor.towers_count < defenseEditor.towers_max_count;  
		bool afford_barrier = defenseEditor.barriers_count < defenseEditor.barriers_max_count;
        
        // The tutorial is treated as passed only when both conditions hold. Otherwise the locking
        // below applies while the tutorial object is active.
        bool tutorial_pass = TutorialActions.versionBeforeTutorial < 0200 && TutorialActions.defenseTested;

        if (defenseTutorial != null && defenseTutorial.gameObject.activeSelf && !tutorial_pass){
            
            // A pending cell to select locks every tutorial button, so the player must tap that
            // cell first.
            bool force_close = TutorialActions.cellToSelect != Vector2.zero;
            
            // The flags form a cascade in which at most one is true. For example, with 2 towers, 0
            // barriers and waveCount 0, towers_selectable is true and the rest are false. With 3
            // towers, barriers become selectable. With 3 barriers as well, the wave step comes
            // next, and so on.
            bool towers_selectable 		= !force_close  
												&& defenseEditor.towers_count != 3 
                                                && defenseWaves.waveCount != 1;
            bool barrier_selectable		= !force_close 
                                                && !towers_selectable
                                                && defenseEditor.barriers_count != 3 
                                                && defenseWaves.waveCount != 1;
            bool start_wave_selectable	= !force_close 
                                                && !towers_selectable 
                                                && !barrier_selectable
                                                && defenseWaves.waveCount != 3;
            bool close_selectable		= !force_close 
                                                && !towers_selectable 
                                                && !barrier_selectable 
                                                && !start_wave_selectable;
            
            buttonTrasher.collider.enabled = 	towers_selectable;
            buttonElectro.collider.enabled = 	towers_selectable;
            buttonMortar.collider.enabled = 	towers_selectable;
            
            buttonBarrier.collider.enabled = 	barrier_selectable;
            
            buttonTryDefense.collider.enabled = 	close_selectable;
            
            // Leaving for the town or opening the crystal shop is blocked throughout the tutorial.
            buttonTown.collider.enabled = false;
            crystalShopButton.collider.enabled = false;
        } else {
            buttonTrasher.collider.enabled = true;
            buttonElectro.collider.enabled = true;
            buttonMortar.collider.enabled = true;
            
            buttonBarrier.collider.enabled = true;
            
            buttonTryDefense.collider.enabled = true;
            
            buttonTown.collider.enabled = true;
            crystalShopButton.collider.enabled = null == showMeHow || !showMeHow.gameObject.activeSelf;
        }
    }
	
	/// <summary>
	/// Event subscription must happen before the bars are initialised. ShowConstructorMenu calls
	/// RefreshButtons, which needs the editor and wave references found above.
	/// </summary>
	void Start ()
	{
        defenseEditor   = FindObjectOfType<DefenseEditor>();
        defenseEditor.selectNodeCallback += defenseEditor_selectNodeCallback;
        defenseEditor.sellNodeCallback   += defenseEditor_sellNodeCallback;
        defenseEditor.cantBuildThereCallback += CantBuildThereCallback;
		
        defenseCommands = FindObjectOfType<DefenseCommands>();
        defenseCommands.nodeOperationCallback += defenseCommands_nodeOperationCallback;

        defenseWaves    = FindObjectOfType<DefenseWaves>();
        defenseWaves.OnWaveSelected     += defenseWaves_OnWaveSelected;

        defenseTutorial = FindObjectOfType<DefenseTutorial>();
        defenseCamera   = FindObjectOfType<DefenseCamera>();
		
        towerBar.SetValue(defenseEditor.towers_count, defenseEditor.towers_max_count);
        barrierBar.SetValue(defenseEditor.barriers_count, defenseEditor.barriers_max_count);
        
        buttonBarrier.SetObjectCount(defenseEditor.barriers_count, defenseEditor.barriers_max_count);
		
        ShowConstructorMenu();
		UpdateResources();
    }
	
	/// <summary>
	/// Outside the tutorial this runs every frame. A camera x above 150 shows the waves menu, and
	/// anything else shows the constructor menu. Each switch also reruns RefreshButtons.
	/// </summary>
	void LateUpdate ()
	{
        if (!PlayerTownStructure.IsTutorial) {
            if (defenseCamera.transform.position.x > 150) {
                ShowWavesMenu();
            } else {
                ShowConstructorMenu();
            }
        }
	}
	
	void defenseWaves_OnWaveSelected (int value)
	{
		ShowWavesMenu ();
	}

    /// <summary>
    /// Sets the message text for a blocked node or a reached cap. Combinations not matched here
    /// keep whatever text showMeHow already held. The message is displayed in every case.
    /// </summary>
    void CantBuildThereCallback(DefenseModel.NodeType type, DefenseNode node, DefenseEditor.BuildRestrictionReason reason)
    {
        switch (reason)
        {
            case DefenseEditor.BuildRestrictionReason.TargetNodeIsBlocked:{
                if (type == DefenseModel.NodeType.tower){
                    showMeHow.text.text = Localization.Get("SMH_DEFENSE_TOWER_NODE_BLOCKED");

                } else if (type == DefenseModel.NodeType.barrier) {
                    showMeHow.text.text = Localization.Get("SMH_DEFENSE_BARRIER_3_IN_A_ROW");
                }
                break;
            }
            case DefenseEditor.BuildRestrictionReason.MaximumIsReached:{
                if (type == DefenseModel.NodeType.tower){
                    showMeHow.text.text = Localization.Get("SMH_DEFENSE_TOWER_LIMIT_REACHED");
                    
                } else if (type == DefenseModel.NodeType.barrier) {
                    showMeHow.text.text = Localization.Get("SMH_DEFENSE_BARRIER_LIMIT_REACHED");
                }
                break;
            }
        }
        showMeHow.SetPlainText(Tutorial.TooltipMentor.male, Tutorial.TooltipMentorPosition.left, -120f);
    }

    /// <summary>
    /// Also reached with a null node when a buy fails. The node itself is not used, and the bars
    /// are redrawn from the editor counters.
    /// </summary>
    void defenseCommands_nodeOperationCallback (DefenseNode node)
    {
        MenuAction(node);
        RefreshButtons();

        towerBar.SetValue(defenseEditor.towers_count, defenseEditor.towers_max_count);
        barrierBar.SetValue(defenseEditor.barriers_count, defenseEditor.barriers_max_count);
        buttonBarrier.SetObjectCount(defenseEditor.barriers_count, defenseEditor.barriers_max_count);
    }

    void defenseEditor_selectNodeCallback (DefenseNode node)
    {
        MenuAction (node);
        RefreshButtons();
    }

    /// <summary>
    /// Towers need a confirmation that shows half the cost, truncated. For example, a stone cost of
    /// 25 gives 12.5, shown as 12. Other types are sold at once.
    /// </summary>
    void defenseEditor_sellNodeCallback (DefenseNode node)
    {
        if (node.object_type == DefenseModel.NodeType.tower){
            var spentStone = PlayerTownStructure.GetTowerCostStone(node.object_id) / 2.0f;
			var spentWood = PlayerTownStructure.GetTowerCostWood(node.object_id) / 2.0f;
            showMeHow.ConfirmTowerSell((int)spentStone, (int)spentWood,
                delegate {
                    defenseCommands.Sell(node, node.object_type);
                });
        }
        else{
            defenseCommands.Sell(node, node.object_type);
        }
    }
}
