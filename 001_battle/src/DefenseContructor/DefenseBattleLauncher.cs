/*
 * Switches the defense constructor scene between editing and a test battle against the player's
 * own defense. Launch turns the user's data and the editor's current snapshot of placed nodes into
 * a LevelModel and a BattleModel, gives them to CuteTowers, hides the editor objects, shows the
 * battle objects and copies the editor camera's target to the battle camera. BackToEditor undoes
 * this: it de-initialises the battle, resets the enemy gates, removes leftover effects and copies
 * the battle camera's target back. Both methods return at once if their target mode is already
 * active, and both do nothing else outside play mode.
 */
using UnityEngine;
using System.Collections.Generic;
using models.user;
using models.content.level;
using Rendering;
using models.user.defense;
using models.content.building;
using models.user.battle;
using PingSingleton = PingServer;

namespace DefenseContructor
{
public class DefenseBattleLauncher : MonoBehaviour {

	public static void Launch()
    {
        var references = DefenseSceneReferences.thisStatic;

        // An active battle means a launch has already happened, so a second call is a no-op.
        if (null != references.battle_stuff && references.battle_stuff.activeSelf)
        {
            return;
        }

        PingSingleton.instance.pingInterval = 30;
        // The ping interval is set even in edit mode, before this check.
        if (!Application.isPlaying)
            return;

        var editor = GameObject.FindObjectOfType<DefenseEditor>();
        // Clearing the selection before the snapshot is taken keeps editor selection state out of
        // the battle.
        editor.SelectNode(null);

        #region level model

        var building = UserModel.Instance.GetBuildingWithId(11);
        var building_content = BuildingModel.GetById(11);
        // Building grades are 1-based, so grade n reads index n - 1 of the content grades.
        var grade = building_content.grades[building.grade - 1];

        var def_units = new List<models.content.level.UnitGrade>();

        var unit_ids = UserModel.Instance.GetTopUnits();
        foreach (var id in unit_ids)
        {
            var unit = new models.content.level.UnitGrade();
            var unit_defs = UserModel.Instance.GetUnitById(id);
            unit.id = unit_defs.id;
            unit.healthGrade = unit_defs.healthGrade;
            unit.attackGrade = unit_defs.attackGrade;
            unit.speedGrade = unit_defs.speedGrade;
            def_units.Add(unit);
        }

        var defense_objects = editor.GetSnapshot();
        // The set keeps one entry per tower unit id. Ten towers of the same kind add that unit's
        // grades once. Tower entries copy only the health and attack grades, unlike the top units.
        HashSet<int> towers_ids = new HashSet<int>();
        foreach(var node in defense_objects)
        {
            if (node.object_type == (int)DefenseModel.NodeType.tower)
            {
                towers_ids.Add(node.object_id);
            }
        }
        foreach(var id in towers_ids)
        {
            var unit = new models.content.level.UnitGrade();
            var unit_defs = UserModel.Instance.GetUnitById(id);
            unit.id = unit_defs.id;
            unit.healthGrade = unit_defs.healthGrade;
            unit.attackGrade = unit_defs.attackGrade;
            def_units.Add(unit);
        }

        // The level id is int.MaxValue, and the same value goes to the battle model and to
        // SetCampaign, which keeps the three in step. The map size and nexus coordinates are
        // fixed, and both nexuses share the grade's nexus health, or 100 when it is unset.
        LevelModel level_model = new LevelModel
        {
            levelId = int.MaxValue,
            mapX = 92,
            mapY = 9,
            playerNexus = new Nexus
            {
                health = grade.nexusHealth ?? 100,
                x = 8,
                y = 4,
            },
            enemyNexus = new Nexus
            {
                health = grade.nexusHealth ?? 100,
                x = 84,
                y = 4,
            },
            towers = new List<Unit>(),
            obstacles = new List<Obstacle>(),
            grades = def_units,
        };
        level_model.Save();

        #endregion


        #region battle model

        // The wave delay defaults to 30 and the enemy economics level to 1 when the grade leaves
        // them unset.
        var waves_delay = grade.wavesDelay ?? 30;

        BattleModel battle_model = new BattleModel
        {
            levelId = int.MaxValue,
            playerUnits = UserModel.Instance.GetPlayerUnits(),
            economicsLevel = UserModel.Instance.progress.level,
            enemyEconomicsLevel = grade.economicsLevel ?? 1,
            playerNexusHealth = level_model.playerNexus.health,
            enemyNexusHealth = level_model.enemyNexus.health,
            enemyDefense = new DefenseModel
            {
                waves = UserModel.Instance.defense2.waves,
                objects = editor.GetSnapshot().ToArray(),
            },
            enemyWavesDelay = waves_delay,
        };

        #endregion


        CuteTowers.SetCampaign(int.MaxValue);
        CuteTowers.SetBattle(battle_model, null);

        ProjectSettingsDbAnalytics.NewEvent_DefenseConstructor("try");

        AudioSingleton.instance.earsTransform = Camera.main.transform;

        references.InitBattle();

        var editor_stuff = references.editor_stuff;
        var battle_stuff = references.battle_stuff;
        var cuteTowers = references.cuteTowers;

        // auto_start is turned off before the object is activated and Init is called, so
        // CuteTowers is started by Init here.
        cuteTowers.auto_start = false;
        var defenseCamera = references.defenseCamera;

        if (DefenseNode.circle != null)
            DefenseNode.circle.gameObject.SetActive(false);
        if (DefenseNode.button_go != null)
            DefenseNode.button_go.SetActive(false);

        editor_stuff.SetActive(false);
        battle_stuff.SetActive(true);
        cuteTowers.gameObject.SetActive(true);
        cuteTowers.enabled = true;

        // The flag marks the running battle as a test of the constructed defense.
        DefenseSceneReferences.is_test_battle = true;

        cuteTowers.Init();
        cuteTowers.uiBattlePlayer.battlePanel.SetActive(true);
        cuteTowers.uiBattlePlayer.hudPanel.SetActive(true);
        cuteTowers.uiBattlePlayer.minimapNode.gameObject.SetActive(true);
        cuteTowers.uiBattlePlayer.HideSpellsShowDefenseEnd();

        PVPEnemy.thisStatic.leaderboardsButton.gameObject.SetActive(false);

        var camera = references.battleCamera;
        {
            // The battle camera's top x limit is widened to 155 before the editor camera's target
            // is copied and clamped into range.
            camera.topPosition.x = 155;
            camera.target_position = defenseCamera.target_position;
            camera.ClampTarget();
        }

        var battle_music = AudioSingleton.instance.LoadMusicByLevel(Application.loadedLevel);
        AudioSingleton.instance.PlayMusic(battle_music, true);

        if (references.editor_stuff != null)
            editor_stuff.SetActive(false);

        AudioSingleton.instance.earsTransform = Camera.main.transform;
    }

    public static void BackToEditor()
    {
        var references = DefenseSceneReferences.thisStatic;

        if (null != references.editor_stuff && references.editor_stuff.activeSelf)
        {
            return;
        }

        PingSingleton.instance.pingInterval = 30;
        if (!Application.isPlaying)
            return;

        // Listening moves back to the audio singleton while the scene swaps, and to the defense
        // camera at the end.
        AudioSingleton.instance.earsTransform = AudioSingleton.instance.transform;

        references.InitDefense();

        var editor_stuff = references.editor_stuff;
        var battle_stuff = references.battle_stuff;
        var cuteTowers = references.cuteTowers;
        cuteTowers.Deinit();

        var enabler = GameObject.FindObjectOfType<EnvironmentSettings>();
        if (enabler != null)
        {
            // Gate objects hidden during the battle are shown again, and the "Open" animator
            // integer is reset to 0 so the gates return to their closed state.
            if (enabler.enemyGatesDisable != null)
            {
                for (int i = 0; i < enabler.enemyGatesDisable.Length; ++i)
                {
                    enabler.enemyGatesDisable[i].SetActive(true);
                }
            }

            if (enabler.enemyGates != null)
            {
                Animator enemyGatesAnim = enabler.enemyGates.GetComponent<Animator>();
                if (enemyGatesAnim != null)
                {
                    int animId = Animator.StringToHash("Open");
                    enemyGatesAnim.SetInteger(animId, 0);
                }
            }
        }
        
        var camera = references.battleCamera;

        battle_stuff.SetActive(false);
        editor_stuff.SetActive(true);

        
        var defenseCamera = references.defenseCamera;
        {
            // The editor camera keeps looking at the same spot the battle camera last showed,
            // clamped to the editor's limits.
            defenseCamera.target_position = camera.target_position;
            defenseCamera.ClampTarget();
        }

        // Only root-level effect objects are destroyed. Effects parented to other objects are left
        // alone.
        var effects = GameObject.FindObjectsOfType<UnitSettingsEffects>();
        foreach (var effect in effects)
            if(effect.transform.parent == null)
                GameObject.Destroy(effect.gameObject);

        GameObject pvp_gates_broken = GameObject.Find("PvP_gates_broken(Clone)");
        if(pvp_gates_broken != null)
        {
            GameObject.Destroy(pvp_gates_broken);
        }

        // The ping is sent right away instead of waiting for the next interval.
        PingSingleton.instance.SendPing();

        var editor_music = AudioSingleton.instance.LoadMusicByLevel(Application.loadedLevel);
        AudioSingleton.instance.PlayMusic(editor_music, true);

        if (references.battle_stuff != null)
            battle_stuff.SetActive(false);

        AudioSingleton.instance.earsTransform = defenseCamera.transform;
    }

    void Awake()
    {
        PingSingleton.instance.pingInterval = 30;
    }
}
}
