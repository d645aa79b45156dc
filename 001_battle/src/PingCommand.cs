/*
 * Requests "/ping" and calls back; the reply is not used.
 */
using System;

public class PingCommand : CommandBase<PingResult>
{
	public PingCommand()
	{
	}

	protected override string GetPath()
	{
		return "/ping";
	}

	protected override void OnSuccess(PingResult result, Action callback)
	{
		callback();
	}
}
