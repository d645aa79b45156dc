/*
 * On click, logs a failed PvP event when the battle has no campaign level id, otherwise a failed
 * campaign event, then loads the town scene.
 */
using UnityEngine;
using System;

public class UIBattleLoadSceneOnTap : MonoBehaviour
{
    void OnClick()
    {
        if (Rendering.CuteTowers.battle.levelId == null)
        {
            // A missing pvpMissionId defaults to 2, so 1 is sent.
            ProjectSettingsDbAnalytics.NewEvent_Pvp("failed", PlayerPrefs.GetInt("pvpMissionId", 2) - 1);
        }
        else
        {
            ProjectSettingsDbAnalytics.NewEvent_Campaign("failed", (int)Rendering.CuteTowers.battle.levelId);
        }

        ProjectSettingsSceneLoader.thisStatic.LoadLevel(ProjectSettingsDbScenes.GetName(ProjectSettingsDbScenes.Type.Town));
    }
}
