/*
 * Data for a health change aimed at one entity: attacker, target, three power values, a delay and
 * elapsed counter, a repetition count with its counter and period, a direction and a spellId.
 */
using battle.EntityEngine;
using battle.Common;

namespace battle.Components
{
    public sealed class ComponentModificatorHealthTarget : IComponent
    {        
        public Entity attacker;
        public Entity target;
        public int elapsed;
        public int delay;
        public int repetitions_counter;
        public int repetitions;
        public int repeatPeriod;
        public int meleePower;
        public int rangePower;
        public int magicalPower;
        public Vector3f direction = new Vector3f(0, 0, 1);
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
