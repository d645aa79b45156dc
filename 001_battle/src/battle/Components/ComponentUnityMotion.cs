using battle.EntityEngine;
using battle.Common;

namespace battle.Components
{
    /// <summary>
    /// Float world-space start and end points, both at the origin by default.
    /// </summary>
    public sealed class ComponentUnityMotion : IComponent
    {
        public Vector3f OriginPositionReal = new Vector3f(0, 0, 0);
        public Vector3f TargetPositionReal = new Vector3f(0, 0, 0);
        /// <summary>
        /// How far the drawn position has gone from origin to target, 0 to 1.
        /// </summary>
        public float Advance;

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
