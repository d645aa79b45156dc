using UnityEngine;

/// <summary>
/// Opens one window of the windows panel, such as the spell tower's or the garrison's.
/// </summary>
public class UITownBuildingMenuWindowButton : MonoBehaviour
{
	public Window window;

	public void OpenWindow()
	{
		FindObjectOfType<WindowsPanel>().Activate(window);
	}

	void OnClick()
	{
		OpenWindow();
	}
}
