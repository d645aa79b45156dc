using UnityEngine;

/// <summary>
/// The new player conversion funnel. Each step and each named event is reported to analytics the
/// first time it happens on this device; PlayerPrefs remembers what was reported.
/// </summary>
public static class DbConversion
{
	private static float sceneLoadingStartTime;

	/// <summary>
	/// True while the step has not been reported yet.
	/// </summary>
	public static bool Decide(DbConversionStep step)
	{
		return PlayerPrefs.GetInt(Key(step.ToString()), 0) == 0;
	}

	public static void Send(DbConversionStep step)
	{
		Report(step.ToString(), null);
	}

	public static void Send_SceneLoading_Start()
	{
		sceneLoadingStartTime = Time.realtimeSinceStartup;
		SendOnce("SceneLoading_Start", null);
	}

	/// <summary>
	/// Reports with the seconds since the loading started.
	/// </summary>
	public static void Send_SceneLoading_AlmostEnd()
	{
		SendOnce("SceneLoading_AlmostEnd", (int)(Time.realtimeSinceStartup - sceneLoadingStartTime));
	}

	public static void Send_SceneLoading_End()
	{
		SendOnce("SceneLoading_End", (int)(Time.realtimeSinceStartup - sceneLoadingStartTime));
	}

	public static void Send_CameraFly_1()
	{
		SendOnce("CameraFly_1", null);
	}

	public static void Send_Gates_Hit()
	{
		SendOnce("Gates_Hit", null);
	}

	public static void Send_ResultScreen()
	{
		SendOnce("ResultScreen", null);
	}

	public static void Send_ClickToTown()
	{
		SendOnce("ClickToTown", null);
	}

	private static void SendOnce(string name, int? value)
	{
		if (PlayerPrefs.GetInt(Key(name), 0) != 0)
			return;
		Report(name, value);
	}

	private static void Report(string name, int? value)
	{
		PlayerPrefs.SetInt(Key(name), 1);
		PlayerPrefs.Save();
		ProjectSettingsDbAnalytics.NewEvent("Conversion", name, value);
	}

	private static string Key(string name)
	{
		return "Conversion " + name;
	}
}
