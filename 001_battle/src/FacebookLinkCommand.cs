/*
 * Links a Facebook account by posting its access token, then stores the returned ids and crystal
 * balance.
 */
using DevToDev;
using System;

public class FacebookLinkCommand : CommandBase<FacebookLinkResult>
{
	private bool force;

	public FacebookLinkCommand(string accessToken, bool force) : base(CommandMethod.POST, true)
	{
		this.force = force;
		data = accessToken;
	}

	protected override string GetPath()
	{
		// The force flag picks the path ending: "1" when true, "0" when false.
		return "/link/facebook/" + ((!force) ? "0" : "1");
	}

	protected override void OnSuccess(FacebookLinkResult result, Action callback)
	{
		models.user.UserModel userModel = models.user.UserModel.Instance;
		// The gain is measured against the old balance, so this check runs before the crystal
		// balance is replaced.
		if (!PlayerTownStructure.IsTutorial && !userModel.tester && result.crystal - userModel.wallet.crystal > 0)
		{
			DevToDevSDK.CurrencyAccrual(result.crystal - userModel.wallet.crystal, "crystals", AccrualType.BONUS);
		}
		Server.UpdateContent(result.contentVersion);
		// The stored user id and token come from the reply, not from the token that was sent.
		userModel.fbUserId = result.userId;
		userModel.fbAccessToken = result.accessToken;
		userModel.wallet.crystal = result.crystal;
		callback();
	}
}
