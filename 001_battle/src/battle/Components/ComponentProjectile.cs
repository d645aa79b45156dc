/*
 * Holds a projectile's attacker, target, elapsed count and duration. NodeProjectile.Create
 * requires it.
 */
using battle.EntityEngine;

namespace battle.Components
{
    public sealed class ComponentProjectile : IComponent
    {
        public Entity attacker;
        public Entity target;
        public int elapsed;
        public int duration;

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
