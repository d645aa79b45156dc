/*
 * Ends the tutorial PvP battle by posting the map of lost troops. It reports currency gains as the
 * PvE variant does, replaces progress, wallet and rating, and then sets unit counts.
 */
using DevToDev;
using models.user.queue;
using System;
using System.Collections.Generic;
using UnityEngine;

public class TutorialPvpEndCommand : CommandBase<TutorialBattleEndResult>
{
	public TutorialPvpEndCommand(Dictionary<int, int> lostTroops) : base(CommandMethod.POST, true)
	{
		data = lostTroops;
	}

	protected override void OnSuccess(TutorialBattleEndResult result, Action callback)
	{
		Server.UpdateContent(result.contentVersion);
		models.user.UserModel userModel = models.user.UserModel.Instance;
		// Gains are computed against the old wallet before it is replaced; for example, old
		// crystal 10 and new 12 reports 2 crystals.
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
		userModel.rating = result.rating;
		// A null unitCounts leaves the units unchanged. Each entry sets, rather than adds to, the
		// count of the unit with that id, and that unit must exist because the lookup result is
		// dereferenced.
		if (result.unitCounts != null)
		{
			foreach (EntityCount count in result.unitCounts)
			{
				models.user.building.UnitSlot unitById = userModel.GetUnitById(count.id);
				unitById.count = count.count;
			}
		}
		callback();
	}

	protected override string GetPath()
	{
		return "/battle/tutorial/pvp";
	}
}
