/*
 * Holds the entity list and the system list. Update runs each system's Update in attach order.
 * Attaching or detaching an entity notifies every system, and an attached system receives the
 * BattleEngine before it joins the list.
 */
using System.Collections.Generic;

namespace battle.EntityEngine
{
    public sealed class Engine
    {
        public int componentsIdCounter = 0;
        public int entitiesIdCounter = 0;
        public int systemsIdCounter = 0;

        public List<Entity> entities;
        public List<ISystem> systems;

        private BattleEngine battleEngine;

        public Engine(BattleEngine battleEngine)
        {
            this.battleEngine = battleEngine;
            entities = new List<Entity>();
            systems = new List<ISystem>();
        }

        public void Update()
        {
            // Attaching or detaching a system from inside a system's Update changes the list
            // during the foreach and throws an InvalidOperationException.
            foreach (ISystem system in systems)
            {
                system.Update();
            }
        }

        public void AttachEntity(Entity entity)
        {
            // Each attach appends a running number: two entities named "Archer" become "Archer
            // (0)" and "Archer (1)". The counter only grows, so the number stays unique even when
            // the name does not.
            entity.name += " (" + entitiesIdCounter + ")";
            entitiesIdCounter++;

            entities.Add(entity);

            foreach (ISystem system in systems)
            {
                system.EntityAttached(entity);
            }
        }

        public void DetachEntity(Entity entity)
        {
            // Systems are notified while the entity is still in the entities list, and it is
            // removed only after every system has handled it.
            foreach (ISystem system in systems)
            {
                system.EntityDetached(entity);
            }

            entities.Remove(entity);
        }

        /// <summary>
        /// Sends EntityDetached for every entity but leaves the entities list as it is.
        /// </summary>
        public void DetachAllEntities()
        {
            foreach (Entity entity in entities)
            {
                foreach (ISystem system in systems)
                {
                    system.EntityDetached(entity);
                }
            }
        }

        public void AttachSystem(ISystem system)
        {
            // The engine is handed over before the system is added, so it is set by the system's
            // first Update.
            system.SetBattleEngine(battleEngine);
            systems.Add(system);
        }

        public void DetachSystem(ISystem system)
        {
            systems.Remove(system);
            system.SetBattleEngine(null);

        }
    }
}
