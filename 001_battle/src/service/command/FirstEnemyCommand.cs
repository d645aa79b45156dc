using System;
using models.user;

namespace service.command
{
	/// <summary>
	/// Finds the first opponent of a PvP search. The result carries no wallet, so the search's price
	/// is taken off as the server takes it: building 1's pvpChangePrice in gold, what the gold lacks in
	/// crystals.
	/// </summary>
	public class FirstEnemyCommand : CommandBase<FirstEnemyResult>
	{
		public FirstEnemyCommand()
		{
		}

		protected override string GetPath()
		{
			return "/pvp/first";
		}

		protected override void OnSuccess(FirstEnemyResult result, Action callback)
		{
			Server.UpdateContent(result.contentVersion);
			WalletModel wallet = UserModel.Instance.wallet;
			int price = models.content.building.BuildingModel.GetById(1).grades[UserModel.Instance.GetBuildingWithId(1).grade - 1].pvpChangePrice ?? 0;
			wallet.crystal -= ProjectSettingsDbResources.GetCrystalsPrice(price - wallet.gold, 0, 0, 0);
			wallet.gold = Math.Max(0, wallet.gold - price);
			callback();
		}
	}
}
