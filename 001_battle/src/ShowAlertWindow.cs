/*
 * On click, puts the set text into the alert label and activates the alert window through the
 * scene's WindowsPanel.
 */
using UnityEngine;

public class ShowAlertWindow : MonoBehaviour {
	public Window windowAlert;
	public UILabel labelText;
	public string text;
	
	private WindowsPanel windowsPanel;
	
	void Awake() {
		windowsPanel = FindObjectOfType<WindowsPanel>();
	}
	
	void OnClick() {
		labelText.text = text;
		windowsPanel.Activate(windowAlert);
	}
}
