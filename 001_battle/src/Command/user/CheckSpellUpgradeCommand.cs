/*
 * Checks a spell upgrade, then replaces the whole wallet and the spell's grade from the reply.
 */
using models.user;
using System;

namespace Command.user
{
	public class CheckSpellUpgradeCommand : CommandBase<CheckSpellUpgradeResult>
	{
		public int spellId;

		public CheckSpellUpgradeCommand(int spellId)
		{
			this.spellId = spellId;
		}

		protected override string GetPath()
		{
			return "/spell/" + this.spellId + "/check";
		}

		protected override void OnSuccess(CheckSpellUpgradeResult result, Action callback)
		{
			Server.UpdateContent(result.contentVersion);
			UserModel userModel = UserModel.Instance;
			// Nothing here is null-guarded: wallet is assigned as returned, and spell is
			// dereferenced directly.
			userModel.wallet = result.wallet;
			models.user.spell.SpellSlotModel spellById = userModel.GetSpellById(result.spell.id);
			spellById.grade = result.spell.grade;
			callback();
		}
	}
}
