/*
 * Groups the components that projectile handling needs from one entity. Create returns null unless
 * the entity has a projectile, a transform and a melee health actor. aiModel is copied without a
 * check, so it may be null even in a returned node.
 */
using battle.EntityEngine;
using battle.Components;

namespace battle.Nodes
{
    public sealed class NodeProjectile
    {

        public ComponentAiModel aiModel;
        public ComponentAiActorChangeHealthMelee attack;
        public ComponentProjectile projectile;
        public ComponentTransform transform;
        
        /// <summary>
        /// Private, so Create is the only way to make one and callers only see complete nodes or
        /// null.
        /// </summary>
        private NodeProjectile()
        {
        }
       
        public static NodeProjectile Create(Entity entity)
        {
            NodeProjectile result = new NodeProjectile();
           
            // Not checked: a projectile entity without ComponentAiModel still gives a node whose
            // aiModel is null.
            result.aiModel = entity.GetComponent<ComponentAiModel>();

            result.projectile = entity.GetComponent<ComponentProjectile>();
            if (result.projectile == null)
                return null;

            result.transform = entity.GetComponent<ComponentTransform>();
            if (result.transform == null)
                return null;
                      
            result.attack = entity.GetComponent<ComponentAiActorChangeHealthMelee>();
            if (result.attack == null)
                return null;

            return result; 
        }
    }
}
