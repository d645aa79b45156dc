using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Opens windows one over the other. Activate shows a window and hides the one below it; Back
/// returns to the one below; Close ends them all. Closing takes closeDelay real seconds, the time
/// the shared group's UtilityDeactivateDelayed waits before it hides the group; IsLogicallyOpen
/// turns false at once, IsOpen and IsOpenForTooltips only when the group is hidden. The callback
/// given to Activate runs when that window is closed.
/// </summary>
public class WindowsPanel : MonoBehaviour
{
	public WindowsSharedGroup sharedGroup;
	public float closeDelay = 0.3f;

	/// <summary>
	/// Raised each time the panel has finished closing.
	/// </summary>
	public event Action OnClose;

	private class OpenWindow
	{
		public Window window;
		public Action onClose;
	}

	private List<OpenWindow> openWindows = new List<OpenWindow>();
	private List<Action> closeCallbacks = new List<Action>();
	private bool closing;
	private bool finishing;

	public bool IsLogicallyOpen
	{
		get { return openWindows.Count > 0 && !closing; }
	}

	public bool IsOpen
	{
		get { return openWindows.Count > 0 || sharedGroup.gameObject.activeSelf; }
	}

	/// <summary>
	/// Tooltips wait for this to turn false, so it stays true until the closing has ended.
	/// </summary>
	public bool IsOpenForTooltips
	{
		get { return IsOpen; }
	}

	public void Activate(Window window, Action onClose = null)
	{
		if (closing)
		{
			FinishClose();
		}
		if (openWindows.Count > 0 && openWindows[openWindows.Count - 1].window == window)
		{
			return;
		}
		// A window already further down comes to the top instead of being stacked twice.
		openWindows.RemoveAll(w => w.window == window);
		if (openWindows.Count > 0)
		{
			openWindows[openWindows.Count - 1].window.gameObject.SetActive(false);
		}
		openWindows.Add(new OpenWindow { window = window, onClose = onClose });
		sharedGroup.gameObject.SetActive(true);
		// The group's delayed deactivation is the closing; it waits until Close asks for it.
		UtilityDeactivateDelayed delayed = sharedGroup.GetComponent<UtilityDeactivateDelayed>();
		if (delayed != null)
		{
			delayed.enabled = false;
		}
		Show(window);
	}

	/// <summary>
	/// Closes the top window and shows the one below; with one window left it closes the panel.
	/// </summary>
	public void Back(Action callback = null)
	{
		if (openWindows.Count < 2 || closing)
		{
			Close(callback);
			return;
		}
		OpenWindow top = openWindows[openWindows.Count - 1];
		openWindows.RemoveAt(openWindows.Count - 1);
		top.window.gameObject.SetActive(false);
		Show(openWindows[openWindows.Count - 1].window);
		if (top.onClose != null)
		{
			top.onClose();
		}
		if (callback != null)
		{
			callback();
		}
	}

	/// <summary>
	/// Closes every window; callback runs once the closing has ended.
	/// </summary>
	public void Close(Action callback = null)
	{
		if (callback != null)
		{
			closeCallbacks.Add(callback);
		}
		if (!sharedGroup.gameObject.activeSelf)
		{
			FinishClose();
			return;
		}
		closing = true;
		UtilityDeactivateDelayed delayed = sharedGroup.GetOrAddComponent<UtilityDeactivateDelayed>();
		delayed.delay = closeDelay;
		delayed.enabled = true;
	}

	/// <summary>
	/// Ends the closing at once: hides the windows and the shared group and runs the callbacks.
	/// </summary>
	public void FinishClose()
	{
		if (finishing)
		{
			return;
		}
		finishing = true;
		closing = false;
		UtilityDeactivateDelayed delayed = sharedGroup.GetComponent<UtilityDeactivateDelayed>();
		if (delayed != null)
		{
			delayed.enabled = false;
		}
		var closed = new List<OpenWindow>(openWindows);
		openWindows.Clear();
		if (sharedGroup.gameObject.activeSelf)
		{
			sharedGroup.gameObject.SetActive(false);
		}
		for (int i = closed.Count - 1; i >= 0; i--)
		{
			closed[i].window.gameObject.SetActive(false);
			if (closed[i].onClose != null)
			{
				closed[i].onClose();
			}
		}
		var callbacks = new List<Action>(closeCallbacks);
		closeCallbacks.Clear();
		finishing = false;
		if (closed.Count > 0 && OnClose != null)
		{
			OnClose();
		}
		foreach (Action callback in callbacks)
		{
			callback();
		}
	}

	/// <summary>
	/// The header is cleared before the window shows: its own OnEnable may write one, else its
	/// header key does; a window with neither shows none.
	/// </summary>
	private void Show(Window window)
	{
		sharedGroup.headerLabel.text = "";
		window.gameObject.SetActive(true);
		RefreshSharedGroup();
	}

	private void RefreshSharedGroup()
	{
		Window top = openWindows[openWindows.Count - 1].window;
		sharedGroup.backButton.gameObject.SetActive(top.useBackButton);
		if (top.useHeader && !string.IsNullOrEmpty(top.header))
		{
			sharedGroup.headerLabel.text = Localization.Get(top.header);
		}
	}

	void Awake()
	{
		sharedGroup.panel = this;
	}

	/// <summary>
	/// The header is read every frame, since a window may set it after Activate.
	/// </summary>
	void LateUpdate()
	{
		if (openWindows.Count > 0 && !closing)
		{
			Window top = openWindows[openWindows.Count - 1].window;
			if (top.useHeader && !string.IsNullOrEmpty(top.header))
			{
				sharedGroup.headerLabel.text = Localization.Get(top.header);
			}
		}
	}
}
