/*
 * Buys count copies of a spell: id 7 and count 3 request "/spell/7/buy/3". It then stores the
 * returned crystal balance and spell count.
 */
using models.user;
using System;

namespace Command.user
{
	public class BuySpellCommand : CommandBase<BuySpellResult>
	{
		private int id;

		private int count;

		public BuySpellCommand(int id, int count)
		{
			this.id = id;
			this.count = count;
		}

		protected override string GetPath()
		{
			return string.Concat(new object[] { "/spell/", this.id, "/buy/", this.count });
		}

		protected override void OnSuccess(BuySpellResult result, Action callback)
		{
			Server.UpdateContent(result.contentVersion);
			UserModel userModel = UserModel.Instance;
			userModel.wallet.crystal = result.crystal;
			// The spell is looked up by the id in the reply, not by this.id.
			userModel.GetSpellById(result.spellId).count = result.count;
			callback();
		}
	}
}
