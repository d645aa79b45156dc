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
            RangedAction
        }

        public int tick = 100;
        public int speedMod = 100;
        public int interruptTimer = int.MaxValue;
        public int period;
        public int actionPoints;        
        public bool stateChange;
        public State state;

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
