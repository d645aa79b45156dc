/*
 * Posts the whole defense node array with no other action and accepts the server's wallet and node
 * array in return. It shares this reply type with the buy, repair and sell commands.
 */
using models.user;
using models.user.defense;
using System;

namespace Command.user
{
	public class DefenseSyncCommand : CommandBase<DefenseSyncResult>
	{
		public DefenseSyncCommand(DefenseNodeModel[] nodes) : base(CommandMethod.POST)
		{
			this.data = new Data { nodes = nodes };
		}

		protected override string GetPath()
		{
			return "/defense/sync";
		}

		protected override void OnSuccess(DefenseSyncResult result, Action callback)
		{
			UserModel.Instance.wallet = result.wallet;
			UserModel.Instance.defense2.objects = result.nodes;
			callback();
		}

		public class Data
		{
			public DefenseNodeModel[] nodes;

			public Data()
			{
			}
		}
	}
}
