/*
 * Shared base for collecting one produced resource. The path carries the resource type, and on
 * success the matching balance and its time field are taken from the reply. Before each overwrite,
 * any gain is reported to DevToDevSDK as a bonus accrual, except during the tutorial or for tester
 * accounts. Notifications are refreshed once the wallet has changed.
 */
using DevToDev;
using models.user;
using System;

namespace Command.user
{
	public abstract class CollectCommandBase : CommandBase<CollectResult>
	{
		/// <summary>
		/// Set by the subclass constructor; it selects both the path and the wallet fields that are
		/// updated.
		/// </summary>
		public ResourceType type;

		public CollectCommandBase(ResourceType type)
		{
			this.type = type;
		}

		protected override string GetPath()
		{
			return "/collect/" + (int)this.type;
		}

		protected override void OnSuccess(CollectResult result, Action callback)
		{
			Server.UpdateContent(result.contentVersion);
			UserModel userModel = UserModel.Instance;
			WalletModel walletModel = userModel.wallet;
			switch (type)
			{
				case ResourceType.Gold:
				{
					// The gain is the reply value minus the current balance, so it must be
					// computed before the assignment below. With 120 held and 200 returned, 80 is
					// reported; a gain of zero or a drop reports nothing.
					if (!PlayerTownStructure.IsTutorial && !userModel.tester && result.gold.Value - walletModel.gold > 0)
					{
						DevToDevSDK.CurrencyAccrual(result.gold.Value - walletModel.gold, "gold", AccrualType.BONUS);
					}
					walletModel.gold = result.gold.Value;
					walletModel.goldTime = result.goldTime.Value;
					break;
				}
				case ResourceType.Food:
				{
					if (!PlayerTownStructure.IsTutorial && !userModel.tester && result.food.Value - walletModel.food > 0)
					{
						DevToDevSDK.CurrencyAccrual(result.food.Value - walletModel.food, "food", AccrualType.BONUS);
					}
					walletModel.food = result.food.Value;
					walletModel.foodTime = result.foodTime.Value;
					break;
				}
				case ResourceType.Wood:
				{
					if (!PlayerTownStructure.IsTutorial && !userModel.tester && result.wood.Value - walletModel.wood > 0)
					{
						DevToDevSDK.CurrencyAccrual(result.wood.Value - walletModel.wood, "wood", AccrualType.BONUS);
					}
					walletModel.wood = result.wood.Value;
					walletModel.woodTime = result.woodTime.Value;
					break;
				}
				case ResourceType.Stone:
				{
					if (!PlayerTownStructure.IsTutorial && !userModel.tester && result.stone.Value - walletModel.stone > 0)
					{
						DevToDevSDK.CurrencyAccrual(result.stone.Value - walletModel.stone, "stone", AccrualType.BONUS);
					}
					walletModel.stone = result.stone.Value;
					walletModel.stoneTime = result.stoneTime.Value;
					break;
				}
			}
			NotificationSystem.instance.Refresh();
			callback();
		}
	}
}
