/*
 * Buys a defense by posting the position, building id and current node array. The wallet and the
 * defense objects are then replaced with the server's copies.
 */
using models.user;
using models.user.defense;
using System;

namespace Command.user
{
	public class DefenseBuyCommand : CommandBase<DefenseSyncResult>
	{
		public DefenseBuyCommand(int build_id, int x, int y, DefenseNodeModel[] nodes) : base(CommandMethod.POST)
		{
			this.data = new Data { x = x, y = y, build_id = build_id, nodes = nodes };
		}

		protected override string GetPath()
		{
			return "/defense/buy";
		}

		protected override void OnSuccess(DefenseSyncResult result, Action callback)
		{
			UserModel.Instance.wallet = result.wallet;
			// After this line, the local node array is whatever the server returned, not what was
			// sent.
			UserModel.Instance.defense2.objects = result.nodes;
			callback();
		}

		public class Data
		{
			public int x;

			public int y;

			public int build_id;

			public DefenseNodeModel[] nodes;

			public Data()
			{
			}
		}
	}
}
