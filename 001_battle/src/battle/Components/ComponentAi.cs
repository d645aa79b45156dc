using battle.EntityEngine;

namespace battle.Components
{
    /// <summary>
    /// Mutable AI state of one entity. Fields are public and nothing here validates them.
    /// </summary>
    public sealed class ComponentAi : IComponent
    {
        /// <summary>
        /// The sbyte backing keeps each State value to one byte.
        /// </summary>
        public enum State : sbyte
        {
            IdleNextTick,
            IdleAction,
            Idle,
            Move,
            MeleeAction,
            RangedAction,
            // Read by the sensor, projectile launcher and health systems; no system sets them.
            Dead,
            SPAWNING,
            Attack
        }

        public int tick = 100;
        public int speedMod = 100;
        public int interruptTimer = int.MaxValue;
        public int period;
        public int actionPoints;        
        public bool stateChange;
        public State state;

        /// <summary>
        /// Updates the current action lasts: period is paid back at tick points per update, so
        /// period 300 at tick 10 gives 30. 0 while tick is 0.
        /// </summary>
        public int duration
        {
            get { return tick == 0 ? 0 : period / tick; }
        }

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
