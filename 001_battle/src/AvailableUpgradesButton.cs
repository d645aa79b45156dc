/*
 * Upgrade-count button: a positive count shows the badge and sets the blink interval to 3 instead
 * of 15, and a click activates the upgrades window.
 */
using UnityEngine;

public class AvailableUpgradesButton : MonoBehaviour
{
	public UISprite badge;

	public UILabel badgeLabel;

	public BlinkAnimation blinkAnimation;

	public void SetBadgeValue(int value)
	{
		badgeLabel.text = value.ToString();
		badge.cachedGameObject.SetActive(value > 0);
		if (value <= 0)
		{
			blinkAnimation.interval = 15f;
		}
		else
		{
			blinkAnimation.interval = 3f;
		}
	}

	private void OnClick()
	{
		Object.FindObjectOfType<WindowsPanel>().Activate(PlayerTownStructure.thisStatic.upgradesWindow.GetComponent<Window>());
	}
}
