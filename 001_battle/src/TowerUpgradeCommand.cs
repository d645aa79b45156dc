/*
 * Upgrades a tower to a given grade; on success it starts a content update without waiting, copies
 * the wallet, refreshes the town's resource display from it, sets the unit slot's grade and calls
 * back at once.
 */
using System;
using models.user;
using models.user.building;
using UnityEngine;

public class TowerUpgradeCommand : CommandBase<UnitTrainResult>
{
    private int unitId;
    private int grade;

    public TowerUpgradeCommand(int unitId, int grade) : base()
    {
        this.unitId = unitId;
        this.grade = grade;
    }

    override protected void OnSuccess(UnitTrainResult result, Action callback)
    {
        Server.UpdateContent(result.contentVersion);
        UserModel user = UserModel.Instance;
        user.wallet = result.wallet;
        PlayerTownStructure.thisStatic.ResourceCountUpdate(user.wallet);
        UnitSlot unitSlot = user.GetUnitById(result.unitId);
        unitSlot.grade = result.grade;
        callback();
    }
    
    override protected string GetPath()
    {
        // unitId 5 with grade 2 gives "/tower/5/upgrade/2".
        return "/tower/" + unitId + "/upgrade/" + grade;
    }
}
