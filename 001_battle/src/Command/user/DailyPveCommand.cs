/*
 * Claims the daily PvE reward and stores the returned crystal balance and dailyPveReward, with no
 * content version update.
 */
using models.user;
using System;

namespace Command.user
{
	public class DailyPveCommand : CommandBase<DailyResult>
	{
		public DailyPveCommand()
		{
		}

		protected override string GetPath()
		{
			return "/daily/pve";
		}

		protected override void OnSuccess(DailyResult result, Action callback)
		{
			UserModel userModel = UserModel.Instance;
			userModel.wallet.crystal = result.crystal;
			userModel.dailyPveReward = result.dailyPveReward;
			callback();
		}
	}
}
