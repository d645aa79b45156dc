/*
 * Spawns effect prefabs for a unit's actions, hits and death, and forwards damage to its current
 * target. Start looks up the unit's AI, model and sensor components through EntityReference, and
 * OnLightning, OnMeleeAction and SendDamage read those fields, so they depend on Start having
 * found an EntityReference. Every spawned prefab has its AudioSource muted to match
 * ProjectSettingsUser.soundOff before it is cloned, and each clone is destroyed after 10 seconds.
 * SendDamage sends "OnTakeDamage" to the target's scene object, which is received by the
 * OnTakeDamage handlers in this class, UnitSettingsGates and UnitSettingsSounds.
 */
using UnityEngine;
using Rendering.Components;
using Rendering.Systems;
using Pf;
using battle.Systems;
using battle.Components;

namespace Rendering
{
	public class UnitSettingsEffects : MonoBehaviour
	{
		[System.NonSerialized] public EntityReference gote;
		/// <summary>
		/// Filled in Start from the entity behind gote; they stay null when no EntityReference is
		/// found.
		/// </summary>
		[System.NonSerialized] public battle.Components.ComponentAi entity_ai;
		[System.NonSerialized] public ComponentAiModel entity_model;
		[System.NonSerialized] public ComponentAiSensor entity_sensor;

		/// <summary>
		/// Separate scene objects that OnDestroy removes together with this unit.
		/// </summary>
		[System.NonSerialized] public HealthSprite healthSpriteInstance;
		[System.NonSerialized] public UISprite minimapSpriteInstance;

		public GameObject actionBeginEffect;
		public GameObject actionTriggerEffect;
		public float shadowTweenTime = 1.0f;
		public float corpseSinkDelay = 1.5f;
		public Vector3 corpseSinkDirection = Vector3.down;
		public float corpseSinkTime = 5.0f;
		public LightningRenderer lightningEffect;
		public GameObject takeDamageEffect;
		public GameObject deathEffect;
		public GameObject targetEffect;
		public GameObject areaEffect;

		public Transform[] actionBeginAnchors;
		public Transform[] actionTriggerAnchors;
		public Transform lightningAnchor;
		public Transform rotationAnchor;
		public Transform torsoAnchor;

		public Vector3 shadowTargetPositionShift;
		public float shadowRotation;
		public Vector3 shadowTargetScale;

		public string healthSprite;
		public string minimapSprite;

		public string[] teamMaterials;

		private Animator animator;

		private void OnActionBegin()
		{
			if (null == actionBeginEffect)
			{
				return;
			}

			// The mute flag is set on the prefab itself, so the clone made below starts with the
			// same setting.
			AudioSource audio_source = actionBeginEffect.GetComponent<AudioSource>();
			if (null != audio_source)
			{
				audio_source.mute = ProjectSettingsUser.soundOff;
			}

			// One effect is spawned per anchor; for example, two anchors give two clones. With no
			// anchors, a single clone is placed at the unit's position.
			if (actionBeginAnchors != null && actionBeginAnchors.Length > 0)
			{
				foreach (Transform anchor in actionBeginAnchors)
				{
					// base.transform is needed here because the local named transform declared
					// below is in scope for this whole loop body.
					var effect = Instantiate(actionBeginEffect, base.transform.position, Quaternion.identity) as GameObject;
					Destroy(effect, 10.0f);

					Transform transform = effect.transform;
					// Reparenting and then resetting the local values puts the effect exactly on
					// the anchor, with its rotation and scale.
					transform.parent = anchor;
					transform.localPosition = Vector3.zero;
					transform.localRotation = Quaternion.identity;
					transform.localScale = Vector3.one;
				}
			}
			else
			{
				var effect = Instantiate(actionBeginEffect, transform.position, Quaternion.identity);
				Destroy(effect, 10.0f);
			}
		}

		private void OnActionTrigger()
		{
			if (null == actionTriggerEffect)
			{
				return;
			}

			AudioSource audio_source = actionTriggerEffect.GetComponent<AudioSource>();
			if (null != audio_source)
			{
				audio_source.mute = ProjectSettingsUser.soundOff;
			}

			if (actionTriggerAnchors != null && actionTriggerAnchors.Length > 0)
			{
				foreach (Transform anchor in actionTriggerAnchors)
				{
					var effect = Instantiate(actionTriggerEffect, base.transform.position, Quaternion.identity) as GameObject;
					Destroy(effect, 10.0f);

					Transform transform = effect.transform;
					transform.parent = anchor;
					transform.localPosition = Vector3.zero;
					transform.localRotation = Quaternion.identity;
					transform.localScale = Vector3.one;
				}
			}
			else
			{
				var effect = Instantiate(actionTriggerEffect, transform.position, Quaternion.identity);
				Destroy(effect, 10.0f);
			}
		}

		/// <summary>
		/// Draws lightning from the unit to its sensor target and then applies damage. Any early
		/// return also skips SendDamage.
		/// </summary>
		private void OnLightning()
		{
            if (entity_sensor.target == null || entity_sensor.outOfRange)
            {
                return; 
            }

			Rendering.Components.ComponentUnityGameObject entity_target_rendering_game_object = entity_sensor.target.GetComponent<Rendering.Components.ComponentUnityGameObject>();
			int target_distance_squared;
			if (!entity_sensor.SquaredDistances.TryGetValue(entity_sensor.target, out target_distance_squared))
			{
				return;
			}					
			
			// The target must lie between sensorNearSquared and the smaller of
			// meleeDistanceSquared and sensorFarSquared. For example, with near 4, melee 9 and far
			// 100, a squared distance of 16 exceeds melee and nothing happens.
			if (entity_model.meleeDistanceSquared < target_distance_squared
				|| target_distance_squared < entity_model.sensorNearSquared
				|| entity_model.sensorFarSquared < target_distance_squared
				)
			{
				return;
			}									

            // Without a rendered instance for the target, no visuals are drawn, but damage is
            // still sent below.
            if (null != entity_target_rendering_game_object && null != entity_target_rendering_game_object.instance)
			{
				Transform lightning_transform_from;
				Vector3 from_position;
				if (null != lightningAnchor)
				{
					lightning_transform_from = lightningAnchor;
					from_position = lightning_transform_from.position;
				}
				else
				{
					// When there is no anchor, the start transform stays null and the unit's own
					// position is used.
					lightning_transform_from = null;
					from_position = transform.position;
				}

				Transform lightning_transform_to;
				Vector3 to_position;
                if (null != entity_target_rendering_game_object.effects && null != entity_target_rendering_game_object.effects.torsoAnchor)
				{
                    lightning_transform_to = entity_target_rendering_game_object.effects.torsoAnchor;
					to_position = lightning_transform_to.position;
				}
				else
				{
					// When the target has no torso anchor, the end transform stays null and the
					// target's instanceTransform position is used.
					lightning_transform_to = null;
                    to_position = entity_target_rendering_game_object.instanceTransform.position;
				}

				if (null != targetEffect)
				{
					AudioSource audio_source = targetEffect.GetComponent<AudioSource>();
					if (null != audio_source)
					{
						audio_source.mute = ProjectSettingsUser.soundOff;
					}

					var effect2 = Instantiate(targetEffect, to_position, Quaternion.identity);
					Destroy(effect2, 10.0f);
				}

				// Three separate lightning renderers are built over the same endpoints.
				for (int i = 0; i < 3; ++i)
				{
					LightningRenderer lightning = Instantiate(lightningEffect) as LightningRenderer;
					lightning.transform.position = from_position;
					lightning.BuildShaft(from_position, to_position);
					lightning.from = lightning_transform_from;
					lightning.to = lightning_transform_to;
				}
			}

            SendDamage(); 
		}

		private void OnDeath()
		{
			// Adds the death sequence behaviour to this object before the optional death effect is
			// spawned.
			gameObject.AddComponent<UnitDeathSequence>();

			if (null != deathEffect)
			{
				AudioSource audio_source = deathEffect.GetComponent<AudioSource>();
				if (null != audio_source)
				{
					audio_source.mute = ProjectSettingsUser.soundOff;
				}

				var effect = Instantiate(deathEffect, transform.position, Quaternion.identity);
				Destroy(effect, 10.0f);
			}
		}

		/// <summary>
		/// Spawns the area effect at the unit's position, with no distance check here, then sends
		/// damage.
		/// </summary>
		private void OnMeleeAction()
		{
			if (null != areaEffect)
			{
				AudioSource audio_source = areaEffect.GetComponent<AudioSource>();
				if (null != audio_source)
				{
					audio_source.mute = ProjectSettingsUser.soundOff;
				}

				var effect = Instantiate(areaEffect, transform.position, Quaternion.identity);
				Destroy(effect, 10.0f);
			}

            SendDamage(); 
		}

        /// <summary>
        /// Sends damage only while the AI is in the Attack state.
        /// </summary>
        private void SendDamage()
        {
            if (entity_ai.state != ComponentAi.State.Attack)
            {
                return ;
            }

            if (entity_sensor.target != null)
            {
				battle.Components.ComponentTeam entity_target_team = entity_sensor.target.GetComponent<battle.Components.ComponentTeam>();
				battle.Components.ComponentNexusMarker entity_nexus_marker = entity_sensor.target.GetComponent<battle.Components.ComponentNexusMarker>();
				Rendering.Components.ComponentUnityGameObject entity_target_rendering_game_object = entity_sensor.target.GetComponent<Rendering.Components.ComponentUnityGameObject>();

				GameObject instance = null;
				// A team 1 target carrying a nexus marker has its damage redirected to the
				// environment's enemyGates object instead of its own instance.
				if (entity_target_team.number == 1 
					&& null != entity_nexus_marker)
				{
					if (null != EnvironmentSettings.instance)
					{
						instance = EnvironmentSettings.instance.enemyGates;
					}
				}
				else
				{
					if (null != entity_target_rendering_game_object)
					{
						instance = entity_target_rendering_game_object.instance;
					}
				}

				if (null != instance)
				{
					// DontRequireReceiver means a target with no OnTakeDamage handler raises no
					// error.
					instance.SendMessage("OnTakeDamage", SendMessageOptions.DontRequireReceiver);
				}
            }
        }

		private void Awake()
		{
			animator = GetComponent<Animator>();
		}

		void Start()
		{
			gote = GetComponent<EntityReference>();

			// Without an EntityReference the entity fields stay null.
			if (null == gote)
			{
				return;
			}

			entity_ai = gote.entity.GetComponent<battle.Components.ComponentAi>();
            entity_model = gote.entity.GetComponent<ComponentAiModel>();
			entity_sensor = gote.entity.GetComponent<ComponentAiSensor>();
		}

		void OnHit()
		{
		}

		/// <summary>
		/// Plays the hit animation only while the move bool is set on the animator;
		/// OnTakeSpellDamage below triggers it unconditionally.
		/// </summary>
		void OnTakeDamage()
		{
			if (animator.GetBool(SystemUnityAIAnimatorController.move_bool_hash))
			{
				animator.SetTrigger(SystemUnityAIAnimatorController.take_damage_trigger_hash);
			}
		}

        void OnTakeSpellDamage()
        {
            animator.SetTrigger(SystemUnityAIAnimatorController.take_damage_trigger_hash);
        }

		void OnDestroy()
		{
			if (null != minimapSpriteInstance)
			{
				Destroy(minimapSpriteInstance.gameObject);
			}

			if (null != healthSpriteInstance)
			{
				Destroy(healthSpriteInstance.gameObject);
			}
		}
	}
}
