/*
 * Closes a PvP season. Rating and end time go to the user model, while position and rewards go to
 * ProjectSettingsUser.
 */
using System;

public class SeasonEndCommand : CommandBase<SeasonEndResult>
{
	public SeasonEndCommand() : base(true)
	{
	}

	protected override string GetPath()
	{
		return "/season";
	}

	protected override void OnSuccess(SeasonEndResult result, Action callback)
	{
		Server.UpdateContent(result.contentVersion);
		models.user.UserModel userModel = models.user.UserModel.Instance;
		userModel.seasonEndTime = result.seasonEndTime;
		userModel.rating = result.rating;
		// crystalTotal becomes the balance, while result.crystal is kept separately as the
		// season's crystal reward.
		userModel.wallet.crystal = result.crystalTotal;
		ProjectSettingsUser.pvpSeasonPosition = result.position;
		ProjectSettingsUser.pvpSeasonCrystalReward = result.crystal;
		ProjectSettingsUser.seasonRewards = result.seasonRewards;
		callback();
	}
}
