/*
 * Runs timed area pulses that change how much damage targets take. The timing matches the area
 * health stage: 10 per Update against delay, then aoeRepeatPeriod after the first pulse. Instead
 * of creating entities, each pulse attaches or refreshes ComponentModificatorReceptivityTarget
 * directly on each target. SystemModificatorHealth2Target uses that component to scale incoming
 * damage, and SystemModificatorReceptivity2Target counts it down. Spent area entities are detached
 * at the start of the next Update.
 */
using System.Collections.Generic;
using battle.Components;
using battle.EntityEngine;
using UnityEngine;

namespace battle.Systems
{
	//--------------------------------------------------------
	public sealed class SystemModificatorReceptivity1Aoe: ISystem
	{
		//-----------------------------------------------------------------------------------
		private BattleEngine battleEngine;
		//-----------------------------------------------------------------------------------
		private List<Entity> entitiesToDetach_NEXT_CYCLE = new List<Entity>();

		//-----------------------------------------------------------------------------------
		public SystemModificatorReceptivity1Aoe ()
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
			Engine engine = battleEngine.engine;
			// Area entities whose pulses ran out on the previous Update are removed first.
			foreach (var item in entitiesToDetach_NEXT_CYCLE)
			{
				engine.DetachEntity(item);
			}
			entitiesToDetach_NEXT_CYCLE.Clear();
			List<Entity> entitiesToAttach = new List<Entity> ();
			//---------------------------
			foreach (var item in engine.entities)
			{
				var modificator = item.GetComponent<ComponentModificatorReceptivityAoe>();
				if(modificator == null) 
					continue;

				//---------------------------
				modificator.elapsed += 10;
				
				// Example: with delay 20, the first pulse fires on the second Update. After that,
				// pulses come every aoeRepeatPeriod.
				if(modificator.elapsed < modificator.delay) 
					continue;
					
				modificator.elapsed -= modificator.delay;
				modificator.delay = modificator.aoeRepeatPeriod;
				
				//---------------------------
				var targets = EntitySearcher.GetEntitiesOfTeam(engine, modificator.targetTeamNumber, modificator.position, modificator.radius);
				foreach (var target in targets)
				{
					// A nexus is affected only when there is an attacker and it is the only entity
					// found in the radius.
					if(target.GetComponent<ComponentNexusMarker>() != null && (modificator.attacker == null || targets.Length > 1)) // nexus handle only attacker
						continue;
					//---------------------------
					var aoeReceptivity = target.GetComponent<ComponentModificatorReceptivityTarget>();
					if(aoeReceptivity == null)
					{
						// A target without the component gets a new one. Otherwise the existing
						// one is updated in place.
						aoeReceptivity = new ComponentModificatorReceptivityTarget();
						target.AttachComponent<ComponentModificatorReceptivityTarget>(aoeReceptivity);
					}
					aoeReceptivity.showed = false;
					aoeReceptivity.spellId = modificator.spellId;
					// The duration adds to whatever is left rather than replacing it: 50 remaining
					// plus 3 repetitions of 40 gives 170. The percent is overwritten, so the
					// latest pulse sets the scale, and showed is reset.
					aoeReceptivity.duration += modificator.targetRepetitions * modificator.targetRepeatPeriod;
					aoeReceptivity.percent = modificator.magicalPower;
				}
				// When the remaining pulses reach zero, the area entity is queued for removal on
				// the next Update.
				modificator.aoeRepetitions --;
				if(modificator.aoeRepetitions <= 0)
				{
					entitiesToDetach_NEXT_CYCLE.Add(item);	
				}
			}
			foreach (var item in entitiesToAttach)
			{
				engine.AttachEntity(item);
			}
			entitiesToAttach.Clear();
		}
	}
}
