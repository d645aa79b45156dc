/*
 * Records the amount and grid position of a loot drop, plus a collected flag.
 */
using battle.EntityEngine;
using battle.Common;

namespace battle.Components
{
    public sealed class ComponentLoot : IComponent
    {
        public bool collected;
        public Vector2i position;
        /// <summary>
        /// Sets amount and position. collected starts false until some code sets it.
        /// </summary>
        public ComponentLoot(int amount, Vector2i position)
        {
            this.amount = amount;
            this.position = position;
        }

        private Entity entity;
        public int amount;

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
