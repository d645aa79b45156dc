/*
 * Sends the chosen unit and spell ids for an environment level as a POST whose path carries the
 * level id. On success it stores the returned wallet and waits for a content update before handing
 * control back through the caller's callback.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using models.user;

// Request: POST /battle/environment/{id}
class EnvironmentBattle
{
    public List<int> playerUnits = new List<int>();
    public List<int> playerSpells = new List<int>();
}

public class EnvironmentBattleCommand : CommandBase<EnvironmentBattleResult>
{
    private EnvironmentBattle environmentBattle = new EnvironmentBattle();
    private int levelId;

    public EnvironmentBattleCommand(int levelId, List<int> playerUnits, List<int> playerSpells) : base(CommandMethod.POST, true)
    {
        this.levelId = levelId;
        environmentBattle.playerUnits = playerUnits;
        environmentBattle.playerSpells = playerSpells;
        data = environmentBattle;
    }

    /// <summary>
    /// The callback runs only once Server.UpdateContent calls back, not straight after the wallet
    /// is set.
    /// </summary>
    override protected void OnSuccess(EnvironmentBattleResult result, Action callback)
    {
        UserModel user = UserModel.Instance;
        user.wallet = result.wallet;
        Server.UpdateContent(result.contentVersion, () => {
            callback();
        });
    }

    override protected string GetPath()
    {
        // A levelId of 7 gives "/battle/environment/7".
        return "/battle/environment/" + levelId;
    }
}
