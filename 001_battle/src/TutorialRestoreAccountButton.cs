using UnityEngine;

/// <summary>
/// The town's "I already have an account" button, for a player who is shown the tutorial on a new
/// device: a tap opens the window in which an account is restored. The adventure map hides the
/// button while it is open.
/// </summary>
public class TutorialRestoreAccountButton : MonoBehaviour
{
	public HaveAccountWindow haveAccountWindow;

	void OnClick()
	{
		FindObjectOfType<WindowsPanel>().Activate(haveAccountWindow.GetComponent<Window>());
	}
}
