using UnityEngine;

/// <summary>
/// Opens the campaign map chooser from the town screen.
/// </summary>
public class UITownCampaignButton : MonoBehaviour 
{
	
  private WindowsPanel windowsPanel;
  
  /// <summary>
  /// Called with the siege button's RefreshCost when the battle squad changes. Campaign missions
  /// have no start price in the content (only the siege has pvpChangePrice), so nothing changes.
  /// </summary>
  public void RefreshCost()
  {
  }

  void OnClick()
  {
    // This runs before Activate so the chooser opens with refreshed unlock state.
    MockMapUnlocker.RefreshUnlockedLevels();
    WindowsPanel panel = FindObjectOfType(typeof(WindowsPanel)) as WindowsPanel;
    
    panel.Activate(PlayerTownStructure.thisStatic.mapChooserWindow);
  }
}
