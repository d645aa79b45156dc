/*
 * Data for an area effect on speed. It has the same attacker, team, position, radius, power and
 * timing fields as the receptivity area effect.
 */
using battle.EntityEngine;
using battle.Common;

namespace battle.Components
{
    public sealed class ComponentModificatorSpeedAoe : IComponent
    {
        public Entity attacker;
        public int targetTeamNumber;
        public int radius;
        public int meleePower;
        public int rangePower;
        public int magicalPower;
        public int elapsed;
        public int delay;
        public Vector2i position;

        public int targetRepetitions;
        public int targetRepeatPeriod;

        public int aoeRepetitions;
        public int aoeRepeatPeriod;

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
