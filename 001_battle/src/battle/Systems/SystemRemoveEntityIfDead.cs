/*
 * Each update logs the names of entities still alive, including those with no ComponentHealth,
 * then detaches every entity whose health is at or below 0 and logs its name. Dead entities are
 * gathered first and detached in a second pass, so engine.entities is not changed while it is
 * enumerated.
 */
using battle.Components;
using battle.EntityEngine;
using battle.Utilities;
using System.Collections.Generic;

namespace battle.Systems
{
    public sealed class SystemRemoveEntityIfDead : ISystem
    {
        private BattleEngine battleEngine;

        public SystemRemoveEntityIfDead()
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
            BattleLog log = battleEngine.battleLog;
            Engine engine = battleEngine.engine;

            log.AppendLine("SystemRemoveEntityIfDead");

            // Find dead entities
            var deadEntities = new List<Entity>();

            log.Append("Currently live: ");
            var liveEntities = new List<string>();
            foreach (var entity in engine.entities)
            {
                var health = entity.GetComponent<ComponentHealth>();
                // Health of exactly 0 already counts as dead; entities without a ComponentHealth
                // are never removed here.
                if (health != null && health.Current <= 0)
                {
                    deadEntities.Add(entity);
                }
                else
                {
                    liveEntities.Add(entity.name);
                }
            }
            log.AppendLine(string.Join(", ", liveEntities.ToArray()));

            // Remove dead entities
            foreach (var entity in deadEntities)
            {
                engine.DetachEntity(entity);
                log.Append("Entity ");
                log.Append(entity.name);
                log.AppendLine(" is dead ");
            }
            deadEntities.Clear();
        }
    }
}
