using System;
using System.Collections.Generic;
using models.user;

/// <summary>
/// Starts the attack on the chosen opponent with the player's unit ids as the body. Attacking
/// ends the player's own shield, so the server's defence date replaces it.
/// </summary>
public class PvpStartCommand : CommandBase<PvpStartResult>
{
	public PvpStartCommand(List<int> playerUnits) : base(CommandMethod.POST)
	{
		data = new Data { playerUnits = playerUnits };
	}

	protected override string GetPath()
	{
		return "/pvp/start";
	}

	protected override void OnSuccess(PvpStartResult result, Action callback)
	{
		Server.UpdateContent(result.contentVersion);
		UserModel userModel = UserModel.Instance;
		userModel.wallet = result.wallet;
		userModel.defenseDate = result.defenseDate;
		callback();
	}

	public class Data
	{
		public List<int> playerUnits;
	}
}
