/*
 * Each update, finds entities whose receptivity modifier has not yet been shown and spawns that
 * spell's target effect once for each. The effect attaches to the entity's Unity object when one
 * exists; otherwise it sits at the world position of the entity's logical grid cell. Its removal
 * delay, and the start lifetime of every particle system inside it, come from the modifier's
 * duration.
 */
using UnityEngine;

using battle;
using battle.Components;
using battle.EntityEngine;
using Rendering.Components;


namespace Rendering.Systems
{
    public sealed class SystemUnityModificatorEffectReceptivityTarget : ISystem
    {
        BattleEngine battleEngine;
        
        public SystemUnityModificatorEffectReceptivityTarget()
        {
        }

        public void SetBattleEngine(BattleEngine battleEngine)
        {
            this.battleEngine = battleEngine;
        }

        public void EntityAttached(Entity entity)
        {
        }

        public void EntityDetached(Entity entity)
        {
        }
        
        public void Update()
        {
            foreach (var entity in battleEngine.engine.entities)
            {
                var modificator_info = entity.GetComponent<ComponentModificatorReceptivityTarget>();
                if (modificator_info == null || modificator_info.showed)
                    continue;

                // The modifier is marked before the prefab lookup, so a modifier with no effect
                // prefab is also skipped on later updates instead of being retried.
                modificator_info.showed = true;
                
                GameObject prefab = null;
                // spellId is a one-based index into the prefab table: spellId 3 reads prefabs[2],
                // while 0 or less leaves the prefab null.
                if (modificator_info.spellId > 0)
                    prefab = ProjectSettingsSpellEffects.thisStatic.prefabs[modificator_info.spellId - 1].target;

                if (null == prefab)
                    continue;

                var effect = UnityEngine.Object.Instantiate(prefab) as GameObject;
                effect.AddComponent(typeof(DestroyIfDeadMarker));
                
                ComponentUnityGameObject gameObjectComponent = entity.GetComponent<ComponentUnityGameObject>();
                if (gameObjectComponent != null)
                {
                    effect.transform.parent = gameObjectComponent.instanceTransform;
                    effect.transform.localPosition = Vector3.zero;
                    effect.transform.localRotation = Quaternion.identity;
                }
                else
                {
                    // Without a Unity object, the effect is placed once in world space and does
                    // not follow the entity afterwards.
                    ComponentTransform transform = entity.GetComponent<ComponentTransform>();
                    effect.transform.position = battleEngine.searchGrid.GetByLogic(transform.Position).world_position.ToVector3();
                    effect.transform.rotation = Quaternion.identity;
                }
                
                UtilityDestroyDelayed destroyDelayed = effect.GetOrAddComponent<UtilityDestroyDelayed>();
                // Duration is divided by 300, so a duration of 600 gives a delay of 2.
                destroyDelayed.delay = modificator_info.duration / 300f;

                var pss = effect.GetComponentsInChildren<ParticleSystem>();
                foreach (ParticleSystem ps in pss)
                {
                    // Particles are given the same lifetime as the effect's removal delay.
                    ps.startLifetime = destroyDelayed.delay;
                }
            }
        }
    }
}
