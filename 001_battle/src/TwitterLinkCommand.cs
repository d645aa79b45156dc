/*
 * Links a Twitter account by posting its token pair, then stores the returned user id, tokens and
 * crystal balance.
 */
using DevToDev;
using System.Collections.Generic;
using System;
using models.user;
public class TwitterLinkCommand : CommandBase<TwitterLinkResult>
{
	private readonly bool force;

	public TwitterLinkCommand(string token, string tokenSecret, bool force) : base(CommandMethod.POST, true)
	{
		this.force = force;
		this.data = new Dictionary<string, string> {{"token", token}, {"tokenSecret", tokenSecret}};
	}

	protected override void OnSuccess(TwitterLinkResult result, Action callback)
	{
		UserModel um = UserModel.Instance;
		// Runs before the wallet is overwritten: a reply of 150 with a wallet of 100 reports 50;
		// the tutorial, tester accounts and non-gains are not reported.
		if (!PlayerTownStructure.IsTutorial && !um.tester && result.crystal - um.wallet.crystal > 0)
		{
			DevToDevSDK.CurrencyAccrual(result.crystal - um.wallet.crystal, "crystals", (AccrualType)0);
		}

		Server.UpdateContent(result.contentVersion);
		um.twUserId = result.userId;
		um.twToken = result.token;
		um.twTokenSecret = result.tokenSecret;
		um.wallet.crystal = result.crystal;
		callback();
	}

	protected override string GetPath()
	{
		// A force of true gives "/link/twitter/1".
		return "/link/twitter/" + (this.force ? "1" : "0");
	}
}
