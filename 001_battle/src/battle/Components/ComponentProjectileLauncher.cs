/*
 * Holds a reference to one projectile entity for the launching entity.
 */
using battle.EntityEngine;

namespace battle.Components
{
    public sealed class ComponentProjectileLauncher : IComponent
    {
        public Entity projectile;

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
