using System;
using battle.Utilities;
using models.user;
using models.user.queue;

/// <summary>
/// Ends a battle with the actions not reported yet; the server checks the result and returns the
/// player's state after it.
/// </summary>
public class BattleVerifyCommand : CommandBase<BattleVerifyResult>
{
	public string battleId;

	public BattleVerifyCommand(string battleId, PlayerActions actions) : base(CommandMethod.POST)
	{
		this.battleId = battleId;
		data = actions;
	}

	/// <summary>
	/// The stars the player's actions claim.
	/// </summary>
	public int? starsCount
	{
		get
		{
			return ((PlayerActions)data).starsCount;
		}
	}

	protected override string GetPath()
	{
		return "/battle/" + battleId + "/verify";
	}

	protected override void OnSuccess(BattleVerifyResult result, Action callback)
	{
		Server.UpdateContent(result.contentVersion);
		UserModel userModel = UserModel.Instance;
		if (result.progress != null)
			userModel.progress = result.progress;
		if (result.wallet != null)
			userModel.wallet = result.wallet;
		userModel.rating = result.rating;
		if (result.spells != null)
			userModel.spells = result.spells;
		if (result.unitCounts != null)
		{
			foreach (EntityCount count in result.unitCounts)
				userModel.GetUnitById(count.id).count = count.count;
		}
		if (result.missionInfo != null)
		{
			int index = userModel.missionInfo.IndexOf(userModel.GetMissionInfo(result.missionInfo.id));
			userModel.missionInfo[index] = result.missionInfo;
		}
		userModel.dailyPve = result.dailyPve;
		userModel.dailyPvp = result.dailyPvp;
		callback();
	}
}
