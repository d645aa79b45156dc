/*
 * Fetches "/gifts" and only calls back; the result is not stored here.
 */
using System;

namespace Command.user
{
	public class CheckInboxCommand : CommandBase<CheckInboxResult>
	{
		public CheckInboxCommand()
		{
		}

		protected override string GetPath()
		{
			return "/gifts";
		}

		protected override void OnSuccess(CheckInboxResult result, Action callback)
		{
			callback();
		}
	}
}
