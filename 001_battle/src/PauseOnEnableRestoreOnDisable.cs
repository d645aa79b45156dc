using UnityEngine;

/// <summary>
/// Pauses the game while its object (a fader or a purchase window) is shown, and restores the
/// time scale when it is hidden.
/// </summary>
public class PauseOnEnableRestoreOnDisable : MonoBehaviour
{
	void OnEnable()
	{
		TimeManager.Pause();
	}

	void OnDisable()
	{
		TimeManager.Unpause();
	}
}
