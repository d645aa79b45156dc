/*
 * Holds only its owning entity. It works as a tag, found through a GetComponent lookup on its
 * type.
 */
using battle.EntityEngine;

namespace battle.Components
{
    public sealed class ComponentAiActorChangeHealthRange : IComponent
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
