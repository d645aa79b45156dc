using System;
using System.Collections.Generic;
using models.user;
using models.user.queue;

/// <summary>
/// Starts a campaign battle with the player's unit ids as the body. Units spent on the battle and
/// training finished meanwhile come back as the new unit counts and training queue.
/// </summary>
public class PveStartCommand : CommandBase<PveStartResult>
{
	public int levelId;
	public PveBattle pveBattle = new PveBattle();

	public PveStartCommand(int levelId, List<int> playerUnits) : base(CommandMethod.POST)
	{
		this.levelId = levelId;
		pveBattle.playerUnits = playerUnits;
		data = pveBattle;
	}

	/// <summary>
	/// Example: level 3 gives "/battle/pve/3/start".
	/// </summary>
	protected override string GetPath()
	{
		return "/battle/pve/" + levelId + "/start";
	}

	protected override void OnSuccess(PveStartResult result, Action callback)
	{
		Server.UpdateContent(result.contentVersion);
		UserModel userModel = UserModel.Instance;
		userModel.wallet = result.wallet;
		if (result.unitQueue != null)
			userModel.unitTrainQueue = result.unitQueue;
		if (result.unitCounts != null)
		{
			foreach (EntityCount count in result.unitCounts)
				userModel.GetUnitById(count.id).count = count.count;
		}
		callback();
	}

	public class PveBattle
	{
		public List<int> playerUnits = new List<int>();
	}
}
