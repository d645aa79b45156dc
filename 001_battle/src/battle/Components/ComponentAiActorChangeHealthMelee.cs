/*
 * Holds only its owning entity. NodeProjectile.Create returns null for an entity that lacks it.
 */
using battle.EntityEngine;

namespace battle.Components
{
    public sealed class ComponentAiActorChangeHealthMelee : IComponent
    {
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
