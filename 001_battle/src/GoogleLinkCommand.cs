/*
 * Posts a Google token to link the account and stores the returned Google user id after the
 * content update.
 */
using System;

public class GoogleLinkCommand : CommandBase<GoogleLinkResult>
{
	public GoogleLinkCommand(string token) : base(CommandMethod.POST, true)
	{
		data = token;
	}

	protected override string GetPath()
	{
		return "/link/google/";
	}

	protected override void OnSuccess(GoogleLinkResult result, Action callback)
	{
		Server.UpdateContent(result.contentVersion);
		models.user.UserModel userModel = models.user.UserModel.Instance;
		userModel.googleUserId = result.userId;
		callback();
	}
}
