/*
 * Rendering systems that mirror battle-engine entities into Unity objects. Each implements
 * ISystem, receives the BattleEngine through SetBattleEngine, reacts as entities are attached or
 * detached, and on Update walks the engine's entity list to push simulation state into Unity.
 * SystemUnityGameObjectManager spawns or adopts each unit's GameObject and fills
 * ComponentUnityGameObject. The animator, health, look-at and minimap systems read its instance,
 * instanceTransform and effects, so they expect that attach step to have run first. The other
 * systems drive animator parameters from AI state, open and close the enemy gates, place health
 * bars and minimap icons, and spawn spell effects.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using battle;
using battle.Common;
using battle.EntityEngine;
using battle.Components;
using Rendering.Components;

namespace Rendering.Systems
{
	/// <summary>
	/// Keeps each unit's Animator in step with its ComponentAi. Every frame it scales playback
	/// speed by AI state and speed modifier. On frames where the AI reports a state change, it
	/// clears the four state bools and sets the one that matches the new state.
	/// </summary>
	public sealed class SystemUnityAIAnimatorController : ISystem
	{
		private BattleEngine battleEngine;
		
		public SystemUnityAIAnimatorController() {}
		
		public void SetBattleEngine(BattleEngine battleEngine)
		{
			this.battleEngine = battleEngine;
		}
		
		/// <summary>
		/// Parameter hashes are computed once so animator calls skip string lookups; the strings
		/// must match the parameter names in the unit animator controllers.
		/// </summary>
		static public int cheer_trigger_hash = Animator.StringToHash("Cheer trigger");
		static public int death_trigger_hash = Animator.StringToHash("Death trigger");
		static public int move_bool_hash = Animator.StringToHash("Move bool");
		static public int melee_bool_hash = Animator.StringToHash("Melee bool");
		static public int range_bool_hash = Animator.StringToHash("Range bool");
		static public int actions_switch_float_hash = Animator.StringToHash("Actions switch float");
		static public int idle_bool_hash = Animator.StringToHash("Idle bool");
		static public int movement_blending_hash = Animator.StringToHash("Movement blending");
		static public int take_damage_trigger_hash = Animator.StringToHash("Take damage trigger");
		static public int idle_random_int_hash = Animator.StringToHash("Idle random int");

		static public void Cheer(Entity entity)
		{
			// The method is static and the class is not a MonoBehaviour, so the coroutine runs on
			// the shared CoroutineHandler runner.
			CoroutineHandler.StartCoroutine_Static(Cheer_Coroutine(entity));
		}
		/// <summary>
		/// First shows the idle pose, weighting layer 2 fully when the controller has at least
		/// three layers. It then waits a random 0.1 to 1.5 seconds, which staggers units cheering
		/// together. Finally it clears all state bools, restores speed 1 and fires the cheer
		/// trigger.
		/// </summary>
		static IEnumerator Cheer_Coroutine(Entity entity)
		{
			if(null == entity)
			{
				yield break;
			}
			ComponentUnityAnimator animator = entity.GetComponent<ComponentUnityAnimator>();
			if(null == animator || null == animator.animator)
			{
				yield break;
			}
			animator.animator.SetBool(idle_bool_hash, true);
			if(animator.animator.layerCount >= 3){ animator.animator.SetLayerWeight(2, 1f); }
			yield return new WaitForSeconds(UnityEngine.Random.Range(0.1f, 1.5f));
			// Checked again after the wait because the Animator may have been destroyed meanwhile;
			// Unity's overloaded null check catches a destroyed object.
			if(null == animator || null == animator.animator)
			{
				yield break;
			}
			animator.animator.SetBool(move_bool_hash, false);
			animator.animator.SetBool(melee_bool_hash, false);
			animator.animator.SetBool(range_bool_hash, false);
			animator.animator.SetBool(idle_bool_hash, false);
			if(animator.animator.layerCount >= 3){ animator.animator.SetLayerWeight(2, 0f); }
			animator.animator.speed = 1f;
			animator.animator.SetTrigger(cheer_trigger_hash);
			// Removes the idle randomizer for good: it is disabled first, the random idle index is
			// set back to -1, and then the component is destroyed, which Unity defers to the end
			// of the frame.
			IdleRandomizer idleRandomizer = animator.animator.GetComponent<IdleRandomizer>();
			if(null != idleRandomizer)
			{
				idleRandomizer.enabled = false;
				animator.animator.SetInteger(idle_random_int_hash, -1);
				UnityEngine.Object.Destroy(idleRandomizer);
			}
		}

		/// <summary>
		/// Fetches the Animator from the unit's GameObject instance and puts it in a neutral state:
		/// four state bools off, layer 2 weight zero, random idle index -1. An entity with
		/// ComponentUnityAnimator is assumed to also carry ComponentUnityGameObject with a live
		/// instance.
		/// </summary>
		public void EntityAttached(Entity entity)
		{
			ComponentUnityAnimator animatorComponent = entity.GetComponent<ComponentUnityAnimator>();
			if(null != animatorComponent)
			{
				ComponentUnityGameObject unityGameObject = entity.GetComponent<ComponentUnityGameObject>();
				animatorComponent.animator = unityGameObject.instance.GetComponent<Animator>();
				animatorComponent.animator.SetBool(move_bool_hash, false);
				animatorComponent.animator.SetBool(melee_bool_hash, false);
				animatorComponent.animator.SetBool(range_bool_hash, false);
				animatorComponent.animator.SetBool(idle_bool_hash, false);
				if(animatorComponent.animator.layerCount >= 3){ animatorComponent.animator.SetLayerWeight(2, 0f); }
				animatorComponent.animator.SetInteger(idle_random_int_hash, -1);
			}
		}
		public void EntityDetached(Entity entity)
		{
			ComponentUnityAnimator animatorComponent = entity.GetComponent<ComponentUnityAnimator>();
			if(null != animatorComponent)
			{
				animatorComponent.animator.SetBool(move_bool_hash, false);
				animatorComponent.animator.SetBool(melee_bool_hash, false);
				animatorComponent.animator.SetBool(range_bool_hash, false);
				animatorComponent.animator.SetBool(idle_bool_hash, false);
				if(animatorComponent.animator.layerCount >= 3){ animatorComponent.animator.SetLayerWeight(2, 0f); }
				// Death plays at the inverse of the time scale, e.g. time_scale 2 gives speed 0.5.
				// The idle randomizer is then removed the same way as in the cheer path.
				animatorComponent.animator.speed = 1f / TimeManager.time_scale;
				animatorComponent.animator.SetTrigger(death_trigger_hash);
				IdleRandomizer idleRandomizer = animatorComponent.animator.GetComponent<IdleRandomizer>();
				if(null != idleRandomizer)
				{
					idleRandomizer.enabled = false;
					animatorComponent.animator.SetInteger(idle_random_int_hash, -1);
					UnityEngine.Object.Destroy(idleRandomizer);
				}
			}
		}
		public void Update()
		{
			// Entities lacking either an animator component or an AI component are skipped.
			foreach(Entity entity in battleEngine.engine.entities)
			{
				ComponentUnityAnimator animatorComponent = entity.GetComponent<ComponentUnityAnimator>();
				if(null == animatorComponent)
				{
					continue;
				}
				ComponentAi aiComponent = entity.GetComponent<ComponentAi>();
				if(null == aiComponent)
				{
					continue;
				}
				// speedMod is read as a percentage, so 150 gives a factor of 1.5.
				float speedMod = aiComponent.speedMod / 100f;
				switch(aiComponent.state)
				{
					case ComponentAi.State.Move: {
						// Move divides by the time scale and shifts the blend by half the time
						// scale's excess over 1; speedMod 100, time_scale 2 and movementBlending
						// 0.2 give speed 0.5 and blend 0.7.
						animatorComponent.animator.speed = speedMod / TimeManager.time_scale;
						animatorComponent.animator.SetFloat(movement_blending_hash, animatorComponent.movementBlending + (TimeManager.time_scale - 1f) / 2f);
					}
					break;
					// Attacks use per-unit multipliers on top of speedMod, idle actions play at 1,
					// and any other state uses speedMod alone.
					case ComponentAi.State.MeleeAction: {
						animatorComponent.animator.speed = speedMod * animatorComponent.meleeSpeedScale;
					}
					break;
					case ComponentAi.State.RangedAction: {
						animatorComponent.animator.speed = speedMod * animatorComponent.rangeSpeedScale;
					}
					break;
					case ComponentAi.State.IdleAction: {
						animatorComponent.animator.speed = 1f;
					}
					break;
					default: {
						animatorComponent.animator.speed = speedMod;
					}
					break;
				}
				// Speed is refreshed every frame, but the bools below are rewritten only on the
				// frame the AI flags a state change.
				if(!aiComponent.stateChange)
				{
					continue;
				}
				// Random.Range with int arguments excludes the upper bound, so attack_hack 2
				// yields 0 or 1. Whatever value attack_hack held applies to the first transition
				// only, because it is then fixed at 2.
				animatorComponent.animator.SetFloat(actions_switch_float_hash, (float)UnityEngine.Random.Range(0, animatorComponent.attack_hack));
				animatorComponent.attack_hack = 2;
				// All bools and layer 2 are cleared first, so only the new state's bool remains
				// set after the switch.
				animatorComponent.animator.SetBool(move_bool_hash, false);
				animatorComponent.animator.SetBool(melee_bool_hash, false);
				animatorComponent.animator.SetBool(range_bool_hash, false);
				animatorComponent.animator.SetBool(idle_bool_hash, false);
				if(animatorComponent.animator.layerCount >= 3){ animatorComponent.animator.SetLayerWeight(2, 0f); }
				switch(aiComponent.state)
				{
					case ComponentAi.State.Move: {
						animatorComponent.animator.SetBool(move_bool_hash, true);
					}
					break;
					case ComponentAi.State.MeleeAction: {
						animatorComponent.animator.SetBool(melee_bool_hash, true);
					}
					break;
					case ComponentAi.State.RangedAction: {
						animatorComponent.animator.SetBool(range_bool_hash, true);
					}
					break;
					// Only the Idle state turns layer 2 on; any unlisted state falls back to the
					// idle bool without the layer.
					case ComponentAi.State.Idle: {
						if(animatorComponent.animator.layerCount >= 3){ animatorComponent.animator.SetLayerWeight(2, 1f); }
						animatorComponent.animator.SetBool(idle_bool_hash, true);
					}
					break;
					default: {
						animatorComponent.animator.SetBool(idle_bool_hash, true);
					}
					break;
				}
			}
		}
	}
	/// <summary>
	/// Opens the enemy gate model while a spawner has delayed entities queued or a cell near a
	/// spawner is blocked. It closes the gate once the timer elapses without either condition. When
	/// team 1's nexus entity is removed, it swaps the gate objects for an explosion.
	/// </summary>
	public sealed class SystemUnityEnemyGates : ISystem
	{
		private BattleEngine battleEngine;
		private GameObject gates;
		private GameObject[] gatesDisable;
		private GameObject gatesExplosion;
		private Animator gatesAnimator;
		private int open_int_hash;
		/// <summary>
		/// Reset on every frame the gate has a reason to be open and ticked otherwise; the gate
		/// stays open until GetElapsed reports true.
		/// </summary>
		private Timer delay = new Timer(30, 30);
		/// <summary>
		/// Rectangular-grid offsets from a spawner's cell that are probed for blocking nodes.
		/// </summary>
		private Vector2i[] shifts;
		private bool previousOpenState;
		public SystemUnityEnemyGates(GameObject gates, GameObject[] enemyGatesDisable, GameObject gatesExplosion)
		{
			this.gates = gates;
			this.gatesDisable = enemyGatesDisable;
			this.gatesExplosion = gatesExplosion;
			// Without gates, or without an Animator on them, the constructor stops early;
			// gatesAnimator stays null, so Update returns immediately. The explosion objects are
			// still stored.
			if(null == gates)
			{
				return;
			}
			this.gatesAnimator = gates.GetComponent<Animator>();
			this.open_int_hash = Animator.StringToHash("Open");
			if(null == this.gatesAnimator)
			{
				return;
			}
			// Starts at 0; Update writes 1 for open and 2 for closed, so 0 remains until the first
			// opening.
			gatesAnimator.SetInteger(open_int_hash, 0);
			this.shifts = new Vector2i[]
			{
				new Vector2i(1, 2),
				new Vector2i(0, 0),
				new Vector2i(1, -2),
				new Vector2i(3, 2),
				new Vector2i(2, 0),
				new Vector2i(3, -2)
			};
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
			// The explosion starts only when the removed entity carries both a nexus marker and
			// team number 1.
			ComponentNexusMarker nexus = entity.GetComponent<ComponentNexusMarker>();
			if(null == nexus)
			{
				return;
			}
			ComponentTeam team = entity.GetComponent<ComponentTeam>();
			if(null == team || 1 != team.number)
			{
				return;
			}
			CoroutineHandler.StartCoroutine_Static(Explosion_Coroutine());
		}
		/// <summary>
		/// After 0.4 seconds it hides every gate object and shows the explosion. It does nothing
		/// unless a non-empty disable list and an explosion object were both supplied.
		/// </summary>
		IEnumerator Explosion_Coroutine()
		{
			yield return new WaitForSeconds(0.4f);
			if(null != gatesDisable && gatesDisable.Length > 0 && null != gatesExplosion)
			{
				foreach(GameObject go in gatesDisable)
				{
					go.SetActive(false);
				}
				gatesExplosion.SetActive(true);
			}
		}
		public void Update()
		{
			if(null == gatesAnimator)
			{
				return;
			}
			foreach(Entity entity in battleEngine.engine.entities)
			{
				ComponentSpawner spawner = entity.GetComponent<ComponentSpawner>();
				if(null == spawner)
				{
					continue;
				}
				ComponentTransform transform = entity.GetComponent<ComponentTransform>();
				if(null == transform)
				{
					continue;
				}
				// Queued delayed entities open the gate outright; otherwise each of the six
				// shifted cells is checked, and any block count above zero opens it.
				bool open = spawner.delayedEntities.Count > 0;
				if(!open)
				{
					Pf.HexGrid grid = battleEngine.searchGrid;
					Vector2i logicCoordinates = grid.LogicToRect(transform.Position);
					foreach(Vector2i shift in shifts)
					{
						Vector2i position = logicCoordinates + shift;
						Pf.Node node = grid.GetByRect(position);
						if(node.block > 0)
						{
							open = true;
							break;
						}
					}
				}
				// Resetting on every open frame means the closing countdown restarts from full
				// after the last open frame.
				if(open)
				{
					delay.Reset();
				} else {
					delay.Tick();
					open = !delay.GetElapsed();
				}
				// The animator value and the OnOpenAction or OnCloseAction message are sent only
				// when the state flips, not every frame.
				if(previousOpenState != open)
				{
					previousOpenState = open;
					gatesAnimator.SetInteger(open_int_hash, open ? 1 : 2);
					if(open)
					{
						gates.SendMessage("OnOpenAction", SendMessageOptions.DontRequireReceiver);
					} else {
						gates.SendMessage("OnCloseAction", SendMessageOptions.DontRequireReceiver);
					}
				}
			}
		}
	}
	/// <summary>
	/// Owns each entity's Unity instance. On attach it spawns the instance if needed, tags it with
	/// the entity, places it and adds helper components. On detach it schedules the instance's
	/// destruction.
	/// </summary>
	public sealed class SystemUnityGameObjectManager : ISystem
	{
		private BattleEngine battleEngine;
		
		public SystemUnityGameObjectManager() {}
		
		public void SetBattleEngine(BattleEngine battleEngine)
		{
			this.battleEngine = battleEngine;
		}
		
		public void EntityAttached(Entity entity)
		{
			ComponentUnityGameObject unityGameObject = entity.GetComponent<ComponentUnityGameObject>();
			if(null != unityGameObject)
			{
				// A preset instance is reused; otherwise one is spawned from the AI model's unit
				// id and the component's grade, which requires ComponentAiModel.
				if(null == unityGameObject.instance)
				{
					ComponentAiModel modelComponent = entity.GetComponent<ComponentAiModel>();
					unityGameObject.instance = UnitSpawner.InstantiateUnit(modelComponent.stats.unitId, unityGameObject.grade);
				}
				unityGameObject.instanceTransform = unityGameObject.instance.transform;
				unityGameObject.effects = unityGameObject.instance.GetComponent<UnitSettingsEffects>();

				if(null == entity.GetComponent<ComponentTowerMarker>())
				{
					unityGameObject.instanceTransform.SetLayerRecursively(LayerMask.NameToLayer("cam2"));
				} else {
					unityGameObject.instanceTransform.SetLayerRecursively(LayerMask.NameToLayer("cam2_NO_Light"));
				}

				// EntityReference stores the entity on the GameObject, so Unity-side scripts can
				// get from the object back to the entity.
				EntityReference entityReference = unityGameObject.instance.AddComponent<EntityReference>();
				entityReference.entity = entity;
				ComponentTransform transform = entity.GetComponent<ComponentTransform>();
				if(null != transform)
				{
					// Snapped to the world position of its logical grid cell before the
					// interpolation helpers are added and initialised.
					unityGameObject.instanceTransform.position = battleEngine.searchGrid.GetByLogic(transform.Position).world_position.ToVector3();
				}
				InterpolatePosition interpolatePosition = unityGameObject.instance.AddComponent<InterpolatePosition>();
				interpolatePosition.Init();
				InterpolateRotation interpolateRotation = unityGameObject.instance.AddComponent<InterpolateRotation>();
				interpolateRotation.Init();
				TowerAttackIndicatorOnTouch indicator = unityGameObject.instance.AddComponent<TowerAttackIndicatorOnTouch>();
				indicator.Init();
				DamageIndicator damageIndicator = unityGameObject.instance.AddComponent<DamageIndicator>();
				damageIndicator.Init();
			}
		}
		public void EntityDetached(Entity entity)
		{
			ComponentUnityGameObject unityGameObject = entity.GetComponent<ComponentUnityGameObject>();
			if(null != unityGameObject && null != unityGameObject.instance)
			{
				// Destruction is delayed 10 seconds, which leaves time for the death trigger set
				// by the animator system's detach.
				UnityEngine.Object.Destroy(unityGameObject.instance, 10f);
			}
		}
		public void Update()
		{
		}
	}
	/// <summary>
	/// Creates a health-bar sprite under the UI health panel for each entity with
	/// ComponentUnityHealth, styles it by tower or unit tier, and refreshes its value each frame.
	/// </summary>
	public sealed class SystemUnityHealth : ISystem
	{
		private BattleEngine battleEngine;
		private Dictionary<string, HealthSprite> icons;
		private UIPanel healthPanel;
		
		public SystemUnityHealth(UIPanel healthPanel)
		{
			this.healthPanel = healthPanel;
		}
		
		public void SetBattleEngine(BattleEngine battleEngine)
		{
			// The sprite cache is created here rather than in the constructor, so this call must
			// come before any EntityAttached.
			this.icons = new Dictionary<string, HealthSprite>();
			this.battleEngine = battleEngine;
		}

		/// <summary>
		/// tiers maps a combined grade (1 plus three upgrade grades) to a bar tier from 0 to 4, and
		/// scales maps that tier to a bar size. The grade must stay within 0 to 10.
		/// </summary>
		static readonly int[] tiers = new int[] { 0, 1, 1, 1, 2, 2, 2, 3, 3, 3, 4 };
		static readonly float[] scales = new float[] { 0.0f, 1.0f, 1.1f, 1.12f, 1.12f };

		public void EntityAttached(Entity entity)
		{
			ComponentUnityHealth unityHealth = entity.GetComponent<ComponentUnityHealth>();
			if(null == unityHealth)
			{
				return;
			}
			ComponentTeam team = entity.GetComponent<ComponentTeam>();
			ComponentUnityGameObject unityGameObject = entity.GetComponent<ComponentUnityGameObject>();
			HealthSprite source = null;
			// Units take the sprite name from their effects settings and others from the component
			// itself; each name is loaded from Resources once, then served from the cache.
			string healthSpriteName = null != unityGameObject ? unityGameObject.effects.healthSprite : unityHealth.healthSprite;
			if(!icons.TryGetValue(healthSpriteName, out source))
			{
				source = Resources.Load<HealthSprite>(string.Format("Sprites/Health/{0}", healthSpriteName));
				icons.Add(healthSpriteName, source);
			}
			unityHealth.instance = UnityEngine.Object.Instantiate(source) as HealthSprite;
			// Moved to the health panel's layer and parented under it, so the bar lives in that UI
			// panel.
			unityHealth.instance.transform.SetLayerRecursively(healthPanel.cachedGameObject.layer);
			ComponentHealth health = entity.GetComponent<ComponentHealth>();
			// Initial fill is current over max health, e.g. 30 of 120 gives 0.25; ComponentHealth
			// must be present.
			unityHealth.instance.value = (float)(health.Current) / (float)(health.max);
			unityHealth.instance.foreground.fillAmount = unityHealth.instance.value;
			if(null != unityGameObject)
			{
				unityGameObject.effects.healthSpriteInstance = unityHealth.instance;
			}
			Transform t = unityHealth.instance.transform;
			t.parent = healthPanel.transform;
			// The bar gets the unit's transform as its SyncPosition target only when the entity
			// has a GameObject.
			SyncPosition syncPosition = unityHealth.instance.gameObject.AddComponent<SyncPosition>();
			if(null != unityGameObject)
			{
				syncPosition.target = unityGameObject.instanceTransform;
			}
			ComponentTowerMarker towerMarker = entity.GetComponent<ComponentTowerMarker>();
			// Tower bars are anchored to the renderer whose bounds reach highest, raised 1.5 units
			// and turned with the main camera. This branch uses the GameObject instance, so towers
			// need ComponentUnityGameObject.
			if(null != towerMarker)
			{
				ShiftPositionByRenderingBounds shiftPositionByRenderingBounds = unityHealth.instance.gameObject.AddComponent<ShiftPositionByRenderingBounds>();
				float tempHeight = 0f;
				foreach(Renderer renderer in unityGameObject.instance.GetComponentsInChildren<Renderer>())
				{
					if(tempHeight < renderer.bounds.max.y)
					{
						tempHeight = renderer.bounds.max.y;
						shiftPositionByRenderingBounds.target_renderer = renderer;
					}
				}
				shiftPositionByRenderingBounds.shift_position = new Vector3(0f, 1.5f, 0f);
				SyncRotation syncRotation = unityHealth.instance.gameObject.AddComponent<SyncRotation>();
				syncRotation.target = UnityEngine.Camera.main.transform;
			} else {
				ComponentAiModel ai_model = entity.GetComponent<ComponentAiModel>();
				// Unit bars pick sprite names and scale from the team-specific upgrade grades;
				// team 0 uses the G sprites and every other team uses R.
				int health_grade = CuteTowers.thisStatic.battleEngine.GetUnitGradeHealth(ai_model.stats.unitId, team.number);
				int damage_grade = CuteTowers.thisStatic.battleEngine.GetUnitGradeDamage(ai_model.stats.unitId, team.number);
				int speed_grade = CuteTowers.thisStatic.battleEngine.GetUnitGradeSpeed(ai_model.stats.unitId, team.number);
				// Example: damage grade 1, health grade 2 and speed grade 1 give grade 5, tier 2,
				// scale 1.1 and sprites tier2_HB_G_01/_02 for team 0.
				int grade = 1 + damage_grade + health_grade + speed_grade;
				int tier_idx = tiers[grade];
				float scale = scales[tier_idx];
				string team_letter = team.number == 0 ? "G" : "R";
				unityHealth.instance.background.spriteName = string.Format("tier{0}_HB_{1}_02", tier_idx, team_letter);
				unityHealth.instance.background.alpha = .5f;
				unityHealth.instance.background.transform.localScale = new Vector3(scale, scale, scale);
				unityHealth.instance.foreground.spriteName = string.Format("tier{0}_HB_{1}_01", tier_idx, team_letter);
				unityHealth.instance.foreground.transform.localScale = new Vector3(scale, scale, scale);
			}
		}
		public void EntityDetached(Entity entity)
		{
		}
		public void Update()
		{
			foreach(Entity entity in battleEngine.engine.entities)
			{
				ComponentUnityHealth unityHealth = entity.GetComponent<ComponentUnityHealth>();
				if(null == unityHealth)
				{
					continue;
				}
				ComponentHealth health = entity.GetComponent<ComponentHealth>();
				if(null != health)
				{
					// Only the sprite's value field is refreshed here; the foreground fillAmount
					// was written directly once, on attach.
					unityHealth.instance.value = (float)(health.Current) / (float)(health.max);
				}
			}
		}
	}
	/// <summary>
	/// Sets facing. On attach, a unit faces along +x or −x according to its target team. On AI
	/// state changes into a melee or ranged action against a living, in-reach target, DirectionReal
	/// is pointed at that target's cell.
	/// </summary>
	public sealed class SystemUnityLookAtTarget : ISystem
	{
		private BattleEngine battleEngine;
		
		public SystemUnityLookAtTarget() {}
		
		public void SetBattleEngine(BattleEngine battleEngine)
		{
			this.battleEngine = battleEngine;
		}
		
		public void EntityAttached(Entity entity)
		{
			ComponentUnityGameObject unityComponent = entity.GetComponent<ComponentUnityGameObject>();
			if(null == unityComponent)
			{
				return;
			}
			ComponentTransform transform = entity.GetComponent<ComponentTransform>();
			if(null == transform)
			{
				return;
			}
			ComponentAiModel model = entity.GetComponent<ComponentAiModel>();
			if(null == model)
			{
				return;
			}
			// Units targeting team 1 face +x, all others −x. The rotation anchor, or the root
			// transform if no anchor is set, is turned to match immediately.
			if(1 == model.targetTeamNumber)
			{
				transform.DirectionReal = new Vector3f(1.0f, 0f, 0f);
			} else {
				transform.DirectionReal = new Vector3f(-1.0f, 0f, 0f);
			}
			Transform t = unityComponent.effects.rotationAnchor != null ? unityComponent.effects.rotationAnchor : unityComponent.instanceTransform;
			t.rotation = Quaternion.LookRotation(transform.DirectionReal.ToVector3());
		}
		public void EntityDetached(Entity entity)
		{
		}
		public void Update()
		{
			foreach(Entity entity in battleEngine.engine.entities)
			{
				ComponentAi ai = entity.GetComponent<ComponentAi>();
				// Work is done only on frames where the AI flags a state change.
				if(null == ai || !ai.stateChange)
				{
					continue;
				}
				ComponentAiSensor sensor = entity.GetComponent<ComponentAiSensor>();
				if(null == sensor || null == sensor.target)
				{
					continue;
				}
				ComponentHealth targetHealth = sensor.target.GetComponent<ComponentHealth>();
				if(null == targetHealth || 0 >= targetHealth.Current)
				{
					continue;
				}
				ComponentAiModel model = entity.GetComponent<ComponentAiModel>();
				// Compares squared distances, so no square root is taken; SquaredDistances is
				// assumed to hold an entry for the current target.
				int distance = sensor.SquaredDistances[sensor.target];
				// Skipped only when the target is beyond both the melee and the ranged reach.
				if(distance > model.meleeDistanceSquared && distance > model.rangeDistanceSquared)
				{
					continue;
				}
				switch(ai.state)
				{
				case ComponentAi.State.MeleeAction:
				case ComponentAi.State.RangedAction:
					{
						ComponentTransform transform = entity.GetComponent<ComponentTransform>();
						ComponentTransform sensorTransform = sensor.target.GetComponent<ComponentTransform>();
						Pf.HexGrid searchGrid = battleEngine.searchGrid;
						// Direction is the world-space difference between the two cells divided by
						// its length; a difference of (3, 0, 4) has length 5 and becomes (0.6, 0,
						// 0.8).
						transform.DirectionReal = searchGrid.GetByLogic(sensorTransform.Position).world_position - searchGrid.GetByLogic(transform.Position).world_position;
						float length = (float)System.Math.Sqrt(Vector3f.Dot(transform.DirectionReal, transform.DirectionReal));
						transform.DirectionReal = transform.DirectionReal / length;
					}
					break;
				}
			}
		}
	}
	/// <summary>
	/// Places a team-coloured icon on a one-dimensional minimap strip and keeps its x in step with
	/// the unit's world x each frame, measured as a fraction of the grid's width.
	/// </summary>
	public sealed class SystemUnityMinimap : ISystem
	{
		private BattleEngine battleEngine;
		private UIBattleMinimap minimapNode;
		private Dictionary<string, UIBattleMinimapIcon> icons = new Dictionary<string, UIBattleMinimapIcon>();
		public SystemUnityMinimap(UIBattleMinimap minimapNode)
		{
			this.minimapNode = minimapNode;
		}
		
		public void SetBattleEngine(BattleEngine battleEngine)
		{
			this.battleEngine = battleEngine;
		}
		
		public void EntityAttached(Entity entity)
		{
			ComponentTeam team = entity.GetComponent<ComponentTeam>();
			if(null == team)
			{
				return;
			}
			ComponentUnityGameObject unityGameObject = entity.GetComponent<ComponentUnityGameObject>();
			if(null == unityGameObject || null == unityGameObject.effects || null == unityGameObject.effects.minimapSprite)
			{
				return;
			}
			UIBattleMinimapIcon source;
			string minimapSpriteName = unityGameObject.effects.minimapSprite;
			// Empty names and missing resources leave the entity without an icon. A missing
			// resource is not cached, so it is looked up again for the next entity that names it.
			if(string.IsNullOrEmpty(minimapSpriteName))
			{
				return;
			}
			if(!icons.TryGetValue(minimapSpriteName, out source))
			{
				source = Resources.Load<UIBattleMinimapIcon>(string.Format("Sprites/Minimap/{0}", minimapSpriteName));
				if(null == source)
				{
					return;
				}
				icons.Add(minimapSpriteName, source);
			}
			// The prefab's icons are indexed by team number, so it needs an entry for each team in
			// play.
			UISprite sprite = source.icons[team.number];
			unityGameObject.effects.minimapSpriteInstance = UnityEngine.Object.Instantiate(sprite) as UISprite;
			unityGameObject.effects.minimapSpriteInstance.transform.parent = minimapNode.transform;
			unityGameObject.effects.minimapSpriteInstance.MakePixelPerfect();
			float posX = unityGameObject.instanceTransform.position.x;
			// Grid width in world units is columns × cell_radius × 2. For example, 40 columns at
			// radius 0.9 give 72, so a unit at x 36 gets 0.5 and sits halfway across the widget.
			float posP = posX / (battleEngine.searchGrid.size.x * battleEngine.searchGrid.cell_radius * 2f);
			UIWidget w = minimapNode.thisWidget;
			unityGameObject.effects.minimapSpriteInstance.transform.localPosition = new Vector3(posP * w.width, 0f, 0f);
			// Any UIPanel copied from the prefab is removed, so the icon falls under the minimap's
			// own panel.
			UIPanel panel = unityGameObject.effects.minimapSpriteInstance.GetComponent<UIPanel>();
			if(null != panel)
				UnityEngine.Object.Destroy(panel);
		}
		public void EntityDetached(Entity entity)
		{
		}
		public void Update()
		{
			foreach(Entity entity in battleEngine.engine.entities)
			{
				ComponentUnityGameObject unityGameObject = entity.GetComponent<ComponentUnityGameObject>();
				if(null == unityGameObject || null == unityGameObject.effects || null == unityGameObject.effects.minimapSpriteInstance)
				{
					continue;
				}
				float posX = unityGameObject.instanceTransform.position.x;
				float posP = posX / (battleEngine.searchGrid.size.x * battleEngine.searchGrid.cell_radius * 2f);
				UIWidget w = minimapNode.thisWidget;
				unityGameObject.effects.minimapSpriteInstance.transform.localPosition = new Vector3(posP * w.width, 0f, 0f);
			}
		}
	}
	/// <summary>
	/// Spawns the area-effect prefab for the entity's AoE modificator, checking health, then
	/// receptivity, then speed. The prefab is placed at the world position of the modificator's
	/// cell, and its audio is muted when the user has sound off.
	/// </summary>
	public sealed class SystemUnityModificatorEffectAoe : ISystem
	{
		private BattleEngine battleEngine;
		
		public SystemUnityModificatorEffectAoe() {}
		
		public void SetBattleEngine(BattleEngine battleEngine)
		{
			this.battleEngine = battleEngine;
		}
		
		public void EntityAttached(Entity entity)
		{
			int spellId = -1;
			Vector3 spellPosition = Vector3.zero;
			Pf.HexGrid grid = battleEngine.searchGrid;
			var healthAoe = entity.GetComponent<ComponentModificatorHealthAoe>();
			if(null != healthAoe)
			{
				spellId = healthAoe.spellId;
				spellPosition = grid.GetByLogic(healthAoe.position).world_position.ToVector3();
			} else {
				var receptivityAoe = entity.GetComponent<ComponentModificatorReceptivityAoe>();
				if(null != receptivityAoe)
				{
					spellId = receptivityAoe.spellId;
					spellPosition = grid.GetByLogic(receptivityAoe.position).world_position.ToVector3();
				} else {
					var speedAoe = entity.GetComponent<ComponentModificatorSpeedAoe>();
					if(null != speedAoe)
					{
						spellId = speedAoe.spellId;
						spellPosition = grid.GetByLogic(speedAoe.position).world_position.ToVector3();
					}
				}
			}
			// Without any of the three AoE components spellId stays −1 and nothing is spawned.
			if(0 > spellId)
			{
				return;
			}
			// Spell ids index the prefab table one-based, so id 3 reads prefabs[2].
			ProjectSettingsEffectPrefabs prefabs = ProjectSettingsSpellEffects.thisStatic.prefabs[spellId - 1];
			GameObject areaInstance = UnityEngine.Object.Instantiate(prefabs.area, spellPosition, Quaternion.identity) as GameObject;
			AudioSource audioSource = areaInstance.GetComponentInChildren<AudioSource>();
			if(null != audioSource)
			{
				audioSource.mute = ProjectSettingsUser.soundOff;
			}
		}
		public void EntityDetached(Entity entity)
		{
		}
		public void Update()
		{
		}
	}
	/// <summary>
	/// Shows the visual for a health modificator landing on its target. Spell ids 2 and 5 also
	/// notify the target. It then attaches either a spell-specific or an attacker-supplied effect
	/// to the target and schedules that effect's destruction.
	/// </summary>
	public sealed class SystemUnityModificatorEffectHealthTarget : ISystem
	{
		private BattleEngine battleEngine;
		
		public SystemUnityModificatorEffectHealthTarget() {}
		
		public void SetBattleEngine(BattleEngine battleEngine)
		{
			this.battleEngine = battleEngine;
		}
		
		public void EntityAttached(Entity entity)
		{
			ComponentModificatorHealthTarget modificator = entity.GetComponent<ComponentModificatorHealthTarget>();
			if(null == modificator)
			{
				return;
			}
			ComponentUnityGameObject unityGameObject = modificator.target.GetComponent<ComponentUnityGameObject>();
			if(null != unityGameObject)
			{
				// For spell ids 2 and 5, OnTakeSpellDamage is sent to the target's GameObject; a
				// receiver is optional.
				if(2 == modificator.spellId || 5 == modificator.spellId)
				{
					if(null != unityGameObject && null != unityGameObject.instance)
					{
						unityGameObject.instance.SendMessage("OnTakeSpellDamage", SendMessageOptions.DontRequireReceiver);
					}
				}
			}
			GameObject targetEffectInstance = null;
			// Positive spell ids take the effect from the spell prefab table, one-based. Otherwise
			// the attacker's own targetEffect is used if the attacker has a live GameObject and
			// effects.
			if(modificator.spellId > 0)
			{
				targetEffectInstance = ProjectSettingsSpellEffects.thisStatic.prefabs[modificator.spellId - 1].target;
			} else if(null != modificator.attacker) {
				ComponentUnityGameObject attackerGameObject = modificator.attacker.GetComponent<ComponentUnityGameObject>();
				if(null != attackerGameObject && null != attackerGameObject.instance && null != attackerGameObject.effects)
				{
					targetEffectInstance = attackerGameObject.effects.targetEffect;
				}
			}
			if(null != targetEffectInstance)
			{
				GameObject spellTarget = UnityEngine.Object.Instantiate(targetEffectInstance) as GameObject;
				spellTarget.AddComponent<DestroyIfDeadMarker>();
				// Parented at the target's origin when the target has a GameObject; otherwise
				// placed once at the target's cell position, which requires ComponentTransform.
				if(null != unityGameObject)
				{
					spellTarget.transform.parent = unityGameObject.instanceTransform;
					spellTarget.transform.localPosition = Vector3.zero;
				} else {
					ComponentTransform transform = modificator.target.GetComponent<ComponentTransform>();
					spellTarget.transform.position = battleEngine.searchGrid.GetByLogic(transform.Position).world_position.ToVector3();
				}
				// direction is applied as Euler angles in degrees.
				spellTarget.transform.rotation = Quaternion.Euler(modificator.direction.ToVector3());
				UtilityDestroyDelayed disableScript = spellTarget.GetOrAddComponent<UtilityDestroyDelayed>();
				// Lifetime spans all repetitions: repetitions × repeatPeriod ÷ 300, so 5
				// repetitions of period 60 give 1.
				disableScript.delay = modificator.repetitions * modificator.repeatPeriod / 300.0f;
			}
		}
		public void EntityDetached(Entity entity)
		{
		}
		public void Update()
		{
		}
	}
}
