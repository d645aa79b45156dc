/*
 * Shared base for filling a resource by a percent. The path is "/fill/{type}/{percent}", and on
 * success the chosen resource balance and then the crystal balance are replaced from the reply.
 */
using models.user;
using System;

namespace Command.user
{
	public abstract class FillCommandBase : CommandBase<FillResult>
	{
		public ResourceType type;

		public int percent;

		public FillCommandBase(ResourceType type, int percent)
		{
			this.type = type;
			this.percent = percent;
		}

		protected override string GetPath()
		{
			// The percent goes into the path unchanged, so 50 makes the path end in "/50"; no
			// range check is made here.
			return string.Concat(new object[] { "/fill/", (int)this.type, "/", this.percent });
		}

		protected override void OnSuccess(FillResult result, Action callback)
		{
			Server.UpdateContent(result.contentVersion);
			UserModel userModel = UserModel.Instance;
			switch (type)
			{
				case ResourceType.Gold:
				{
					userModel.wallet.gold = result.gold.Value;
					break;
				}
				case ResourceType.Food:
				{
					userModel.wallet.food = result.food.Value;
					break;
				}
				case ResourceType.Wood:
				{
					userModel.wallet.wood = result.wood.Value;
					break;
				}
				case ResourceType.Stone:
				{
					userModel.wallet.stone = result.stone.Value;
					break;
				}
			}
			// The crystal balance is replaced for every type, including types the switch does not
			// match.
			userModel.wallet.crystal = result.crystal;
			callback();
		}
	}
}
