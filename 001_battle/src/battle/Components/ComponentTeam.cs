/*
 * Holds a team number. FindEnemy and the radius searches compare it with targetTeamNumber or
 * targetTeam. As an sbyte it ranges from -128 to 127.
 */
using battle.EntityEngine;

namespace battle.Components
{
    public sealed class ComponentTeam : IComponent
    {
        public sbyte number;

        private Entity entity;

        public ComponentTeam(sbyte number)
        {
            this.number = number;
        }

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
