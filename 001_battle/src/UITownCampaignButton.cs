using UnityEngine;

/// <summary>
/// Opens the campaign map chooser from the town screen.
/// </summary>
public class UITownCampaignButton : MonoBehaviour 
{
	
  private WindowsPanel windowsPanel;
  
  void OnClick()
  {
    // This runs before Activate so the chooser opens with refreshed unlock state.
    MockMapUnlocker.RefreshUnlockedLevels();
    WindowsPanel panel = FindObjectOfType(typeof(WindowsPanel)) as WindowsPanel;
    
    panel.Activate(PlayerTownStructure.thisStatic.mapChooserWindow);
  }
}
