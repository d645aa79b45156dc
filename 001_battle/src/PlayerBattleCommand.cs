/*
 * Starts a battle against another player by POSTing the unit and spell id lists to a fixed path;
 * on success it copies wallet and defenseDate into UserModel.Instance and calls back only after
 * Server.UpdateContent finishes.
 */
using System.Collections.Generic;
using UnityEngine;
using models.user;

class PlayerBattle
{
    public List<int> playerUnits = new List<int>();
    public List<int> playerSpells = new List<int>();
}

public class PlayerBattleCommand : CommandBase<PlayerBattleResult>
{
    private PlayerBattle playerBattle = new PlayerBattle();

    /// <summary>
    /// The lists are stored by reference, not copied.
    /// </summary>
    public PlayerBattleCommand(List<int> playerUnits, List<int> playerSpells) : base(CommandMethod.POST, true)
    {
        playerBattle.playerUnits = playerUnits;
        playerBattle.playerSpells = playerSpells;
        data = playerBattle;
    }
    
    override protected void OnSuccess(PlayerBattleResult result, System.Action callback)
    {
        UserModel user = UserModel.Instance;
        user.wallet = result.wallet;
        user.defenseDate = result.defenseDate;
        Server.UpdateContent(result.contentVersion, () => {
            callback();
        });
    }
    
    override protected string GetPath()
    {
        return "/battle/player/start";
    }
}
