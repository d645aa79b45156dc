/*
 * Returns the player from the defense editor to the town scene, asking for confirmation first
 * unless the tutorial is running or the defense has already been tested.
 */
using UnityEngine;
using DefenseContructor;

public class DefenseBack2Town : MonoBehaviour 
{
    public UITownYesNoWindow yesNoWindow;

    void BackToTown()
    {
        var editor = FindObjectOfType<DefenseEditor>();
        // The editor is hidden before the town scene loads.
        editor.gameObject.SetActive(false);
        ProjectSettingsSceneLoader.thisStatic.LoadLevel(ProjectSettingsDbScenes.GetName(ProjectSettingsDbScenes.Type.Town));
    }

    public void OnClick()
    {
        if (PlayerTownStructure.IsTutorial || TutorialActions.defenseTested)
        {
            BackToTown();
        }
        else if (!yesNoWindow.gameObject.activeSelf)
        {
            yesNoWindow.Show("ARE_YOU_SURE", "ARE_YOU_SURE_BACK_TO_TOWN", BackToTown);
        }
    }
}
