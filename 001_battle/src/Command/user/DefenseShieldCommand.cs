/*
 * Buys a shield; a duration of 24 requests "/shield/24". The reply sets defenseDate and the
 * crystal balance.
 */
using models.user;
using System;

namespace Command.user
{
	public class DefenseShieldCommand : CommandBase<DefenseShieldResult>
	{
		public int duration;

		public DefenseShieldCommand(int duration)
		{
			this.duration = duration;
		}

		protected override string GetPath()
		{
			return "/shield/" + this.duration;
		}

		protected override void OnSuccess(DefenseShieldResult result, Action callback)
		{
			Server.UpdateContent(result.contentVersion);
			UserModel userModel = UserModel.Instance;
			userModel.defenseDate = result.defenseDate;
			// Only the crystal balance changes; the other wallet fields stay as they are.
			userModel.wallet.crystal = result.crystal;
			callback();
		}
	}
}
