using System.Collections.Generic;
using models.user;
using UnityEngine;

/// <summary>
/// The player's settings and the per-player values kept for this run. Sound, music and building
/// captions start from the PlayerPrefs keys their toggles save to.
/// </summary>
public static class ProjectSettingsUser
{
	public static bool soundOff = PlayerPrefs.GetInt("sound", 1) == 0;
	public static bool musicOff = PlayerPrefs.GetInt("music", 1) == 0;
	public static bool hideBuildingCaptions = PlayerPrefs.GetInt("Building Captions", 1) == 0;

	/// <summary>
	/// Skips the intro video once; the video step clears it again.
	/// </summary>
	public static bool skipGIVideo;

	public static bool cheats;

	/// <summary>
	/// Wins in the current session; a new session token resets it.
	/// </summary>
	public static int battleWinCount;

	public static bool inboxChecked;

	/// <summary>
	/// Crystal rewards per league, from registration, sync or the season end.
	/// </summary>
	public static int[][] seasonRewards;
	public static int pvpSeasonPosition;
	public static int pvpSeasonCrystalReward;

	public static List<DefenseLogModel> defenseLogList;
	public static List<DefenseLogModel> attackLogList;
}
