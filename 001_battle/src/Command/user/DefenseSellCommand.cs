/*
 * Posts the cell to sell together with the current node array, then takes the wallet and node
 * array from the reply.
 */
using models.user;
using models.user.defense;
using System;

namespace Command.user
{
	public class DefenseSellCommand : CommandBase<DefenseSyncResult>
	{
		public DefenseSellCommand(int x, int y, DefenseNodeModel[] nodes) : base(CommandMethod.POST)
		{
			// The x and y arguments are sent as sellX and sellY.
			this.data = new Data { sellX = x, sellY = y, nodes = nodes };
		}

		protected override string GetPath()
		{
			return "/defense/sell";
		}

		protected override void OnSuccess(DefenseSyncResult result, Action callback)
		{
			UserModel.Instance.wallet = result.wallet;
			UserModel.Instance.defense2.objects = result.nodes;
			callback();
		}

		public class Data
		{
			public int sellX;

			public int sellY;

			public DefenseNodeModel[] nodes;

			public Data()
			{
			}
		}
	}
}
