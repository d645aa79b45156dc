/*
 * Claims an achievement on the server. It copies the returned crystal balance and claimed list
 * into the user model, then mirrors the claim to Google Play Games when the player is signed in
 * there.
 */
using GooglePlayGames;
using models.content;
using models.user;
using System;

namespace Command.user
{
	public class AchievementClaimCommand : CommandBase<AchievementClaimResult>
	{
		public int achievementId;

		public AchievementClaimCommand(int achievementId)
		{
			this.achievementId = achievementId;
		}

		protected override string GetPath()
		{
			return "/achievement/" + this.achievementId + "/claim";
		}

		protected override void OnSuccess(AchievementClaimResult result, Action callback)
		{
			Server.UpdateContent(result.contentVersion);
			UserModel userModel = UserModel.Instance;
			userModel.wallet.crystal = result.crystal;
			ProgressModel progressModel = userModel.progress;
			progressModel.claimedAchievements = result.claimedAchievements;
			PlayGamesPlatform instance = PlayGamesPlatform.Instance;
			if (instance.IsAuthenticated())
			{
				AchievementModel byId = AchievementModel.GetById(this.achievementId);
				string googleId = byId.googleId;
				// Achievements without a Play Games id are only updated locally.
				if (!string.IsNullOrEmpty(googleId))
				{
					// The leaderboard score is five per claimed achievement, so 4 claims report
					// 20; the count is read after the claimed list is replaced above.
					int count = progressModel.claimedAchievements.Count;
					instance.ReportScore(count * 5, "YOUR_LEADERBOARD_ID", (bool success) => {
					});
					// Progress 100 reports the achievement as complete; the success flags of both
					// reports are ignored.
					instance.ReportProgress(googleId, 100, (bool success) => {
					});
				}
			}
			callback();
		}
	}
}
