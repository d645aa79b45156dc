/*
 * Upgrades a unit to a given grade: the path carries unitId and grade, and on success the wallet
 * is copied and the slot from GetUnitById takes the server's grade before the callback runs, with
 * the content update not awaited.
 */
using System;
using models.user;
using models.user.building;
using UnityEngine;

public class UnitTrainCommand : CommandBase<UnitTrainResult>
{
    private int unitId;
    private int grade;

    public UnitTrainCommand(int unitId, int grade) : base()
    {
        this.unitId = unitId;
        this.grade = grade;
    }

    override protected void OnSuccess(UnitTrainResult result, Action callback)
    {
        Server.UpdateContent(result.contentVersion);
        UserModel user = UserModel.Instance;
        user.wallet = result.wallet;
        UnitSlot unitSlot = user.GetUnitById(result.unitId);
        unitSlot.grade = result.grade;
        callback();
    }
    
    override protected string GetPath()
    {
        return "/unit/" + unitId + "/upgrade/" + grade;
    }
}
