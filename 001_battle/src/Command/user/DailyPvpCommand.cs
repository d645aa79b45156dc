/*
 * Claims the daily PvP reward and stores the returned crystal balance and dailyPvpReward, with no
 * content version update.
 */
using models.user;
using System;

namespace Command.user
{
	public class DailyPvpCommand : CommandBase<DailyResult>
	{
		public DailyPvpCommand()
		{
		}

		protected override string GetPath()
		{
			return "/daily/pvp";
		}

		protected override void OnSuccess(DailyResult result, Action callback)
		{
			UserModel userModel = UserModel.Instance;
			userModel.wallet.crystal = result.crystal;
			userModel.dailyPvpReward = result.dailyPvpReward;
			callback();
		}
	}
}
