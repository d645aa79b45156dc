/*
 * Advances every area speed effect on the engine by 10 time units per update. Each time an
 * effect's delay runs out, it gives the target-team entities inside its radius a
 * ComponentModificatorSpeedTarget holding the effect's spell id, power and duration, which
 * SystemModificatorSpeed2Target then applies. An effect entity whose area repetitions are used up
 * is queued and only detached at the start of the following update.
 */
using battle.Components;
using battle.EntityEngine;
using System.Collections.Generic;

namespace battle.Systems
{
    public sealed class SystemModificatorSpeed1Aoe : ISystem
    {
        private BattleEngine battleEngine;

        /// <summary>
        /// Effect entities to detach are collected here instead of being detached inside the loop
        /// over engine.entities; the list is emptied at the start of the next Update.
        /// </summary>
        private List<Entity> entitiesToDetach_NEXT_CYCLE = new List<Entity>();

        public SystemModificatorSpeed1Aoe()
			: base()
        {
        }

        public void SetBattleEngine(BattleEngine battleEngine)
        {
            this.battleEngine = battleEngine;
        }

        public void EntityAttached(Entity entity)
        {
        }

        public void EntityDetached(Entity entity)
        {
        }

        public void Update()
        {
            // remove entities from previous cycle
            var engine = battleEngine.engine;
            foreach(var entity in entitiesToDetach_NEXT_CYCLE)
            {
                engine.DetachEntity(entity);
            }
            entitiesToDetach_NEXT_CYCLE.Clear();

            var newEntities = new List<Entity>();

            foreach(var node in engine.entities)
            {
                var modificator = node.GetComponent<ComponentModificatorSpeedAoe>();
                if (modificator == null)
                    continue;

                // The first pulse waits for delay and later ones wait for aoeRepeatPeriod, with
                // any overshoot kept. Example: delay 30 and period 20 fire on the third update
                // (elapsed 30 becomes 0), then again two updates later.
                modificator.elapsed += 10;
                if (modificator.elapsed < modificator.delay)
                    continue;
                modificator.elapsed -= modificator.delay;
                modificator.delay = modificator.aoeRepeatPeriod;

                // Apply effect
                Entity[] entities = EntitySearcher.GetEntitiesOfTeam(engine, modificator.targetTeamNumber, modificator.position, modificator.radius);
                foreach (var entity in entities)
                {
                    // A nexus marker is skipped unless the effect has an attacker and the nexus is
                    // the only entity found.
                    if (entity.GetComponent<ComponentNexusMarker>() != null && (modificator.attacker == null || entities.Length > 1))
                        continue;

                    var target = entity.GetComponent<ComponentModificatorSpeedTarget>();
                    if (target == null)
                    {
                        target = new ComponentModificatorSpeedTarget();
                        entity.AttachComponent<ComponentModificatorSpeedTarget>(target);
                    }

                    target.showed = false;
                    target.spellId = modificator.spellId;
                    // Duration adds up across pulses and overlapping effects, while spell id and
                    // percent are overwritten by the latest one.
                    target.duration += modificator.targetRepetitions * modificator.targetRepeatPeriod;
                    target.percent = modificator.magicalPower;
                }

                modificator.aoeRepetitions -= 1;
                if (modificator.aoeRepetitions <= 0)
                {
                    entitiesToDetach_NEXT_CYCLE.Add(node);
                }
            }

            foreach (var entity in newEntities)
            {
                engine.AttachEntity(entity);
            }
            newEntities.Clear();
        }
    }
}
