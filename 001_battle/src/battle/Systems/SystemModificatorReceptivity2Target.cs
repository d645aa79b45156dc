/*
 * Counts down each entity's ComponentModificatorReceptivityTarget by 10 per Update and detaches it
 * once its duration drops below zero, which ends the damage scaling applied by
 * SystemModificatorHealth2Target.
 */
using battle.Components;
using battle.EntityEngine;
using UnityEngine;

namespace battle.Systems
{
	//--------------------------------------------------------
	public sealed class SystemModificatorReceptivity2Target: ISystem
	{
		private BattleEngine battleEngine;

		//-----------------------------------------------------------------------------------
		public SystemModificatorReceptivity2Target ()
		{
		}

		//-----------------------------------------------------------------------------------
		public void SetBattleEngine (BattleEngine battleEngine)
		{
			// Must be set before Update, which reads engine.entities through it.
			this.battleEngine = battleEngine;
		}
		//-------------------------------------------------
		public void EntityAttached (Entity entity)
		{
		}
		
		//-------------------------------------------------
		public void EntityDetached (Entity entity)
		{
		}
		
		//--------------------------------------------------------
		public void Update ()
		{
			var engine = battleEngine.engine;
			foreach (var entity in engine.entities)
			{
				var receptivity = entity.GetComponent<ComponentModificatorReceptivityTarget>();
				if(receptivity == null)
					continue;
				// The check is a strict less-than. A duration of 20 goes 10, 0, then -10, so the
				// component is detached on the third Update and stays in force while it is at 0.
				receptivity.duration -= 10;
				if(receptivity.duration < 0)
				{
					entity.DetachComponent<ComponentModificatorReceptivityTarget>();
				}
			}
		}
	}
}
