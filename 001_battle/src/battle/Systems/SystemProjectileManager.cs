/*
 * Moves projectile entities, those for which NodeProjectile.Create returns a node, across the
 * search grid one cell at a time toward their target, stepping once every projectileFlightPeriod
 * time units at 10 units per update. When a projectile reaches its target's cell, or its flight
 * period is zero, it creates a health modifier entity: an area one when the stats have an
 * aoeRadius and a single-target one otherwise. It then queues itself for detaching at the start of
 * the next update. nodes and the two dictionaries are kept in step by EntityAttached and
 * EntityDetached.
 */
using Pf;
using battle.Common;
using battle.Components;
using battle.EntityEngine;
using battle.Nodes;
using System.Collections.Generic;

namespace battle.Systems
{
    public sealed class SystemProjectileManager : ISystem
    {
        private BattleEngine battleEngine;

        /// <summary>
        /// nodes gives the update order; the two dictionaries map entity and node in both
        /// directions so EntityDetached can find the node and the hit code can find the entity.
        /// </summary>
        private List<NodeProjectile> nodes;
        private Dictionary<Entity, NodeProjectile> nodesDictionary;
        private Dictionary<NodeProjectile, Entity> entitiesDictionary;

        private List<Entity> entitiesToDetach_NEXT_CYCLE = new List<Entity>();

        public SystemProjectileManager()
			: base()
        {
            this.nodes = new List<NodeProjectile>();
            this.nodesDictionary = new Dictionary<Entity, NodeProjectile>();
            this.entitiesDictionary = new Dictionary<NodeProjectile, Entity>();
        }

        public void SetBattleEngine(BattleEngine battleEngine)
        {
            this.battleEngine = battleEngine;
        }

        public void EntityAttached(Entity entity)
        {
            var node = NodeProjectile.Create(entity);
            if (node != null)
            {
                // elapsed starts at the full period so the first update steps at once. Example
                // with period 40: elapsed 50 steps and leaves 10, the next step comes when it
                // reaches 40 three updates later, and after that every four updates.
                node.projectile.duration = node.aiModel.stats.projectileFlightPeriod;
                node.projectile.elapsed = node.aiModel.stats.projectileFlightPeriod;

                nodes.Add(node);
                nodesDictionary.Add(entity, node);
                entitiesDictionary.Add(node, entity);
            }
        }

        public void EntityDetached(Entity entity)
        {
            if (nodesDictionary.ContainsKey(entity))
            {
                var node = nodesDictionary[entity];
                nodes.Remove(node);
                nodesDictionary.Remove(entity);
                entitiesDictionary.Remove(node);
            }
        }

        public void Update()
        {
            var engine = battleEngine.engine;
            var searchGrid = battleEngine.searchGrid;

            // remove entities from previous cycle
            foreach (var entity in entitiesToDetach_NEXT_CYCLE)
            {
                engine.DetachEntity(entity);
            }
            entitiesToDetach_NEXT_CYCLE.Clear();

            var newEntities = new List<Entity>();

            for (int i = 0; i < nodes.Count; i++)
            {
                var node = nodes[i];

                node.projectile.elapsed += 10;
                if (node.projectile.elapsed < node.projectile.duration)
                    continue;
                // Subtracting the period keeps the overshoot; with a period of 0 the check always
                // passes and the projectile resolves on its first update.
                node.projectile.elapsed -= node.projectile.duration;

                var targetTransform = node.projectile.target.GetComponent<ComponentTransform>();
                // The unit direction is rebuilt from the world positions of the current and target
                // cells and normalised by its length; on the target cell the direction from the
                // previous step is kept.
                if (!node.transform.Position.Equals(targetTransform.Position))
                {
                    var targetNode = searchGrid.GetByLogic(targetTransform.Position);
                    var thisNode = searchGrid.GetByLogic(node.transform.Position);
                    node.transform.DirectionReal = targetNode.world_position - thisNode.world_position;
                    float directionLength = (float)System.Math.Sqrt(Vector3f.Dot(node.transform.DirectionReal, node.transform.DirectionReal));
                    node.transform.DirectionReal /= directionLength;
                }

                if (node.projectile.duration == 0 || node.transform.Position.Equals(targetTransform.Position))
                {
                    if (node.projectile.target != null)
                    {
                        // A nonzero aoeRadius makes an area effect centred on the target's
                        // position; otherwise the effect hits only the projectile's target. Both
                        // carry the attacker, the shooter's three powers and the flight direction.
                        if (node.aiModel.stats.aoeRadius != 0)
                        {
                            var modifier = new Entity("Health modificator AOE");
                            modifier.AttachComponent<ComponentModificatorHealthAoe>(
                                new ComponentModificatorHealthAoe()
                                {
                                    attacker = node.projectile.attacker,
                                    targetTeamNumber = node.aiModel.targetTeamNumber,
                                    radius = node.aiModel.stats.aoeRadius,
                                    meleePower = node.aiModel.powerMelee,
                                    rangePower = node.aiModel.powerRange,
                                    magicalPower = node.aiModel.powerMagical,
                                    delay = node.aiModel.stats.aoeDelay,
                                    targetRepetitions = node.aiModel.stats.targetRepetitions,
                                    targetRepeatPeriod = node.aiModel.stats.targetRepeatPeriod,
                                    aoeRepetitions = node.aiModel.stats.aoeRepetitions,
                                    aoeRepeatPeriod = node.aiModel.stats.aoeRepeatPeriod,

                                    position = targetTransform.Position,
                                    direction = node.transform.DirectionReal
                                });
                            newEntities.Add(modifier);
                        }
                        else
                        {
                            var modifier = new Entity("Health modificator target");
                            modifier.AttachComponent<ComponentModificatorHealthTarget>(
                                new ComponentModificatorHealthTarget()
                                {
                                    attacker = node.projectile.attacker,
                                    target = node.projectile.target,
                                    delay = node.aiModel.stats.rangeDelay,
                                    repetitions = node.aiModel.stats.targetRepetitions,
                                    repeatPeriod = node.aiModel.stats.targetRepeatPeriod,
                                    meleePower = node.aiModel.powerMelee,
                                    rangePower = node.aiModel.powerRange,
                                    magicalPower = node.aiModel.powerMagical,

                                    direction = node.transform.DirectionReal
                                });
                            newEntities.Add(modifier);
                        }

                        var entity = entitiesDictionary[node];
                        // The projectile is only queued here and is detached at the start of the
                        // next Update.
                        entitiesToDetach_NEXT_CYCLE.Add(entity);
                    }
                }
                else
                {
                    // Find next cell of path
                    int minDistance = int.MaxValue;

                    var thisNeighbourhood = searchGrid.GetByLogic(node.transform.Position).adjacent;
                    foreach (var nextCell in thisNeighbourhood)
                    {
                        if (nextCell == null)
                        {
                            continue;
                        }
                        var delta = targetTransform.Position - nextCell.position;
                        int distance = Vector2i.Dot(delta, delta);

                        if (minDistance > distance)
                        {
                            node.transform.Position = nextCell.position;
                            minDistance = distance;
                        }
                    }
                }
            }

            // Modifiers created during the loop are attached only after it has finished.
            foreach (var entity in newEntities)
            {
                engine.AttachEntity(entity);
            }
            newEntities.Clear();
        }
    }
}
