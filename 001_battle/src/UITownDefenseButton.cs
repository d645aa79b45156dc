/*
 * On click, clears the battle flag and loads the PvP scene.
 */
using UnityEngine;

public class UITownDefenseButton : MonoBehaviour
{
  private float clickTime;
  
  void OnClick()
  {
    // Clicks within two seconds of the last accepted one are ignored.
    if (Time.realtimeSinceStartup-clickTime < 2.0f) 
      return;
    
    clickTime = Time.realtimeSinceStartup;
    
    DefenseSceneReferences.is_battle = false;
    ProjectSettingsSceneLoader.thisStatic.LoadLevel(ProjectSettingsDbScenes.GetName(ProjectSettingsDbScenes.Type.Pvp));
  }
}
