using UnityEngine;

/// <summary>
/// The connection check made once the startup screen shows: without a network, and outside the
/// offline tutorial, the server error window opens before sign-in starts.
/// </summary>
public static class ConnectionStatus
{
	public static void Init()
	{
		if (OfflineTutorial.enabled || Application.internetReachability != NetworkReachability.NotReachable)
			return;

		Debug.LogWarning("No network connection");
		if (null != ConnectionChecker.thisStatic)
			ConnectionChecker.thisStatic.OpenServerErrorWindow();
	}
}
