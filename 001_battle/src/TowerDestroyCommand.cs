/*
 * Destroys the tower in one slot; the reply's tower list replaces the user's whole list, and the
 * wallet is left unchanged.
 */
using System;
using models.user;
using models.user.defense;
public class TowerDestroyCommand : CommandBase<TowerDestroyResult>
{
	private int slotId;
	public TowerDestroyCommand(int slotId)
	{
		this.slotId = slotId;
	}
	protected override void OnSuccess(TowerDestroyResult result, Action callback)
	{
		Server.UpdateContent(result.contentVersion);
		UserModel um = UserModel.Instance;
		um.defense2.towers = result.towers;
		callback();
	}
	protected override string GetPath()
	{
		return "/tower/" + slotId + "/destroy";
	}
}
