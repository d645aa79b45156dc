using GooglePlayGames;

/// <summary>
/// Asks Google Play Games sign-in for the token that restores a player's account. GoogleToken is
/// null while the answer is awaited, then the token, or an empty string when the player is not
/// signed in to Google.
/// </summary>
public static class GoogleGetAuthTokenStatus
{
	public static string GoogleToken;

	public static void Init()
	{
		GoogleToken = null;
		PlayGamesPlatform.Instance.Authenticate((bool success) =>
		{
			string token = success ? PlayGamesPlatform.Instance.GetIdToken() : null;
			GoogleToken = token ?? string.Empty;
		}, true);
	}
}
