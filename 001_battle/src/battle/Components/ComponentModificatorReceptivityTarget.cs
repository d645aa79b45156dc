/*
 * Holds a duration, a percent, a showed flag and a spellId for a receptivity change placed on one
 * entity.
 */
using battle.EntityEngine;

namespace battle.Components
{
    public sealed class ComponentModificatorReceptivityTarget : IComponent
    {
        public int duration;
        public int percent;        
        public bool showed;
        public int spellId = -1;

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
