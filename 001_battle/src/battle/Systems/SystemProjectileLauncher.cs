/*
 * Decides each update whether an entity's prepared projectile is fired or dropped. A projectile is
 * fired by setting its target from the sensor and attaching it to the engine after the loop. It is
 * dropped, by clearing launcher.projectile, when the shooter is spawning or dead during an
 * interruption, has no target, has a dead target, or has a target beyond the ranged distance.
 * Detaching a shooter also detaches any projectile it still holds.
 */
using battle.Components;
using battle.EntityEngine;
using System.Collections.Generic;

namespace battle.Systems
{
    public sealed class SystemProjectileLauncher : ISystem
    {
        private BattleEngine battleEngine;

        public SystemProjectileLauncher()
			: base()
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
            var launcher = entity.GetComponent<ComponentProjectileLauncher>();
            if (launcher == null || launcher.projectile == null)
                return;

            battleEngine.engine.DetachEntity(launcher.projectile);
        }

        public void Update()
        {
            var engine = battleEngine.engine;


            var entitiesToLaunch = new List<Entity>();

            foreach (var node in engine.entities)
            {
                var launcher = node.GetComponent<ComponentProjectileLauncher>();
                if (launcher == null || launcher.projectile == null)
                    continue;

                var aiInfo = node.GetComponent<ComponentAi>();
                if (aiInfo == null)
                    continue;

                // During an interruption a prepared projectile is kept for later, unless the
                // shooter is still spawning or has died.
                if (aiInfo.interruptTimer > 0)
                {
                    if (aiInfo.state == ComponentAi.State.SPAWNING)
                    {
                        launcher.projectile = null;
                    }
                    else
                    {
                        var health = node.GetComponent<ComponentHealth>();
                        if (health != null && health.Current <= 0)
                        {
                            launcher.projectile = null;
                        }
                    }

                    continue;
                }

                var sensor = node.GetComponent<ComponentAiSensor>();
                if (sensor == null || sensor.target == null)
                {
                    launcher.projectile = null;
                    continue;
                }

                var targetHealth = sensor.target.GetComponent<ComponentHealth>();
                if (targetHealth.Current <= 0)
                {
                    launcher.projectile = null;
                    continue;
                }

                var model = node.GetComponent<ComponentAiModel>();
                // Both sides are squared, so no square root is needed; e.g. range 5 lets squared
                // distances up to 25 fire. SquaredDistances must hold the current target.
                int squaredDistance = sensor.SquaredDistances[sensor.target];
                if (squaredDistance > model.rangeDistanceSquared)
                {
                    launcher.projectile = null;
                    continue;
                }

                var projectile = launcher.projectile.GetComponent<ComponentProjectile>();
                projectile.target = sensor.target;

                entitiesToLaunch.Add(launcher.projectile);
                // Clearing the reference means each projectile is launched once.
                launcher.projectile = null;
            }

            // Attaching waits until after the loop so engine.entities is not changed while it is
            // enumerated.
            foreach (var entity in entitiesToLaunch)
            {
                engine.AttachEntity(entity);
            }
            entitiesToLaunch.Clear();
        }
    }
}
