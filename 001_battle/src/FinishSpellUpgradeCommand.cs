/*
 * Completes a spell upgrade: the reply's content version and wallet are applied, and the spell
 * slot found by the reply's id takes the new grade.
 */
using System;
using models.user;
using models.user.spell;
public class FinishSpellUpgradeCommand : CommandBase<FinishSpellUpgradeResult>
{
	public int spellId;
	public FinishSpellUpgradeCommand(int spellId)
	{
		this.spellId = spellId;
	}
	protected override void OnSuccess(FinishSpellUpgradeResult result, Action callback)
	{
		Server.UpdateContent(result.contentVersion);
		UserModel um = UserModel.Instance;
		um.wallet = result.wallet;
		SpellSlotModel sm = um.GetSpellById(result.spell.id);
		sm.grade = result.spell.grade;
		callback();
	}
	protected override string GetPath()
	{
		// For spell 4 the path is "/spell/4/finish".
		return "/spell/" + spellId + "/finish";
	}
}
