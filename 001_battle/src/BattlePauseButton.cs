/*
 * On click, finishes the delayed deactivation of whatever the windows panel has open, then opens
 * the tutorial pause window during the tutorial or the normal one otherwise, unless that window is
 * already showing.
 */
using UnityEngine;

public class BattlePauseButton : MonoBehaviour
{
	public Window pauseWindow;
	public Window pauseTutorialWindow;

	private UIButton button;

	public void SetEnabled(bool state)
	{
		GetComponent<UIButton>().isEnabled = state;
	}
	
	private void OnClick()
	{
		var wp = FindObjectOfType<WindowsPanel>();

		// has windows opened?
		if (wp != null && wp.IsOpen)
		{
			var closeOpenWindow = wp.sharedGroup.GetComponent<UtilityDeactivateDelayed>();

			// An active pause window's own deactivator is used only when the panel's shared group
			// has none.
			if (pauseWindow.gameObject.activeSelf)
			{
				if (closeOpenWindow == null)
					closeOpenWindow = pauseWindow.GetComponent<UtilityDeactivateDelayed>();
			}
			else if (pauseTutorialWindow.gameObject.activeSelf)
			{
				if (closeOpenWindow == null)
					closeOpenWindow = pauseTutorialWindow.GetComponent<UtilityDeactivateDelayed>();
			}

			if (closeOpenWindow != null)
				closeOpenWindow.Finish();
		}

		// open new window
		if (PlayerTownStructure.IsTutorial)
		{
			if (!pauseTutorialWindow.gameObject.activeSelf)
				wp.Activate(pauseTutorialWindow, null);
		}
		else if (!pauseWindow.gameObject.activeSelf)
			wp.Activate(pauseWindow, null);
	}
}
