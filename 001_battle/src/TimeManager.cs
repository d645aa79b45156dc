using UnityEngine;

/// <summary>
/// Game speed: time_scale is the battle speed chosen from states; Pause stops time and Unpause
/// brings that speed back.
/// </summary>
public static class TimeManager
{
	public static float time_scale = 1f;

	/// <summary>
	/// The speeds the battle's speed button steps through.
	/// </summary>
	public static float[] states = new float[] { 1.5f, 2f };

	public static void Pause()
	{
		Time.timeScale = 0f;
	}

	public static void Unpause()
	{
		Time.timeScale = time_scale;
	}

	/// <summary>
	/// Back to normal speed, unpaused.
	/// </summary>
	public static void Reset()
	{
		time_scale = 1f;
		Time.timeScale = 1f;
	}
}
