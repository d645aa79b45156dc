/*
 * Holds hit points clamped to 0..max. It remembers the damage from the most recent assignment
 * until that value is read.
 */
using System;
using battle.EntityEngine;

namespace battle.Components
{
    public sealed class ComponentHealth : IComponent
    {
        private int current;
        private int lastDamageDone;

        public int Current {
            get { return current; }
            set {
                // The damage is measured against the unclamped value before clamping. With current
                // 10, setting -5 gives lastDamageDone 15 and current 0. Any heal sets it to 0 and
                // replaces an unread earlier value.
                lastDamageDone = Math.Max(0, current - value);
                current = Math.Min(Math.Max(value, 0), max);
            }
        }

        public int LastDamageDone
        {
            get
            {
                // Reading clears the stored value, so a second read without a new assignment
                // returns 0.
                int result = lastDamageDone;
                lastDamageDone = 0;
                return result;
            }
        }

        public int max;

        public ComponentHealth(int max)
        {
            this.max = max;
            // max must be set before this line, because the setter clamps to max. Here the setter
            // leaves lastDamageDone at 0, since 0 - max is negative.
            Current = max;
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
