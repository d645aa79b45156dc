/*
 * Holds a grid position, a direction, a blocking flag and a node type. EntitySearcher measures its
 * squared distances from Position.
 */
using battle.EntityEngine;
using battle.Common;
using battle.Utilities;

namespace battle.Components
{
    public sealed class ComponentTransform : IComponent
    {
        public Vector2i Position = new Vector2i(0, 0);        
        public Vector3f DirectionReal = new Vector3f(0, 0, 0);
        public bool blocking;
        /// <summary>
        /// Starts as GridNodeType.Neutral until set.
        /// </summary>
        public int type = GridNodeType.Neutral;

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
