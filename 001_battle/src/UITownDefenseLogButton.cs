/*
 * Shows a count badge that blinks while its value is positive, and opens the defense log window on
 * click.
 */
using UnityEngine;

public class UITownDefenseLogButton : MonoBehaviour
{
	public UISprite badge;
	public UILabel badgeLabel;
	public BlinkAnimation blinkAnimation;

	public void SetBadgeValue(int value)
	{
    badgeLabel.text = value.ToString();
    // At zero or below, the badge hides and blinking stops, and the stop flag follows the same
    // condition.
    badge.cachedGameObject.SetActive(value > 0);

    if (value <= 0)
      blinkAnimation.Stop();

    blinkAnimation.stop = value <= 0;
	}
	
	private void Awake()
	{
		blinkAnimation.Stop();
	}
	
	private void OnClick()
  {
    Window windowLine = PlayerTownStructure.thisStatic.defenseLogWindow.GetComponent<Window>();
    WindowsPanel windowsPanel = FindObjectOfType(typeof(WindowsPanel)) as WindowsPanel;
    
    windowsPanel.Activate(windowLine);
	}

}
