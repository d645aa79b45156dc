using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Opens the windows that tell the player about the server link: a client too old for the server,
/// a session active on another device, a command that failed to reach the server, and a server
/// error.
/// </summary>
public class ConnectionChecker : MonoBehaviour
{
	public static ConnectionChecker thisStatic;

	public GameObject versionUpdateWindow;
	public GameObject activeSessionWindow;
	public GameObject serverCommandFailedWindow;
	public GameObject serverErrorWindow;

	private List<Action> retries = new List<Action>();

	void Awake()
	{
		thisStatic = this;
	}

	public void OpenVersionUpdateWindow()
	{
		Open(versionUpdateWindow);
	}

	public void OpenActiveSessionWindow()
	{
		Open(activeSessionWindow);
	}

	public void OpenServerErrorWindow()
	{
		Open(serverErrorWindow);
	}

	/// <summary>
	/// retry sends the failed command again when the player taps Retry; every command that failed
	/// while the window was open is sent again.
	/// </summary>
	public void OpenServerCommandFailedWindow(Action retry = null)
	{
		if (retry != null)
			retries.Add(retry);
		Open(serverCommandFailedWindow);
	}

	/// <summary>
	/// The Retry button of the server-command-failed window. With no command to send again, the
	/// game starts over from the startup scene.
	/// </summary>
	public void Retry()
	{
		if (null != serverCommandFailedWindow)
			serverCommandFailedWindow.SetActive(false);

		var toRetry = new List<Action>(retries);
		retries.Clear();
		if (toRetry.Count == 0)
		{
			Application.LoadLevel(ProjectSettingsDbScenes.GetName(ProjectSettingsDbScenes.Type.Startup));
			return;
		}
		foreach (Action retry in toRetry)
			retry();
	}

	private void Open(GameObject window)
	{
		if (null == window)
			return;
		if (!window.activeSelf)
			Debug.Log("ConnectionChecker opens " + window.name);
		window.SetActive(true);
	}
}
