/*
 * Requests the tutorial battle for a level id in the path; on success it starts a content update
 * without waiting and copies progress and wallet into UserModel.Instance before calling back.
 */
using System;
using UnityEngine;
using models.user;

public class TutorialBattleCommand : CommandBase<TutorialBattleResult>
{
    private int levelId;

    public TutorialBattleCommand(int levelId) : base()
    {
        this.levelId = levelId;
    }

    override protected void OnSuccess(TutorialBattleResult result, Action callback)
    {
        Server.UpdateContent(result.contentVersion);
        UserModel user = UserModel.Instance;
        user.progress = result.progress;
        user.wallet = result.wallet;
        callback();
    }

    override protected string GetPath()
    {
        return "/battle/tutorial/" + levelId;
    }
}
