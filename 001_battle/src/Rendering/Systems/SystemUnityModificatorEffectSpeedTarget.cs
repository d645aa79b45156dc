/*
 * Each update, spawns a spell's target effect once for every entity whose speed modifier has not
 * yet been shown. The effect attaches to the entity's Unity object, or else is placed at the world
 * position of the entity's logical grid cell. When the modifier's percent is under 100, the unit
 * is also switched to the Freeze layer for the modifier's duration. Both the effect's removal and
 * the layer change use the duration divided by 300.
 */
using UnityEngine;

using battle;
using battle.Components;
using battle.EntityEngine;
using Rendering.Components;


namespace Rendering.Systems
{
	public sealed class SystemUnityModificatorEffectSpeedTarget : ISystem
    {
        BattleEngine battleEngine;
        
        public SystemUnityModificatorEffectSpeedTarget()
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
                var modificator_info = entity.GetComponent<ComponentModificatorSpeedTarget>();
                if (modificator_info == null || modificator_info.showed)
                    continue;

                // Set before the prefab check, so a modifier without an effect prefab is never
                // revisited.
                modificator_info.showed = true;
                
                GameObject prefab = null;
                // One-based index: spellId 1 reads prefabs[0], and 0 or less yields no effect.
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
                    ComponentTransform transform = entity.GetComponent<ComponentTransform>();
                    effect.transform.position = battleEngine.searchGrid.GetByLogic(transform.Position).world_position.ToVector3();
                    effect.transform.rotation = Quaternion.identity;
                }

                // This needs the Unity object, since the layer component goes on its instance; for
                // example, percent 50 with duration 900 switches the layer for 3.
                if (modificator_info.percent < 100 && gameObjectComponent != null)
                {
                    UnitTemporaryChangeLayer tcl = gameObjectComponent.instance.AddComponent<UnitTemporaryChangeLayer>();
                    tcl.seconds = modificator_info.duration / 300f;
                    tcl.temporaryLayer = LayerMask.NameToLayer("Freeze");
                }
                
                UtilityDestroyDelayed destroyDelayed = effect.GetOrAddComponent<UtilityDestroyDelayed>();
                destroyDelayed.delay = modificator_info.duration / 300f;
            }
        }
    }
}
