/*
 * Chooses or keeps each active AI's sensor target and sets sensor.outOfRange, using the squared
 * distances built by the distance sensor system. An entity standing on a non-white node is skipped
 * and keeps its target. During a melee or ranged action the current target is re-checked: towers
 * never pick a new one, while others search again and cancel the action through IdleNextTick if
 * nothing fits. In any other state the target is replaced by EntitySearcher.FindEnemy's result on
 * every update.
 */
using System;

using UnityEngine;

using battle.EntityEngine;
using battle.Components;
using battle.Common;
using battle.Utilities;

namespace battle.Systems
{
  public sealed class SystemAi2SensorFindEnemy : ISystem
  {
    private BattleEngine battleEngine;

    public SystemAi2SensorFindEnemy()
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
      BattleLog log = battleEngine.battleLog;
      log.AppendLine("SystemAi2SensorFindEnemy");

      Engine engine = battleEngine.engine;
      foreach (Entity entity in engine.entities)
      {
        ComponentAi ai = entity.GetComponent<ComponentAi>();
        if (ai == null) continue;
        if (ai.speedMod == 0) continue;
        if (ai.state == ComponentAi.State.Dead) continue;

        ComponentTransform transform = entity.GetComponent<ComponentTransform>();
        // тут проверка
        if (transform != null)
        {
          Pf.Node node = battleEngine.searchGrid.GetByLogic(transform.Position);
          if (!node.white) continue;
        }

        ComponentAiSensor sensor = entity.GetComponent<ComponentAiSensor>();
        if (sensor == null) continue;
        ComponentAiModel ai_model = entity.GetComponent<ComponentAiModel>();

        // The wider of the two attack reaches, in squared units, caps how far a kept target may
        // be.
        int max_range = Math.Max(ai_model.meleeDistanceSquared, ai_model.rangeDistanceSquared);
        if (sensor.target != null)
        {
          ComponentHealth health = sensor.target.GetComponent<ComponentHealth>();
          // Targets with no health left are dropped before any other check.
          if (health.Current <= 0) sensor.target = null;
        }

        if (ai.state == ComponentAi.State.MeleeAction || ai.state == ComponentAi.State.RangedAction)
        {
          // Once interruptTimer has run down, the action continues with no retargeting and
          // outOfRange left unchanged.
          if (ai.interruptTimer <= 0) continue;
          if (sensor.target != null)
          {
            int distance_squared = sensor.SquaredDistances[sensor.target];
            // Dropped when beyond both reaches or outside the band from sensorNearSquared to
            // sensorFarSquared.
            if (max_range < distance_squared ||
              distance_squared < ai_model.sensorNearSquared ||
              ai_model.sensorFarSquared < distance_squared)
              sensor.target = null;
          }
          // Towers don't search for a new target; losing the current one ends the action as
          // IdleAction.
          if (entity.GetComponent<ComponentTowerMarker>() != null)
          {
            if (sensor.target == null)
            {
              sensor.outOfRange = true;
              ai.state = ComponentAi.State.IdleAction;
              ai.stateChange = true;
              continue;
            }
          }
          else
          {
            if (sensor.target == null)
              sensor.target = EntitySearcher.FindEnemy(engine, sensor, ai_model);
            if (sensor.target == null)
            {
              sensor.outOfRange = true;
              // The timer system then zeroes actionPoints and returns the entity to Idle, aborting
              // the action.
              ai.state = ComponentAi.State.IdleNextTick;
              continue;
            }
            int distance_squared = sensor.SquaredDistances[sensor.target];
            // A newly found target is checked only against max_range here, not against the near
            // and far band.
            if (max_range < distance_squared)
            {
              sensor.target = null;
              sensor.outOfRange = true;
              ai.state = ComponentAi.State.IdleNextTick;
              continue;
            }
          }
        }
        else
        {
          Entity nearest = EntitySearcher.FindEnemy(engine, sensor, ai_model);
          sensor.target = nearest;
          if (sensor.target == null)
          {
            sensor.outOfRange = true;
            ai.state = ComponentAi.State.IdleNextTick;
            continue;
          }

        }
        sensor.outOfRange = false;
        log.Append("Entity ");
        log.Append(entity.name);
        log.Append(" found ");
        log.AppendLine(sensor.target.name);
      }
    }
  }
}
