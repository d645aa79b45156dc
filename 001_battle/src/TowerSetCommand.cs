/*
 * Places a tower in a slot, e.g. path "/tower/2/set/5" for slot 2 and tower 5, then stores the
 * reply's wallet and full tower list.
 */
using System;
using models.user.defense;
using models.user;
public class TowerSetCommand : CommandBase<TowerSetResult>
{
	public int slotId;
	public int towerId;
	public TowerSetCommand(int slotId, int towerId)
	{
		this.slotId = slotId;
		this.towerId = towerId;
	}
	protected override void OnSuccess(TowerSetResult result, Action callback)
	{
		Server.UpdateContent(result.contentVersion);
		UserModel um = UserModel.Instance;
		um.wallet = result.wallet;
		um.defense2.towers = result.towers;
		callback();
	}
	protected override string GetPath()
	{
		return "/tower/" + slotId + "/set/" + towerId;
	}
}
