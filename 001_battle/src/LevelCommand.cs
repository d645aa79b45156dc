/*
 * Sends a level number in the path, so level 5 requests "/level/5". The user's progress is then
 * replaced with the reply's.
 */
using System;

public class LevelCommand : CommandBase<LevelResult>
{
	private long level;

	public LevelCommand(int level) : base(true)
	{
		this.level = level;
	}

	protected override string GetPath()
	{
		return "/level/" + this.level;
	}

	protected override void OnSuccess(LevelResult result, Action callback)
	{
		Server.UpdateContent(result.contentVersion);
		models.user.UserModel userModel = models.user.UserModel.Instance;
		userModel.progress = result.progress;
		callback();
	}
}
