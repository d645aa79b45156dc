/*
 * Applies a pending speed change to each entity holding a ComponentModificatorSpeedTarget: its
 * percent is copied into ComponentAi.speedMod while duration is positive, and once the duration
 * runs out speedMod is reset to 100 and the component is removed.
 */
using battle.Components;
using battle.EntityEngine;

namespace battle.Systems
{
    public sealed class SystemModificatorSpeed2Target : ISystem
    {
        private BattleEngine battleEngine;

        public SystemModificatorSpeed2Target()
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
        }

        public void Update()
        {
            var engine = battleEngine.engine;

            foreach (var node in engine.entities)
            {
                var target = node.GetComponent<ComponentModificatorSpeedTarget>();
                if (target == null)
                    continue;

                var aiInfo = node.GetComponent<ComponentAi>();
                if (target.duration > 0)
                {
                    aiInfo.speedMod = target.percent;
                }
                else
                {
                    aiInfo.speedMod = 100;

                    node.DetachComponent<ComponentModificatorSpeedTarget>();
                }

                // Duration drops by 10 after the check, so duration 30 keeps the percent for three
                // updates and resets on the fourth.
                target.duration -= 10;
            }
        }
    }
}
