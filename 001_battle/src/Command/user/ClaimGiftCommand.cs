/*
 * Claims one inbox gift by id and writes the returned amount into the wallet currency chosen by
 * the gift's type.
 */
using models.user;
using System;

namespace Command.user
{
	public class ClaimGiftCommand : CommandBase<ClaimGiftResult>
	{
		public InboxModel gift;

		public ClaimGiftCommand(InboxModel gift)
		{
			this.gift = gift;
		}

		protected override string GetPath()
		{
			return "/gifts/claim/" + this.gift.id;
		}

		protected override void OnSuccess(ClaimGiftResult result, Action callback)
		{
			UserModel userModel = UserModel.Instance;
			// Types 1 to 5 map to stone, wood, food, gold and crystal. The amount replaces the
			// balance rather than being added to it, and any other type leaves the wallet
			// unchanged.
			switch (gift.type)
			{
				case 1:
				{
					userModel.wallet.stone = result.amount;
					break;
				}
				case 2:
				{
					userModel.wallet.wood = result.amount;
					break;
				}
				case 3:
				{
					userModel.wallet.food = result.amount;
					break;
				}
				case 4:
				{
					userModel.wallet.gold = result.amount;
					break;
				}
				case 5:
				{
					userModel.wallet.crystal = result.amount;
					break;
				}
			}
			callback();
		}
	}
}
