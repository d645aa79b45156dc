/*
 * Posts a store purchase's data and signature, then takes the crystal balance from the reply.
 */
using DevToDev;
using System;

public class DonateCommand : CommandBase<DonateResult>
{
	public DonateCommand(string purchaseData, string signature) : base(CommandMethod.POST, true)
	{
		data = new DonateData(purchaseData, signature);
	}

	protected override string GetPath()
	{
		return "/donate";
	}

	protected override void OnSuccess(DonateResult result, Action callback)
	{
		models.user.UserModel userModel = models.user.UserModel.Instance;
		// The increase is reported as a PAYMENT accrual and must be measured before the balance is
		// overwritten below. For example, 30 held and 130 returned reports 100. Tutorial and
		// tester sessions are not reported.
		if (!PlayerTownStructure.IsTutorial && !userModel.tester && result.crystal - userModel.wallet.crystal > 0)
		{
			DevToDevSDK.CurrencyAccrual(result.crystal - userModel.wallet.crystal, "crystals", AccrualType.PAYMENT);
		}
		Server.UpdateContent(result.contentVersion);
		userModel.wallet.crystal = result.crystal;
		callback();
	}

	private class DonateData
	{
		public string purchaseData;

		public string signature;

		public DonateData(string purchaseData, string signature)
		{
			this.purchaseData = purchaseData;
			this.signature = signature;
		}
	}
}
