/*
 * A tag with no data besides its owning entity.
 */
using battle.EntityEngine;

namespace battle.Components
{
    public class ComponentTowerMarker : IComponent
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
