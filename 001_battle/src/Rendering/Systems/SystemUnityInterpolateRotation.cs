/*
 * Turns each battle entity that has a Unity game object toward its horizontal direction, easing a
 * little every frame. It tracks no entities itself and scans battleEngine.Engine.entities each
 * Update, so the attach and detach hooks are empty and SetBattleEngine must be called first.
 */
using battle;
using battle.Common;
using battle.Components;
using battle.EntityEngine;
using Rendering.Components;
using UnityEngine;

namespace Rendering.Systems
{
	public sealed class SystemUnityInterpolateRotation : ISystem
	{
        private BattleEngine battleEngine;

        public SystemUnityInterpolateRotation()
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
            foreach (var entity in battleEngine.Engine.entities)
            {
                var componentUnityGameObject = (ComponentUnityGameObject) entity.GetComponent(typeof(ComponentUnityGameObject));
                if(null == componentUnityGameObject)
                {
                    continue;
                }

                var componentTransform = (ComponentTransform) entity.GetComponent(typeof(ComponentTransform));
                // Clearing y keeps units turning about the vertical axis only; a direction left
                // with zero length keeps the current rotation.
                componentTransform.DirectionReal.y = 0f;
                if(componentTransform.DirectionReal.MagnitudeSquared() > 0f)
                {
                    // The effects rotation anchor is turned when present, otherwise the whole
                    // instance transform.
                    var rotationAnchor = null != componentUnityGameObject.effects.rotationAnchor ? componentUnityGameObject.effects.rotationAnchor : componentUnityGameObject.instanceTransform;
                    // Quaternion.Lerp clamps its factor to 0..1, so at 60 frames per second each
                    // frame closes about a sixth of the remaining angle, and a frame longer than
                    // 0.1 s snaps to the target.
                    rotationAnchor.rotation = Quaternion.Lerp(
                        rotationAnchor.rotation,
                        Quaternion.LookRotation(componentTransform.DirectionReal.ToVector3()),
                        Time.deltaTime * 10f
                    );
                }
            }
        }
	}
}
