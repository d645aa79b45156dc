/*
 * Reports the tutorial as finished; the tooltip marking and the callback run only inside the
 * delegate handed to Server.UpdateContent.
 */
using System;
using models.user;
using UnityEngine;
public class TutorialFinishCommand : CommandBase<TutorialFinishResult>
{
	public TutorialFinishCommand(){}
	protected override void OnSuccess(TutorialFinishResult result, Action callback)
	{
		Server.UpdateContent(result.contentVersion, delegate()
		{
			TooltipSystem.MarkTutorialTooltipsAsShown();
			callback();
		});
	}
	protected override string GetPath()
	{
		return "/tutorial/finish";
	}
}
