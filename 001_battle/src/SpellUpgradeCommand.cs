/*
 * Starts a spell upgrade to a grade; on success it sets only the wallet's crystal and the slot's
 * grade from the reply, leaving other wallet fields as they were.
 */
using System;
using models.user;
using models.user.spell;
public class SpellUpgradeCommand : CommandBase<SpellUpgradeResult>
{
	private int spellId;
	private int grade;

	public SpellUpgradeCommand(int spellId, int grade)
	{
		this.spellId = spellId;
		this.grade = grade;
	}
	protected override void OnSuccess(SpellUpgradeResult result, Action callback)
	{
		Server.UpdateContent(result.contentVersion);
		UserModel um = UserModel.Instance;
		um.wallet.crystal = result.crystal;
		SpellSlotModel sm = um.GetSpellById(result.spellId);
		sm.grade = result.grade;
		callback();
	}
	protected override string GetPath()
	{
		return "/spell/" + spellId + "/upgrade/" + grade;
	}
}
