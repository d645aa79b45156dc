/*
 * Posts the cell to repair together with the current node array, then takes the wallet and node
 * array from the reply, as the other defense commands do.
 */
using models.user;
using models.user.defense;
using System;

namespace Command.user
{
	public class DefenseRepairCommand : CommandBase<DefenseSyncResult>
	{
		public DefenseRepairCommand(int x, int y, DefenseNodeModel[] nodes) : base(CommandMethod.POST)
		{
			// The x and y arguments are sent as repairX and repairY.
			this.data = new Data { repairX = x, repairY = y, nodes = nodes };
		}

		protected override string GetPath()
		{
			return "/defense/repair";
		}

		protected override void OnSuccess(DefenseSyncResult result, Action callback)
		{
			UserModel.Instance.wallet = result.wallet;
			UserModel.Instance.defense2.objects = result.nodes;
			callback();
		}

		public class Data
		{
			public int repairX;

			public int repairY;

			public DefenseNodeModel[] nodes;

			public Data()
			{
			}
		}
	}
}
