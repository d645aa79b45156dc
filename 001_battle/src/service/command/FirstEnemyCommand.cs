using System;

namespace service.command
{
	/// <summary>
	/// Finds the first opponent of a PvP search.
	/// </summary>
	public class FirstEnemyCommand : CommandBase<FirstEnemyResult>
	{
		public FirstEnemyCommand()
		{
		}

		protected override string GetPath()
		{
			return "/pvp/first";
		}

		protected override void OnSuccess(FirstEnemyResult result, Action callback)
		{
			Server.UpdateContent(result.contentVersion);
			callback();
		}
	}
}
