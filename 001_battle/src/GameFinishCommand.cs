/*
 * Finishes the game on the server and replaces progress, wallet and buildings with the reply's
 * values.
 */
using models.user;
using System;

public class GameFinishCommand : CommandBase<GameFinishResult>
{
	public GameFinishCommand()
	{
	}

	protected override string GetPath()
	{
		return "/game/finish";
	}

	protected override void OnSuccess(GameFinishResult result, Action callback)
	{
		// These assignments run inside the delegate given to UpdateContent, so the model, the
		// tooltips and the callback change only when that delegate is invoked.
		Server.UpdateContent(result.contentVersion, delegate
		{
			UserModel instance = UserModel.Instance;
			instance.progress = result.progress;
			instance.wallet = result.wallet;
			instance.buildings = result.buildings;
			TooltipSystem.MarkAllTooltipsAsShown();
			callback();
		});
	}
}
