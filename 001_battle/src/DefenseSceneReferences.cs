/*
 * Scene-wide registry for a scene that holds both the defense editor and a battle preview. Awake
 * publishes itself as thisStatic and builds both sides: InitDefense and InitBattle each
 * instantiate their prefab list once under a root object, and any later call only swaps which root
 * is active. The order of the two calls depends on is_battle, and the current mode's root ends
 * active. While instantiating, each Init records components found in the prefabs into fields here
 * and into other classes' static references.
 */
using UnityEngine;
using Rendering;
using models.content;
using models.user;
using models.user.defense;
using models.user.building;

public class DefenseSceneReferences : MonoBehaviour
{
    public static DefenseSceneReferences thisStatic;
    /// <summary>
    /// Static, so it has to be set before this scene loads; DefenseLoadEditor also reads it in
    /// OnEnable.
    /// </summary>
    public static bool is_battle; // battle preview for editor as prepositions

    public static bool is_test_battle;

    /// <summary>
    /// Resources paths loaded in order; when several prefabs hold the same component type, the last
    /// one found wins.
    /// </summary>
    public string[] editorEntities;
    public string[] battleEntities;

    public CuteTowers cuteTowers;
    public GameObject editor_stuff;
    public GameObject battle_stuff;
    public DefenseConstructorHUD defenseHUD;
    public UIPanel threeDimensionalGuiPanel;
    public MockFlyingCamera mockFlyingCamera;
    public UIBattleCamera battleCamera;
    public DefenseContructor.DefenseCamera defenseCamera;

    void Awake()
    {
        thisStatic = this;
        // In battle mode the editor side is built first so that InitBattle runs last.
        if (is_battle)
        {
            InitDefense();
            InitBattle();
            if (null != editor_stuff)
            {
                editor_stuff.SetActive(false);
            }
            battle_stuff.SetActive(true);
        }
        else
        {
            InitBattle();
            InitDefense();
            if (null != battle_stuff)
            {
                battle_stuff.SetActive(false);
            }
            editor_stuff.SetActive(true);
        }
    }

    /// <summary>
    /// Builds the battle root on the first call; on later calls only activates it and hides the
    /// editor root.
    /// </summary>
    public void InitBattle()
    {
        if (null != battle_stuff)
        {
            if (null != editor_stuff)
            {
                editor_stuff.SetActive(false);
            }
            battle_stuff.SetActive(true);
            return;
        }

        // Must be on this object whenever a battle prefab contains a TooltipSystem.
        DefenseTutorial tutorial = GetComponent<DefenseTutorial>();

        battle_stuff = new GameObject("Battle");
        // The root stays inactive until Awake or a later InitBattle activates it; each child is
        // set self-active so it appears along with the root.
        battle_stuff.SetActive(false);
        foreach (string path in battleEntities)
        {
            GameObject prefab = Resources.Load<GameObject>(path) as GameObject;
            GameObject go = (GameObject)Instantiate(prefab);
            go.name = prefab.name;
            go.transform.parent = battle_stuff.transform;
            go.SetActive(true);
            CuteTowers ct = go.GetComponent<CuteTowers>();
            if (null != ct)
            {
                cuteTowers = ct;
            }
            // Inactive children are included. An instance holding a MockFlyingCamera is itself
            // deactivated after the lookup.
            MockFlyingCamera[] mfc = go.GetComponentsInChildren<MockFlyingCamera>(true);
            if (null != mfc && mfc.Length > 0)
            {
                mockFlyingCamera = mfc[0];
                go.SetActive(false);
            }
            TooltipSystem[] td = go.GetComponentsInChildren<TooltipSystem>(true);
            if (null != td && td.Length > 0)
            {
                tutorial.tooltipSystemBattle = td[0];
                // The side built last supplies the global tooltip system.
                TooltipSystem.thisStatic = td[0];
            }
            PVPEnemy[] pvp = go.GetComponentsInChildren<PVPEnemy>(true);
            if (null != pvp && pvp.Length > 0)
            {
                PVPEnemy.thisStatic = pvp[0];
            }
            UIBattlePlayer[] pl = go.GetComponentsInChildren<UIBattlePlayer>(true);
            if (null != pl && pl.Length > 0)
            {
                UIBattlePlayer.thisStatic = pl[0];
            }
            UIBattleCamera[] bc = go.GetComponentsInChildren<UIBattleCamera>(true);
            if (null != bc && bc.Length > 0)
            {
                battleCamera = bc[0];
            }
        }

        // Frees loading assets and unused resources once all prefabs are in place.
        ProjectSettingsLibraryAtlases.UnloadLoadingAssets();
        Resources.UnloadUnusedAssets();

        // Kept if already set elsewhere; otherwise the last CuteTowers found here.
        if (null == CuteTowers.thisStatic)
        {
            CuteTowers.thisStatic = this.cuteTowers;
        }
    }

    public void InitDefense()
    {
        if (null != editor_stuff)
        {
            if (null != battle_stuff)
            {
                battle_stuff.SetActive(false);
            }
            editor_stuff.SetActive(true);
            return;
        }

        // Created only when none was assigned: a cam2-layer panel at depth 3, which DefenseNode
        // uses as the parent of its destroy button.
        if (null == threeDimensionalGuiPanel)
        {
            GameObject main3DGuiPanel = new GameObject("_ dynamic instance: 3d defense gui");
            main3DGuiPanel.layer = LayerMask.NameToLayer("cam2");
            threeDimensionalGuiPanel = main3DGuiPanel.GetOrAddComponent<UIPanel>();
            threeDimensionalGuiPanel.transform.position = Vector3.zero;
            threeDimensionalGuiPanel.depth = 3;
        }

        DefenseTutorial tutorial = GetComponent<DefenseTutorial>();

        // Like the battle root, built inactive and filled only once.
        editor_stuff = new GameObject("Defense");
        editor_stuff.SetActive(false);
        foreach (string path in editorEntities)
        {
            GameObject prefab = Resources.Load<GameObject>(path) as GameObject;
            GameObject go = (GameObject)Instantiate(prefab);
            go.name = prefab.name;
            go.transform.parent = editor_stuff.transform;
            go.SetActive(true);
            TooltipSystem[] td = go.GetComponentsInChildren<TooltipSystem>(true);
            if (null != td && td.Length > 0)
            {
                tutorial.tooltipSystemEditor = td[0];
                TooltipSystem.thisStatic = td[0];
            }
            DefenseConstructorHUD[] dh = go.GetComponentsInChildren<DefenseConstructorHUD>(true);
            if (null != dh && dh.Length > 0)
            {
                tutorial.defenseHUD = dh[0];
                // Stored both on the tutorial and here.
                defenseHUD = dh[0];
            }
            DefenseContructor.DefenseCamera[] dc = go.GetComponentsInChildren<DefenseContructor.DefenseCamera>(true);
            if (null != dc && dc.Length > 0)
            {
                defenseCamera = dc[0];
            }
        }

        ProjectSettingsLibraryAtlases.UnloadLoadingAssets();
        Resources.UnloadUnusedAssets();
    }
}
