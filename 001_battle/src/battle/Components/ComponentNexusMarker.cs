/*
 * A tag with no data. FindEnemy and EntitiesAreInsideRadiusOfSpell handle entities that carry it
 * apart from the rest.
 */
using battle.EntityEngine;

namespace battle.Components
{
    public class ComponentNexusMarker : IComponent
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
