/*
 * Tab button that asks the window to select its index when its UIToggle switches on; switching off
 * does nothing.
 */
using UnityEngine;

public class UITownDefenseLogWindowTab : MonoBehaviour
{
	[HideInInspector]
	public int index;
	[HideInInspector]
	public UITownDefenseLogWindow window;
	UIToggle toggle;

	void Awake ()
	{
		toggle = GetComponent<UIToggle>();
		EventDelegate.Add(toggle.onChange, StateChange);
	}

	void OnDestroy ()
	{
		EventDelegate.Remove(toggle.onChange, StateChange);
	}

	void StateChange ()
	{
		if (UIToggle.current.value) {
			window.SelectTab(index);
		}
	}
}
