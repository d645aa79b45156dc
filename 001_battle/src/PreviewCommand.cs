using System;

/// <summary>
/// Fetches a player's town, or a bot's, to look at without fighting.
/// </summary>
public class PreviewCommand : CommandBase<PreviewResult>
{
	public string enemyName;
	public bool isBot;

	public PreviewCommand(string enemyName, bool isBot = false)
	{
		this.enemyName = enemyName;
		this.isBot = isBot;
	}

	/// <summary>
	/// Example: bot "Bob" gives "/pvp/preview/Bob/1".
	/// </summary>
	protected override string GetPath()
	{
		return "/pvp/preview/" + enemyName + "/" + (isBot ? "1" : "0");
	}

	protected override void OnSuccess(PreviewResult result, Action callback)
	{
		Server.UpdateContent(result.contentVersion);
		callback();
	}
}
