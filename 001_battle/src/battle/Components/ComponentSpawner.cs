/*
 * Spawner state: energy settings and counters, packs of unit ids walked by index, cycling through
 * position offsets, and entities held back by a timer before they are attached.
 */
using System.Collections.Generic;
using battle.EntityEngine;
using battle.Common;

namespace battle.Components
{
    public sealed class ComponentSpawner : IComponent
    {
        /// <summary>
        /// One pack: the units array and the index of the next unit to use in it.
        /// </summary>
        public class Entry
        {
            public int[] units;
            public int unitIndex;
        }

        private Entity entity;

        public bool energyEnabled = true;
        public bool energyCapEnabled;
        public int energyCapByLevel;
        public int energyBoostCostByLevel;
        public int energyTimerDurationByLevel;

        public bool spawnCylclically = true;
        public bool spawnPacked = true;

        public Entry[] spawnPacks;

        /// <summary>
        /// Starts with value equal to duration (300), so GetElapsed is already true before the
        /// first Tick.
        /// </summary>
        public Timer spawnEntryDelayTimer = new Timer(300, 300);
        public int energy;
        public int energyTimer;

        public int spawnPacksIndex;
        /// <summary>
        /// Offsets walked by spawnPositionShiftIndex; the index must stay below the array length.
        /// </summary>
        public Vector2i[] spawnPositionShifts;
        public int spawnPositionShiftIndex;

        public int attachEntityDelay = 30;

        public List<DelayedEntity> delayedEntities = new List<DelayedEntity>();

        /// <summary>
        /// Pairs a created entity with the Timer it waits on.
        /// </summary>
        public class DelayedEntity
        {
            public Entity entity;
            public Timer timer;            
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
