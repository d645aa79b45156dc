/*
 * Decides when the battle is over and fires the engine's game-ended delegate. Each Update checks,
 * in order, a player retreat, a cheat win, the tick count against the time limit, and finally
 * whether some nexus entity that has a team and health is at zero health or less. The first
 * condition that matches sets gameEnded, and every later Update returns at once. A dead nexus is
 * detached from the engine before the delegate is invoked. SetBattleEngine must be called before
 * the first Update, because Update reads the engine's log, flags and entity list.
 */
using battle.Components;
using battle.EntityEngine;
using battle.Common;

namespace battle.Systems
{
	//---------------------------------------------------------------------------------------
	public sealed class SystemCheckWinner : ISystem 
	{
		//-----------------------------------------------------------------------------------
		private BattleEngine battleEngine;

		/// <summary>
		/// Counts Updates that finished with no end condition met; it starts at zero and is public,
		/// so other code can read or reset it.
		/// </summary>
		public int ticks;
		/// <summary>
		/// Compared with a strict greater-than. With timeLimit 100, ticks reaches 101 after 101
		/// quiet Updates, so the battle ends on the 102nd Update.
		/// </summary>
		public int timeLimit;
		
		//-----------------------------------------------------------------------------------
		public SystemCheckWinner(int timeLimit)
		{
			this.timeLimit = timeLimit;
		}

		//-----------------------------------------------------------------------------------
		public void SetBattleEngine (BattleEngine battleEngine)
		{
			this.battleEngine = battleEngine;
		}

		//-----------------------------------------------------------------------------------
		private bool gameEnded;
		//-----------------------------------------------------------------------------------
		public bool IsGameEnded
		{
			get { return gameEnded; }
		}

		//-----------------------------------------------------------------------------------
		public void EntityAttached (Entity entity) {}
		
		//-----------------------------------------------------------------------------------
		public void EntityDetached (Entity entity) {}
		
		//-----------------------------------------------------------------------------------
		public void Update()
		{
			var log = battleEngine.battleLog;
			// Because of this early return, one instance invokes the delegate from Update at most
			// once, even though Update keeps being called afterwards.
			if(gameEnded)
				return;
			var onDeath = battleEngine.gameEndedDelegate;
			var playerRetreated = battleEngine.playerRetreated;
			var cheatWin = battleEngine.cheatWin;
			
			// The checks run in a fixed order: retreat first, then cheat win, then time limit,
			// then nexus death. Each writes its own reason line to the battle log before invoking
			// the delegate.
			if(playerRetreated)
			{
				gameEnded = true;
				log.AppendLine("call gameEndedDelegate, playerRetreated");
				if(onDeath != null)
					onDeath.invoke();
				return;
			}
			if(cheatWin)
			{
				gameEnded = true;
				log.AppendLine("call gameEndedDelegate, cheat win");
				if(onDeath != null)
					onDeath.invoke();
				return;
			}
			if(ticks > timeLimit)
			{
				gameEnded = true;
				log.AppendLine("call gameEndedDelegate, (ticks > timeLimit)");
				if(onDeath != null)
					onDeath.invoke();
				return;
			}
			//-----------------------------------------------------------------
			Entity dead_nexus = null;
			// Only entities that carry a nexus marker, a team and a health component are checked.
			// The team number itself is not examined, so a dead nexus on either side ends the
			// battle, and the first one found stops the search.
			foreach (var entity in battleEngine.engine.entities)
			{
				if(entity.GetComponent<ComponentNexusMarker>() == null)
					continue;
				var team = entity.GetComponent<ComponentTeam>();
				if(team == null)
					continue;
				var health = entity.GetComponent<ComponentHealth>();
				if(health == null)
					continue;
				if(health.Current > 0)
					continue;
				dead_nexus = entity;
				gameEnded = true;
				break;
			}
			if(gameEnded)
			{
				// This log line is written whenever gameEnded is set here, even in the case where
				// dead_nexus ends up null.
				log.AppendLine("DetachEntity(dead_nexus) in SystemCheckWinner");
				if(dead_nexus != null)
					battleEngine.engine.DetachEntity(dead_nexus);
				log.AppendLine("call gameEndedDelegate, gameEnded");
				if(onDeath != null)
					onDeath.invoke();
				return;
			}
			// Ticks advance only on Updates where no end condition matched.
			ticks += 1;
		}
	}
}
