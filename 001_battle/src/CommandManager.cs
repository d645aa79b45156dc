using System;
using System.Collections.Generic;

/// <summary>
/// Keeps the server address and the client that sends every command, and tracks the commands
/// waiting for their reply.
/// </summary>
public static class CommandManager
{
	/// <summary>
	/// The game server's base address: the GAME_SERVER_URL environment variable, or this machine's
	/// port 8080 without it. Paths are appended to it as the commands name them.
	/// </summary>
	public static string serverUrl = (Environment.GetEnvironmentVariable("GAME_SERVER_URL") ?? "http://127.0.0.1:8080/").TrimEnd('/');

	private static RestClient _client;

	public static RestClient client
	{
		get
		{
			if (_client == null || _client.baseUrl != serverUrl)
				_client = new RestClient(serverUrl);
			return _client;
		}
	}

	private static List<object> pending = new List<object>();

	/// <summary>
	/// The latest command still waiting for its reply, or null.
	/// </summary>
	public static object commandInProgress
	{
		get
		{
			return pending.Count > 0 ? pending[pending.Count - 1] : null;
		}
	}

	public static void Started(object command)
	{
		pending.Add(command);
		RefreshWaiting();
	}

	public static void Finished(object command)
	{
		pending.Remove(command);
		RefreshWaiting();
	}

	/// <summary>
	/// Forgets the commands in flight. Their replies are still applied when they come.
	/// </summary>
	public static void Reset()
	{
		pending.Clear();
		RefreshWaiting();
	}

	private static void RefreshWaiting()
	{
		if (null != ProjectSettingsSceneLoader.thisStatic)
			ProjectSettingsSceneLoader.thisStatic.waitForResponse = pending.Count > 0;
	}
}
