/*
 * Holds a unit's route as an array of Pf.HexGrid nodes, together with an advance counter and a
 * target node.
 */
using battle.EntityEngine;
using Pf;

namespace battle.Components
{
    public sealed class ComponentAiPathAgent : IComponent
    {
        public Node[] path;
        public int path_advance;
        public Node white_target;
        
        private Entity entity;

        public Entity GetEntity()
        {
            return entity;
        }

        public void SetEntity(Entity entity)
        {            this.entity = entity;
        }
    }
}
