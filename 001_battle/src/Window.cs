using UnityEngine;

/// <summary>
/// One window of the windows panel. WindowsPanel.Activate shows it over the others; the panel's
/// shared group gives it the header (the localization key header, while useHeader is set) and
/// the back button (while useBackButton is set).
/// </summary>
public class Window : MonoBehaviour
{
	public string header;
	public bool useHeader = true;
	public bool useBackButton = false;
}
