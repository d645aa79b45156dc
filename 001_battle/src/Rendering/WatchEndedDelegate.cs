using battle.Common;

namespace Rendering
{
	/// <summary>
	/// End of a replay: the recorded fight has played out, so nothing is reported; the result
	/// window shows the outcome stored in the log.
	/// </summary>
	public sealed class WatchEndedDelegate : IGameEndedDelegate
	{
		private UITownDefenseLogWindow.DefenseLogEntry entry;

		public WatchEndedDelegate(UITownDefenseLogWindow.DefenseLogEntry entry)
		{
			this.entry = entry;
		}

		public void invoke()
		{
			var log = entry.log;
			// The attacker's units are team 0 in a replay, defence or not.
			GameEndedDelegate.EndScene(entry.isWin ? 0 : 1);

			var window = CuteTowers.thisStatic.uiBattlePlayer.resultWindow;
			int stars = log.starsCount ?? 0;
			if (entry.isWin)
				window.ShowVictoryPVP(0, 0, log.rating, log.stone, log.wood, log.gold, stars, log.damagePercent, entry.isDefense);
			else
				window.ShowLossPVP(0, 0, log.rating, log.stone, log.wood, log.gold, stars, log.damagePercent, entry.isDefense);
		}
	}
}
