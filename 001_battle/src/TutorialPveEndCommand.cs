/*
 * Ends a tutorial PvE level given in the path. It reports per-currency gains to DevToDevSDK, then
 * replaces progress and wallet from the reply.
 */
using DevToDev;
using System;
using UnityEngine;

public class TutorialPveEndCommand : CommandBase<TutorialBattleEndResult>
{
	public int levelId;

	public TutorialPveEndCommand(int levelId)
	{
		this.levelId = levelId;
	}

	protected override void OnSuccess(TutorialBattleEndResult result, Action callback)
	{
		Server.UpdateContent(result.contentVersion);
		models.user.UserModel userModel = models.user.UserModel.Instance;
		// All five gains are measured against the old wallet, so this block must stay before the
		// wallet is replaced. For example, old gold 100 and new 150 reports 50 gold, while a
		// currency that fell or held steady is skipped. Tutorial and tester sessions report
		// nothing.
		if (!PlayerTownStructure.IsTutorial && !userModel.tester)
		{
			if (result.wallet.gold - userModel.wallet.gold > 0)
			{
				DevToDevSDK.CurrencyAccrual(result.wallet.gold - userModel.wallet.gold, "gold", AccrualType.BONUS);
			}
			if (result.wallet.food - userModel.wallet.food > 0)
			{
				DevToDevSDK.CurrencyAccrual(result.wallet.food - userModel.wallet.food, "food", AccrualType.BONUS);
			}
			if (result.wallet.wood - userModel.wallet.wood > 0)
			{
				DevToDevSDK.CurrencyAccrual(result.wallet.wood - userModel.wallet.wood, "wood", AccrualType.BONUS);
			}
			if (result.wallet.stone - userModel.wallet.stone > 0)
			{
				DevToDevSDK.CurrencyAccrual(result.wallet.stone - userModel.wallet.stone, "stone", AccrualType.BONUS);
			}
			if (result.wallet.crystal - userModel.wallet.crystal > 0)
			{
				DevToDevSDK.CurrencyAccrual(result.wallet.crystal - userModel.wallet.crystal, "crystals", AccrualType.BONUS);
			}
		}
		userModel.progress = result.progress;
		userModel.wallet = result.wallet;
		callback();
	}

	protected override string GetPath()
	{
		return "/battle/tutorial/" + this.levelId;
	}
}
