/*
 * Each Update walks every entity that has a ComponentSpawner. For each one it ticks the units
 * waiting to be attached and collects those whose timers have elapsed. It then works on the
 * spawner's current pack: it ticks the entry delay, sends the next-unit report once as the spawn
 * nears, and, after the delay, adds energy and spawns the pack's units either all at once or one
 * per update. New units are created at once but held in delayedEntities, and they are attached to
 * the engine only after the loop ends. SetBattleEngine must be called before Update. The report
 * flag and wave counter are fields of the system, so all spawner entities share them.
 */
using System;
using System.Collections.Generic;
using battle.Components;
using battle.Utilities;
using battle.EntityEngine;
using battle.Common;
using Pf;
using models.content;
using UnityEngine;

using MovementComponent = battle.Components.ComponentAi;

namespace battle.Systems
{
    public sealed class SystemSpawner : 
        ISystem
    {
        private BattleEngine battleEngine;
        /// <summary>
        /// True once the next-unit report has been sent for the pack being prepared. It is cleared
        /// only in the finished branch, and only when OnPackSpawned has a subscriber and the pack
        /// has units.
        /// </summary>
        private bool enemyNextWaveUnitReport;
        /// <summary>
        /// Id of the first unit of the next pack that has units. Zero means no such pack was found.
        /// </summary>
        private int enemyNextWaveUnit;
        /// <summary>
        /// Running count of finished, non-empty packs, shared by all spawners. It starts at 0 and
        /// is incremented before OnPackSpawned is raised, so the first reported wave is 1.
        /// </summary>
        private int waveIndex;

        public SystemSpawner()
        { }

        public void SetBattleEngine(BattleEngine battleEngine)
        {
            this.battleEngine = battleEngine;
        }

        public void EntityAttached(Entity entity)
        { }

        public void EntityDetached(Entity entity)
        { }

        /// <summary>
        /// waveIndex is the running wave count. last is true when no pack after the finished one
        /// has any units.
        /// </summary>
        public delegate void SpawnPackDelegate(int waveIndex, bool last);
        public event SpawnPackDelegate OnPackSpawned;

        public delegate void EnemyNextWaveUnitDelegate(int nextUnit);
        public event EnemyNextWaveUnitDelegate OnEnemyNextWaveUnitReport;

        public void Update()
        {
            battleEngine.battleLog.AppendLine("SystemActionsIterator");
            var engine               = battleEngine.engine;

            // Entities whose attach delay has elapsed, from every spawner. Attaching them waits
            // until the enumeration of engine.entities has finished.
            var detachList = new List<Entity>();

            foreach (var entity in engine.entities)
            {
                var spawner = entity.GetComponent<ComponentSpawner>();
                if (spawner == null) continue;

                // Finished entries are gathered first and removed in a second pass, so
                // delayedEntities is never changed while the foreach above is enumerating it.
                var delayedListCompleted = new List<ComponentSpawner.DelayedEntity>();
                foreach(var delayedEntity in spawner.delayedEntities)
                {
                    delayedEntity.timer.Tick();
                    if (delayedEntity.timer.GetElapsed()) delayedListCompleted.Add(delayedEntity);
                }
                foreach (var delayedEntity in delayedListCompleted)
                {
                    detachList.Add(delayedEntity.entity);
                    spawner.delayedEntities.Remove(delayedEntity);
                }
                delayedListCompleted.Clear();

                // When the pack index has passed the end and spawning is not cyclic, the spawner
                // only finishes attaching its delayed units and spawns nothing more.
                if (spawner.spawnPacksIndex >= spawner.spawnPacks.Length) continue;

                spawner.spawnEntryDelayTimer.Tick();
                var packs = spawner.spawnPacks;

                var entry = packs[spawner.spawnPacksIndex];
                var spawnCost = GetSpawnCost(entry);
                // Report window. Without energy, it opens when fewer than 300 ticks of the entry
                // delay remain: duration 1000 and value 750 give 250 < 300. With energy, it opens
                // when the pack cost minus energyTimer is under 10: cost 15 and energyTimer 6 give
                // 9 < 10.
                if ((!spawner.energyEnabled && ((spawner.spawnEntryDelayTimer.duration - spawner.spawnEntryDelayTimer.value) < 300))
                    || (spawner.energyEnabled && spawnCost - spawner.energyTimer < 10))
                {
                    if (!enemyNextWaveUnitReport)
                    {
                        enemyNextWaveUnit = 0;
                        int entryUnitsLength = entry.units.Length;
                        if (OnPackSpawned != null && entryUnitsLength > 0)
                        {
                            // The search starts at the current index, not the next one, because
                            // the current pack has not spawned yet. It takes the first unit of the
                            // first pack that has units.
                            for (int i = spawner.spawnPacksIndex; i < spawner.spawnPacks.Length; ++i)
                            {
                                if (spawner.spawnPacks[i].units.Length == 0) continue;
                                enemyNextWaveUnit = spawner.spawnPacks[i].units[0];
                                break;
                            }
                        }

                        // If no unit was found, nothing is reported and the flag stays false, so
                        // the search runs again on the next update.
                        if (enemyNextWaveUnit != 0)
                        {
                            enemyNextWaveUnitReport = true;
                            if (OnEnemyNextWaveUnitReport != null)
                                OnEnemyNextWaveUnitReport(enemyNextWaveUnit);
                        }
                    }
                }
                
                // Energy is added and units are spawned only in updates where the entry delay
                // timer reports elapsed.
                if (!spawner.spawnEntryDelayTimer.GetElapsed()) continue;

                // Each energyTimerDurationByLevel updates give one energy point. With a duration
                // of 5, energy rises by 1 on every fifth update. When energyCapEnabled is set,
                // energy is clamped to energyCapByLevel.
                spawner.energyTimer++;
                if (spawner.energyTimer >= spawner.energyTimerDurationByLevel)
                {
                    spawner.energyTimer = 0;
                    spawner.energy++;
                    if (spawner.energyCapEnabled)
                    {
                        spawner.energy = Math.Min(spawner.energy, spawner.energyCapByLevel);
                    }
                }

                bool finished;
                // Packed spawning needs enough energy for the whole pack in one update. Individual
                // spawning creates one unit per update and finishes only after the last one.
                if (spawner.spawnPacked)
                    finished = TrySpawnPack(entity, spawner, entry);
                else
                    finished = TrySpawnIndividually(entity, spawner, entry);

                if (finished)
                {
                    var entryUnitsLength = entry.units.Length;
                    if (OnPackSpawned != null && entryUnitsLength > 0)
                    {
                        enemyNextWaveUnit = 0;
                        // This search starts after the finished pack and does not wrap. If no
                        // later pack has units, enemyNextWaveUnit stays 0 and OnPackSpawned is
                        // told this was the last wave.
                        for (int i = spawner.spawnPacksIndex + 1; i < spawner.spawnPacks.Length; ++i)
                        {
                            if (spawner.spawnPacks[i].units.Length == 0) continue;
                            enemyNextWaveUnit = spawner.spawnPacks[i].units[0];
                            break;
                        }

                        ++waveIndex;
                        OnPackSpawned(waveIndex, enemyNextWaveUnit == 0);
                        enemyNextWaveUnitReport = false;
                    }

                    // The delay restarts for the next pack. In cyclic mode the index wraps with
                    // modulo: with 3 packs, index 3 becomes 0. The new pack's unitIndex is reset
                    // so that individual spawning starts again from its first unit.
                    spawner.spawnEntryDelayTimer.Reset();
                    spawner.spawnPacksIndex++;
                    if (spawner.spawnCylclically)
                    {
                        spawner.spawnPacksIndex = spawner.spawnPacksIndex % spawner.spawnPacks.Length;
                        packs[spawner.spawnPacksIndex].unitIndex = 0;
                    }
                }
            }

            // The delayed units collected above are attached to the engine here, after the loop
            // over entities.
            foreach (var entity in detachList)
            {
                engine.AttachEntity(entity);
            }
            detachList.Clear();
        }

        /// <summary>
        /// Adds up spawnPrice over every unit id in the pack, counting duplicates. An empty pack
        /// costs 0.
        /// </summary>
        private int GetSpawnCost(ComponentSpawner.Entry entry)
        {
            var unitTypeHelper = battleEngine.unitTypeHelper;
            var result = 0;
            foreach (var unitId in entry.units)
            {
                var unitModel = unitTypeHelper.GetStatsForId(unitId);
                result += unitModel.spawnPrice;
            }
            
            return result;
        }

        /// <summary>
        /// All or nothing. The whole pack is created and true is returned when energy is disabled
        /// or covers the summed cost. Otherwise nothing changes and false is returned.
        /// </summary>
        private bool TrySpawnPack(Entity entity, ComponentSpawner spawner, ComponentSpawner.Entry entry)
        {
            var unitTypeHelper = battleEngine.unitTypeHelper;
            var searchGrid = battleEngine.searchGrid;

            var spawnCost = 0;
            foreach (var unitId in entry.units)
            {
                var unitModel = unitTypeHelper.GetStatsForId(unitId);
                spawnCost += unitModel.spawnPrice;
            }

            if (!spawner.energyEnabled || spawner.energy >= spawnCost)
            {
                spawner.energy -= spawnCost;

                var teamComponent = entity.GetComponent<ComponentTeam>();
                var transform = entity.GetComponent<ComponentTransform>();
                // The spawner's logic position is turned into grid coordinates so that a shift in
                // grid cells can be added. The result is turned back into logic coordinates when
                // the unit is created.
                var rect = searchGrid.LogicToRect(transform.Position);

                foreach (var unitId in entry.units)
                {
                    // Shifts are used round robin, and the index is kept on the spawner between
                    // packs: with 3 shifts, index 2 goes back to 0. With no shift array, every
                    // unit uses the spawner's own cell.
                    var positionShift = spawner.spawnPositionShifts != null ? spawner.spawnPositionShifts[spawner.spawnPositionShiftIndex] : new Vector2i(0, 0);
                    if (spawner.spawnPositionShifts != null)
                        spawner.spawnPositionShiftIndex = (spawner.spawnPositionShiftIndex + 1) % spawner.spawnPositionShifts.Length;

                    var shiftedRect = rect + positionShift;
                    
                    // The unit gets the spawner's team number and seeks team 1 minus it, so team 0
                    // targets team 1 and team 1 targets team 0.
                    var e = unitTypeHelper.Create(searchGrid, unitId, battleEngine, teamComponent.number, (sbyte)(1 - teamComponent.number), searchGrid.RectToLogic(shiftedRect));
                    // The created entity is not attached yet. It waits here until its
                    // attachEntityDelay timer elapses in Update.
                    spawner.delayedEntities.Add(new ComponentSpawner.DelayedEntity
                    {
                        entity = e,
                        timer = new Timer(spawner.attachEntityDelay),
                    });
                    battleEngine.battleLog.Append("Enemy spawned a unit with id "); battleEngine.battleLog.AppendLine(unitId.ToString());
                }

                // Marks every unit of the pack as spawned, matching the state individual spawning
                // reaches at the end.
                entry.unitIndex = entry.units.Length;
                return true;
            }

            return false;
        }

        /// <summary>
        /// Spawns only the unit at entry.unitIndex, which must be a valid index into entry.units.
        /// It pays that single unit's price, and returns true once the pack's last unit has been
        /// created.
        /// </summary>
        private bool TrySpawnIndividually(Entity entity, ComponentSpawner spawner, ComponentSpawner.Entry entry)
        {
            var unitTypeHelper = battleEngine.unitTypeHelper;
            var searchGrid = battleEngine.searchGrid;

            var unitId = entry.units[entry.unitIndex];
            var unitModel = unitTypeHelper.GetStatsForId(unitId);
            var spawnCost = unitModel.spawnPrice;

            if (!spawner.energyEnabled || spawner.energy >= spawnCost)
            {
                spawner.energy -= spawnCost;

                var teamComponent = entity.GetComponent<ComponentTeam>();
                var transform = entity.GetComponent<ComponentTransform>();
                var rect = searchGrid.LogicToRect(transform.Position);

                var positionShift = spawner.spawnPositionShifts != null ? spawner.spawnPositionShifts[spawner.spawnPositionShiftIndex] : new Vector2i(0, 0);
                if (spawner.spawnPositionShifts != null)
                    spawner.spawnPositionShiftIndex = (spawner.spawnPositionShiftIndex + 1) % spawner.spawnPositionShifts.Length;

                var shiftedRect = rect + positionShift;

                var e = unitTypeHelper.Create(searchGrid, unitId, battleEngine, teamComponent.number, (sbyte)(1 - teamComponent.number), searchGrid.RectToLogic(shiftedRect));

                spawner.delayedEntities.Add(new ComponentSpawner.DelayedEntity
                {
                    entity = e,
                    timer = new Timer(spawner.attachEntityDelay),
                });
                battleEngine.battleLog.Append("Enemy spawned a unit with id "); battleEngine.battleLog.AppendLine(unitId.ToString());

                // With 3 units, unitIndex goes from 0 to 1 (false), from 1 to 2 (false), then from
                // 2 to 3 (true, pack finished).
                entry.unitIndex++;
                return entry.unitIndex >= entry.units.Length;
            }

            return false;
        }
    }
}
