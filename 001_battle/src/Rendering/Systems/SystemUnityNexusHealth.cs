/*
 * Mirrors each entity's health into its health bar and label. Values are written when the entity
 * attaches and refreshed on every update for entities that have both the view and health
 * components. When the entity detaches, they are reset to zero over the max. Entities lacking
 * either component are left untouched.
 */
using UnityEngine;

using battle;
using battle.Components;
using battle.EntityEngine;
using Rendering.Components;



namespace Rendering.Systems
{
	public sealed class SystemUnityNexusHealth : ISystem
    {
        BattleEngine battleEngine;

        public SystemUnityNexusHealth()
        {
        }

        public void SetBattleEngine(BattleEngine battleEngine)
        {
            this.battleEngine = battleEngine;
        }

        public void EntityAttached(Entity entity)
        {
            ComponentUnityNexusHealth viewModel = entity.GetComponent<ComponentUnityNexusHealth>();
            if (viewModel == null)
                return;

            ComponentHealth health = entity.GetComponent<ComponentHealth>();
            if (health != null)
            {
                // Casting max to float keeps the ratio fractional, so 250 of 1000 gives 0.25
                // rather than 0; a max of 0 would give a non-finite value.
                viewModel.healthSlider.value = health.Current / (float)health.max;
                viewModel.healthLabel.text = string.Format("{0}/{1}",
                                                            health.Current.FormatNumber(),
                                                            health.max.FormatNumber());
            }
        }

        public void EntityDetached(Entity entity)
        {
            ComponentUnityNexusHealth viewModel = entity.GetComponent<ComponentUnityNexusHealth>();
            if (viewModel == null)
                return;

            ComponentHealth health = entity.GetComponent<ComponentHealth>();
            if (health != null)
            {
                // On detach the bar empties and the label shows zero over the unchanged max,
                // whatever the last current value was.
                viewModel.healthSlider.value = 0;
                viewModel.healthLabel.text = string.Format("{0}/{1}",
                                                            (0f).FormatNumber(),
                                                            health.max.FormatNumber());
            }
        }
        
        public void Update()
        {
            foreach (var entity in battleEngine.engine.entities)
            {
                ComponentUnityNexusHealth viewModel = entity.GetComponent<ComponentUnityNexusHealth>();
                if (viewModel == null)
                    continue;

                ComponentHealth health = entity.GetComponent<ComponentHealth>();
                if (health != null)
                {
                    // This is recomputed on every update, not only when health changes, so the
                    // view follows health without any extra notification.
                    viewModel.healthSlider.value = health.Current / (float)health.max;
                    viewModel.healthLabel.text = string.Format("{0}/{1}",
                                                               health.Current.FormatNumber(),
                                                               health.max.FormatNumber());
                }
            }
        }
    }
}
