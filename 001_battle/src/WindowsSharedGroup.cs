using UnityEngine;

/// <summary>
/// What every window of the windows panel shares: the fade behind them, the header, and the back
/// and close buttons. It is shown while a window is open; when it is deactivated (also by its
/// UtilityDeactivateDelayed at the end of the closing) the panel finishes closing its windows; hiding
/// the whole interface (the support overlay turns the UI camera off) leaves them open.
/// </summary>
public class WindowsSharedGroup : MonoBehaviour
{
	public GameObject fade;
	public UILabel headerLabel;
	public UISprite headerSprite;
	public UIButton backButton;
	public UIButton closeButton;

	[System.NonSerialized]
	public WindowsPanel panel;

	void Awake()
	{
		EventDelegate.Add(backButton.onClick, () => panel.Back());
		EventDelegate.Add(closeButton.onClick, () => panel.Close());
	}

	void OnDisable()
	{
		if (panel != null && !gameObject.activeSelf)
		{
			panel.FinishClose();
		}
	}
}
