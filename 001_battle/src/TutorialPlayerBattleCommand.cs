/*
 * Requests the fixed tutorial player-versus-player battle; on success it copies progress, wallet
 * and rating into UserModel.Instance and calls back without waiting for the content update it
 * starts.
 */
using System;
using models.user;

public class TutorialPlayerBattleCommand : CommandBase<TutorialBattleResult>
{
    public TutorialPlayerBattleCommand() : base()
    {
    }

    override protected void OnSuccess(TutorialBattleResult result, Action callback)
    {
        Server.UpdateContent(result.contentVersion);
        UserModel user = UserModel.Instance;
        user.progress = result.progress;
        user.wallet = result.wallet;
        user.rating = result.rating;
        callback();
    }

    override protected string GetPath()
    {
        return "/battle/tutorial/pvp";
    }
}
