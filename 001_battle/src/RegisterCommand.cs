using System;
using models.user;

/// <summary>
/// Registers a new player. The token it returns signs the player in from now on; the reply and
/// the new user are also saved for the offline tutorial, which starts right after.
/// </summary>
public class RegisterCommand : CommandBase<RegisterResult>
{
	public RegisterCommand() : base(CommandMethod.POST)
	{
		data = new Data { udid = Server.openUdid };
	}

	protected override string GetPath()
	{
		return "/register";
	}

	protected override void OnSuccess(RegisterResult result, Action callback)
	{
		Server.token = result.token;
		UserModel userModel = UserModel.Instance;
		if (result.buildings != null)
			userModel.buildings = result.buildings;
		if (result.wallet != null)
			userModel.wallet = result.wallet;
		ProjectSettingsUser.seasonRewards = result.seasonRewards;
		OfflineTutorial.SaveRegisterResult(result);
		OfflineTutorial.SaveUserModel(userModel);
		callback();
	}

	public class Data
	{
		public string udid;
	}
}
