/*
 * Per-unit sensor state: the chosen target, squared distances to other entities, and an
 * out-of-range flag.
 */
using System.Collections.Generic;
using battle.EntityEngine;

namespace battle.Components
{
    public sealed class ComponentAiSensor : IComponent
    {
        public Entity target;        

        /// <summary>
        /// FindEnemy reads this with the indexer for every living entity of the target team. Each
        /// such entity needs an entry, or a KeyNotFoundException is thrown.
        /// </summary>
        public Dictionary<Entity, int> SquaredDistances = new Dictionary<Entity, int>();

        public bool outOfRange;

        private Entity entity;

        public Entity GetEntity()
        {
            return entity;
        }

        public void SetEntity(Entity entity)
        {
            this.entity = entity;
        }
    }
}
