/*
 * Shows the projectile side of a ranged attack, using the UnitSettingsEffects component on the
 * same object for the target and the range data. OnTakeProjectile creates a projectile and holds
 * it at launchAnchor, or places it on the target's hex cell. OnLaunchProjectile validates the
 * attack, attaches a configured VisualProjectile and releases it. projectile_instance is the
 * shared state: it is non-null from the take until the launch or OnDestroyProjectile, and clearing
 * it lets the next take create a new one. OnCastBegin spawns cast effects at the launch anchors.
 */
using UnityEngine;
using battle.Components;
using Rendering;
using Rendering.Components;

using Pf;

public class UnitSettingsRangeAction : MonoBehaviour
{		
	public GameObject projectilePrefab;
	public Transform launchAnchor;
	public Transform[] launchAnchors;
	public GameObject launchEffect;
	public GameObject castEffect;
	public float projectileImpactdestroyDelay;
	public bool spawnOnGround;
	public float parabolaHeight;
	private GameObject projectile_instance;

	private EntityReference gote;
	private UnitSettingsEffects effects;

	private void Start()
	{
		effects = GetComponent<UnitSettingsEffects>();

	}

	void OnDestroyProjectile()
	{
		if (null == projectile_instance)
		{
			return;
		}

		Destroy(projectile_instance);
	}

	/// <summary>
	/// Reuses a projectile that is already being held instead of creating a second one.
	/// </summary>
	void OnTakeProjectile()
	{
		if (null != projectile_instance)
		{
			return;
		}
		
		if (null == projectilePrefab)
		{
			// Without a prefab, an empty object is created so that the launch still has something
			// to attach VisualProjectile to.
			projectile_instance = new GameObject("_ dynamic instance: Empty projectile");
		}
		else
		{
			projectile_instance = Instantiate(projectilePrefab) as GameObject;
		}

        if(null != PlayerTownStructure.thisStatic)
        {
            projectile_instance.transform.SetLayerRecursively(LayerMask.NameToLayer("Default"));
        }

		if (null != launchAnchor)
		{
			// The object is deactivated while it is reparented, so it becomes active again only at
			// the anchor, with zeroed local position and rotation.
			projectile_instance.SetActive(false);

			projectile_instance.transform.parent = launchAnchor;
			projectile_instance.transform.localPosition = Vector3.zero;
			projectile_instance.transform.localRotation = Quaternion.identity;

			projectile_instance.SetActive(true);
		}
		else
		{
            // Without an anchor, the projectile starts at the world position of the hex cell under
            // the target's logical position.
            HexGrid grid = CuteTowers.thisStatic.battleEngine.searchGrid;
            ComponentTransform entity_target_transform = effects.entity_sensor.target.GetComponent<ComponentTransform>();
            projectile_instance.transform.position = grid.GetByLogic(entity_target_transform.Position).world_position.ToVector3();
		}
	}

	void OnCastBegin()
	{
		// The single anchor and every entry of launchAnchors each get their own cast effect when
		// castEffect is set.
		if (null != launchAnchor
			&& null != castEffect)
		{
			var effect = Instantiate(castEffect) as GameObject;
			Destroy(effect, 10.0f);

			effect.transform.parent = launchAnchor;
			effect.transform.localPosition = Vector3.zero;
			effect.transform.localRotation = Quaternion.identity;				
		}

		if (launchAnchors.Length != 0
			&& null != castEffect)
		{
			foreach (Transform anchor in launchAnchors)
			{
				var effect = Instantiate(castEffect) as GameObject;
				Destroy(effect, 10.0f);

				effect.transform.parent = anchor;
				effect.transform.localPosition = Vector3.zero;
				effect.transform.localRotation = Quaternion.identity;
			}
		}
	}

	/// <summary>
	/// Each failed check destroys any projectile being held, so nothing remains at the anchor.
	/// </summary>
	void OnLaunchProjectile()
	{
		if (effects.entity_sensor.target == null)
		{
			OnDestroyProjectile();
			return;
		}

		if (effects.entity_ai.state == ComponentAi.State.Move)
		{
			OnDestroyProjectile();
			return;
		}

		int target_distance_squared;
		if (!effects.entity_sensor.SquaredDistances.TryGetValue(effects.entity_sensor.target, out target_distance_squared))
		{
			OnDestroyProjectile();
			return;
		}

		// The target must lie between sensorNearSquared and the smaller of rangeDistanceSquared
		// and sensorFarSquared. For example, with a range of 25, a squared distance of 36 cancels
		// the shot.
		if (effects.entity_model.rangeDistanceSquared < target_distance_squared
			|| target_distance_squared < effects.entity_model.sensorNearSquared
			|| effects.entity_model.sensorFarSquared < target_distance_squared
			)
		{
			OnDestroyProjectile();
			return;
		}			

		// Makes sure a projectile exists even if no take message came first.
		OnTakeProjectile();

		var visual_projectile = projectile_instance.AddComponent<VisualProjectile>();			

		ComponentUnityGameObject entity_target_rendering_game_object = effects.entity_sensor.target.GetComponent<ComponentUnityGameObject>();			
		if (null != entity_target_rendering_game_object && null != entity_target_rendering_game_object.instance)
		{
            if (null != entity_target_rendering_game_object.effects && null != entity_target_rendering_game_object.effects.torsoAnchor)
			{
				// The projectile flies to the target's torso anchor when there is one, otherwise
				// to its instance transform.
				visual_projectile.flyTarget = entity_target_rendering_game_object.effects.torsoAnchor;
			}
			else
			{
				visual_projectile.flyTarget = entity_target_rendering_game_object.instanceTransform;
			}

			visual_projectile.spawnOnGround = spawnOnGround;
		}
		else
		{
            // A target with no rendered instance gets a fixed point instead: its hex cell position
            // raised by 4 units.
            HexGrid grid = CuteTowers.thisStatic.battleEngine.searchGrid;
            ComponentTransform entity_target_transform = effects.entity_sensor.target.GetComponent<ComponentTransform>();
            visual_projectile.targetPosition = grid.GetByLogic(entity_target_transform.Position).world_position.ToVector3();
            visual_projectile.targetPosition.y += 4.0f;
		}

        battle.Components.ComponentTeam entity_target_team = effects.entity_sensor.target.GetComponent<battle.Components.ComponentTeam>();
        battle.Components.ComponentNexusMarker entity_nexus_marker = effects.entity_sensor.target.GetComponent<battle.Components.ComponentNexusMarker>();
        // Damage on impact goes to the same place as in UnitSettingsEffects.SendDamage: enemyGates
        // for a team 1 nexus target, otherwise the target's instance.
        if (entity_target_team.number == 1 && entity_nexus_marker != null)
        {
            if (null != EnvironmentSettings.instance)
            {
                visual_projectile.takeDamageTarget = EnvironmentSettings.instance.enemyGates;
            }
        }
		else if (null != entity_target_rendering_game_object)
		{
			visual_projectile.takeDamageTarget = entity_target_rendering_game_object.instance;
		}
		
		visual_projectile.parabolaHeight = parabolaHeight;
		visual_projectile.entityTarget = effects.entity_sensor.target;

        // A flight period of 0 gives float.MaxValue speed. Otherwise speed is cell diameter × 300
        // / period; for example, cell_radius 1 and period 60 give 2 × 300 / 60 = 10.
        if (effects.entity_model.stats.projectileFlightPeriod == 0)
        {
            visual_projectile.speed = float.MaxValue;
        }
        else
        {
            float cell_radius = CuteTowers.thisStatic.battleEngine.searchGrid.cell_radius;
            float cell_diameter = cell_radius * 2.0f;
            float ten_cells_per_second = 30.0f * 10.0f;
            visual_projectile.speed = cell_diameter * ten_cells_per_second / effects.entity_model.stats.projectileFlightPeriod;
        }
        
		visual_projectile.effectAoe = effects.areaEffect;
		visual_projectile.projectileImpactdestroyDelay = projectileImpactdestroyDelay;

		// Detaching the projectile lets it fly free of the unit. Clearing the field hands it to
		// VisualProjectile, so a later OnDestroyProjectile cannot remove it.
		projectile_instance.transform.parent = null;
		projectile_instance = null;

		// The launch effect copies the anchor's world pose but is not parented, so it stays where
		// it was fired.
		if (null != launchAnchor && null != launchEffect)
		{
			var effect = Instantiate(launchEffect) as GameObject;
			Destroy(effect, 10.0f);

			effect.SetActive(false);

			effect.transform.position = launchAnchor.position;
			effect.transform.rotation = launchAnchor.rotation;

			effect.SetActive(true);
		}
	}
}
