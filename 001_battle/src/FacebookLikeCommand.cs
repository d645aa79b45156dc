/*
 * Claims the like reward. Any crystal gain is reported as a BONUS accrual outside tutorial and
 * tester sessions, then the crystal balance is replaced.
 */
using DevToDev;
using System;

public class FacebookLikeCommand : CommandBase<FacebookLikeResult>
{
	public FacebookLikeCommand()
	{
	}

	protected override string GetPath()
	{
		return "/facebooklike";
	}

	protected override void OnSuccess(FacebookLikeResult result, Action callback)
	{
		models.user.UserModel userModel = models.user.UserModel.Instance;
		// With 50 held and 60 returned, 10 is reported; this has to run before the overwrite
		// below.
		if (!PlayerTownStructure.IsTutorial && !userModel.tester && result.crystal - userModel.wallet.crystal > 0)
		{
			DevToDevSDK.CurrencyAccrual(result.crystal - userModel.wallet.crystal, "crystals", AccrualType.BONUS);
		}
		Server.UpdateContent(result.contentVersion);
		models.user.UserModel.Instance.wallet.crystal = result.crystal;
		callback();
	}
}
