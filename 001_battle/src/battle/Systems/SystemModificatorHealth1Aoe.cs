/*
 * Runs area health effects in timed pulses. On each Update, every entity with
 * ComponentModificatorHealthAoe advances its timer by 10. When the timer reaches the delay, the
 * system searches the target team within the radius and creates new entities carrying
 * ComponentModificatorHealthTarget, which SystemModificatorHealth2Target then applies to each
 * target. New entities are collected and attached only after the scan, and finished area entities
 * are detached at the start of the next Update. This way engine.entities is not changed while it
 * is being enumerated.
 */
using System.Collections.Generic;
using battle.Components;
using battle.EntityEngine;
using UnityEngine;

namespace battle.Systems
{
	//--------------------------------------------------------
	public sealed class SystemModificatorHealth1Aoe: ISystem
	{
		//-----------------------------------------------------------------------------------
		private BattleEngine battleEngine;
		//-----------------------------------------------------------------------------------
		private List<Entity> entitiesToDetach_NEXT_CYCLE = new List<Entity>();

		//-----------------------------------------------------------------------------------
		public SystemModificatorHealth1Aoe ()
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
			// Area entities whose pulses ran out on the previous Update are removed first, before
			// this cycle's scan.
			foreach (var item in entitiesToDetach_NEXT_CYCLE)
			{
				engine.DetachEntity(item);
			}
			entitiesToDetach_NEXT_CYCLE.Clear();
			// Holds the target entities created during this scan; they are attached once the
			// foreach over engine.entities has finished.
			List<Entity> entitiesToAttach = new List<Entity> ();
			//---------------------------
			foreach (var item in engine.entities)
			{
				var modificator = item.GetComponent<ComponentModificatorHealthAoe>();
				if(modificator == null) 
					continue;
				
				// When there is an attacker, its ComponentAi is read. A speedMod of zero pauses
				// the whole area effect: the timer does not advance and no pulse fires.
				if(modificator.attacker != null)
				{
					var speedModificator = modificator.attacker.GetComponent<ComponentAi>();
					if(speedModificator.speedMod == 0) // если юнит прошел момент приближения и встал торчком - то он не восстанавливает здоровье прелов ауры
						continue;
				}
				//---------------------------
				modificator.elapsed += 10;
				
				// Example: with delay 30, elapsed goes 10, 20, 30, and the pulse fires on the
				// third Update. elapsed then drops to 0, and delay is replaced by aoeRepeatPeriod,
				// so the starting delay applies only to the first pulse.
				if(modificator.elapsed < modificator.delay) 
					continue;
					
				modificator.elapsed -= modificator.delay;
				modificator.delay = modificator.aoeRepeatPeriod;
				
				//---------------------------
				var targets = EntitySearcher.GetEntitiesOfTeam(engine, modificator.targetTeamNumber, modificator.position, modificator.radius);
				foreach (var target in targets)
				{
					// A nexus is hit only when there is an attacker and the nexus is the only
					// entity found in the radius; otherwise it is skipped.
					if(target.GetComponent<ComponentNexusMarker>() != null && (modificator.attacker == null || targets.Length > 1)) // nexus handle only attacker
						continue;
					//---------------------------
					if(modificator.magicalPower > 0 && modificator.attacker == null) // для инстантного дамага создаем еще одну сущность - нопример, для бомбов
					{	// для инстантного дамага - бомбы - мы создаем сущность сразу нанесения дамага
						var aoeTargetEntity = new Entity("Health instant modificator target");
						aoeTargetEntity.AttachComponent<ComponentModificatorHealthTarget>(
							new ComponentModificatorHealthTarget
						    {
								target = target,
								repetitions = 1,
								repeatPeriod = 1,
								meleePower = modificator.meleePower * modificator.targetRepetitions,
								rangePower = modificator.rangePower * modificator.targetRepetitions,
								magicalPower = modificator.magicalPower * modificator.targetRepetitions,
								direction = modificator.direction
							});
						entitiesToAttach.Add(aoeTargetEntity);
					}
					//---------------------------
					var aoeModificatorEntity = new Entity("Health modificator target");
					aoeModificatorEntity.AttachComponent<ComponentModificatorHealthTarget>(
						new ComponentModificatorHealthTarget
					    {
							attacker = modificator.attacker,
							spellId =  modificator.spellId,
							target = target,
							repetitions = modificator.targetRepetitions,
							repeatPeriod = modificator.targetRepeatPeriod,
							meleePower = modificator.meleePower,
							rangePower = modificator.rangePower,
							magicalPower = modificator.magicalPower,
							direction = modificator.direction
						});
					entitiesToAttach.Add(aoeModificatorEntity);
				}
				// aoeRepetitions counts the remaining pulses. When it reaches zero, the area
				// entity is queued for removal at the start of the next Update rather than removed
				// now.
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
