/*
 * Hides the battle result window, flags a return to town on close, and closes the windows panel.
 */
using UnityEngine;

using Rendering;

public class CloseBattleResultWindow : MonoBehaviour
{
	private void OnClick()
	{
		CuteTowers.thisStatic.uiBattlePlayer.resultWindow.ToggleAnimation(false);
		CuteTowers.thisStatic.uiBattlePlayer.resultWindow.goToTownAfterClose = true;

		FindObjectOfType<WindowsPanel>().Close();
	}
}
