/*
 * Per-unit combat settings. EntitySearcher.FindEnemy reads targetTeamNumber to pick the enemy
 * team, and reads the two sensor bounds to limit which non-nexus targets count.
 */
using battle.EntityEngine;
using models.content;

namespace battle.Components
{
    public sealed class ComponentAiModel : IComponent
    {
        public enum Type : sbyte
        {
            Tank,
            Archer,
            Mage
        }

        public int powerMelee;
        public int powerRange;
        public int powerMagical;
        public int movementPeriod;
        public int meleePeriod;
        public int rangePeriod;
        public int sensorNearSquared;
        /// <summary>
        /// Distances are kept squared so they compare directly against
        /// ComponentAiSensor.SquaredDistances without a square root; a reach of 5 cells is stored
        /// as 25.
        /// </summary>
        public int sensorFarSquared;
        public int meleeDistanceSquared;
        public int rangeDistanceSquared;
        public int level;
        public UnitModel stats;
        public int targetTeamNumber;
        public Type type;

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
