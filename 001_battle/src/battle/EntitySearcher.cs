/*
 * Linear scans of engine.entities for living members of a team, measured by squared grid distance.
 * FindEnemy prefers the nearest non-nexus target inside the sensor ring, and falls back to the
 * nearest nexus at any distance. GetEntitiesOfTeam returns every member within a radius.
 * EntitiesAreInsideRadiusOfSpell reports whether any non-nexus member is within it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using battle.EntityEngine;
using battle.Common;
using battle.Components;

namespace battle
{
    public static class EntitySearcher
    {
        /// <summary>
        /// Each living entity of the target team needs a ComponentTeam, a ComponentHealth and an
        /// entry in sensor.SquaredDistances. Non-nexus entities that satisfy this are then filtered
        /// by the sensor ring.
        /// </summary>
        public static Entity FindEnemy(Engine engine, ComponentAiSensor sensor, ComponentAiModel unitModel)
        {
            Entity nearest = null;
            int neareatDistance = int.MaxValue;

            List<Entity> neareatNexus = new List<Entity>();
                       

            foreach (Entity entity in engine.entities)
            {
                ComponentTeam team = entity.GetComponent<ComponentTeam>();

                if (team == null)
                    continue;

                if (unitModel.targetTeamNumber != team.number)
                    continue; 
                
                ComponentHealth health = entity.GetComponent<ComponentHealth>();
                // An entity with no health, or 0 or less, is never a candidate.
                if (health == null || health.Current <= 0)
                    continue;

                // Nexus entities are set aside before the ring test, so the sensor bounds never
                // apply to them.
                if (entity.GetComponent<ComponentNexusMarker>() != null)
                {
                    neareatNexus.Add(entity);
                    continue;
                }
               
                int squaredDistance = sensor.SquaredDistances[entity];
                // Inclusive ring: with near 4 and far 100, squared distances 4 and 100 qualify but
                // 1 and 121 do not.
                if(unitModel.sensorNearSquared <= squaredDistance && squaredDistance <= unitModel.sensorFarSquared)
                {
                    // The strict comparison keeps the first entity met at a tied distance, in
                    // entities order.
                    if (nearest == null || neareatDistance > squaredDistance)
                    {
                        nearest = entity;
                        neareatDistance = squaredDistance;
                    }
                    continue;
                }

            }

            // A nexus is returned only when no non-nexus entity lies in the ring.
            if (nearest != null)
                return nearest;

            Entity result = null;
            neareatDistance = int.MaxValue;

            // The nearest nexus wins at any range. The result is null when the team has no living
            // nexus.
            foreach (Entity entity in neareatNexus)
            {
                int squaredDistance = sensor.SquaredDistances[entity];

                if (result == null || neareatDistance > squaredDistance)
                {
                    result = entity;
                    neareatDistance = squaredDistance;
                }                             
            }
            return result;
        }

        /// <summary>
        /// Returns living members of targetTeam, nexus entities included, whose squared grid
        /// distance from position is at most radius squared.
        /// </summary>
        public static Entity[] GetEntitiesOfTeam(Engine engine, int targetTeam, Vector2i position, int radius)
        {
            List<Entity> result = new List<Entity>();

            List<ComponentHealth> healthList = new List<ComponentHealth>();

            foreach (Entity entity in engine.entities)
            {
                ComponentTeam team = entity.GetComponent<ComponentTeam>();

                if (team == null)
                    continue;

                if (team.number != targetTeam)
                    continue;
                

                ComponentHealth health = entity.GetComponent<ComponentHealth>();
                if (health == null || health.Current <= 0)
                    continue;

                // Skips an entity whose ComponentHealth instance was already taken, so entities
                // sharing one health component appear once. Contains is linear, so the scan is
                // O(n²) in the worst case.
                if (healthList.Contains(health))
                    continue;

                // Every matching entity must have a ComponentTransform, or the next line throws a
                // NullReferenceException.
                ComponentTransform transform = entity.GetComponent<ComponentTransform>();

                int dx = transform.Position.x - position.x;
                int dy = transform.Position.y - position.y;

                // With radius 2: offset (2,0) gives 4 ≤ 4 and is kept; offset (1,2) gives 5 > 4
                // and is skipped.
                if (dx * dx + dy * dy > radius * radius)
                    continue;

                result.Add(entity);
                healthList.Add(health);
            }

            return result.ToArray();
        }

        /// <summary>
        /// Uses the same team, health and radius tests as GetEntitiesOfTeam, but skips nexus
        /// entities and returns true at the first match.
        /// </summary>
        public static bool EntitiesAreInsideRadiusOfSpell(Engine engine, int targetTeam, Vector2i position, int radius)
        {
            foreach (Entity entity in engine.entities)
            {                                
                ComponentNexusMarker nexus = entity.GetComponent<ComponentNexusMarker>();

                if (nexus != null)
                    continue;

                ComponentTeam team = entity.GetComponent<ComponentTeam>();

                if (team == null)
                    continue;

                if (team.number != targetTeam)
                    continue;


                ComponentHealth health = entity.GetComponent<ComponentHealth>();
                if (health == null || health.Current <= 0)
                    continue;

                ComponentTransform transform = entity.GetComponent<ComponentTransform>();

                int dx = transform.Position.x - position.x;
                int dy = transform.Position.y - position.y;

                if (dx * dx + dy * dy > radius * radius)
                    continue;

                return true;
            }
            return false;
        }
    }
}
