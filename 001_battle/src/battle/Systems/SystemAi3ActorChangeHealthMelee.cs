/*
 * Starts melee attacks for idle AIs that carry the melee actor marker and stand on a white
 * battle-zone node with a target in reach. An attack switches the AI to MeleeAction, charges the
 * scaled period against actionPoints and clears any path. It also spawns a health modificator
 * entity, either an area effect or one aimed at the target, whose delay equals the new
 * interruptTimer. Spawned entities are attached after the scan.
 */
using System.Collections.Generic;

using battle.Components;
using battle.EntityEngine;
using battle.Utilities;

namespace battle.Systems
{
  public sealed class SystemAi3ActorChangeHealthMelee : ISystem
  {
    private BattleEngine battleEngine;

    public SystemAi3ActorChangeHealthMelee()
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
      Engine engine = battleEngine.engine;
      log.AppendLine("SystemAi3ActorChangeHealthMelee");

      List<Entity> newEntities = new List<Entity>();
      foreach (Entity entity in engine.entities)
      {
        ComponentAiActorChangeHealthMelee _ = entity.GetComponent<ComponentAiActorChangeHealthMelee>();
        if (_ == null) continue;
        ComponentAi ai = entity.GetComponent<ComponentAi>();
        if (ai == null) continue;
        if (ai.speedMod == 0) continue;
        if (ai.state != ComponentAi.State.Idle) continue;
        // Negative actionPoints mean an earlier action is still being repaid by the timer system.
        if (ai.actionPoints < 0) continue;
        ComponentAiSensor sensor = entity.GetComponent<ComponentAiSensor>();
        if (sensor == null) continue;
        if (sensor.target == null) continue;
        ComponentTransform selfTransform = entity.GetComponent<ComponentTransform>();
        if (selfTransform == null) continue;

        Pf.Node node = battleEngine.searchGrid.GetByLogic(selfTransform.Position);
        if (!node.white) continue;
        if( !node.battle_zone ) continue;

        // Read from the map built earlier in this update, so the target must have a transform.
        int distanceSquared = sensor.SquaredDistances[sensor.target];
        ComponentAiModel model = entity.GetComponent<ComponentAiModel>();
        if (model.meleeDistanceSquared < distanceSquared)
        {
          // Within 1.2 times the melee reach and on a node whose type includes the Neutral bits,
          // the AI also goes to IdleNextTick. distanceSquared*100 <= meleeDistanceSquared*144
          // means up to 1.44 times the squared reach, so a squared reach of 100 accepts up to 144.
          if( distanceSquared * 100 <= model.meleeDistanceSquared*144 && (node.type & GridNodeType.Neutral)== GridNodeType.Neutral )
            ai.state = ComponentAi.State.IdleNextTick;
          sensor.outOfRange = true;
          continue;
        }
        // Being too close or too far for the sensor band also counts as out of range, with no
        // state change.
        if (distanceSquared < model.sensorNearSquared || model.sensorFarSquared < distanceSquared)
        {
          sensor.outOfRange = true;
          continue;
        }
        sensor.outOfRange = false;

        ai.state = ComponentAi.State.MeleeAction;
        ai.stateChange = true;
        // The period scales by 100/speedMod, so meleePeriod 30 at speedMod 150 costs 20 points.
        // The negative balance keeps the AI out of Idle until the timer system repays it.
        ai.period = model.meleePeriod * 100 / ai.speedMod;
        ai.actionPoints -= ai.period;
        ComponentAiPathAgent pathAgent = entity.GetComponent<ComponentAiPathAgent>();
        if( pathAgent != null )
          pathAgent.path = null;
        if( model.stats.aoeRadius != 0 )
        {
          // The area effect copies the attack powers and repeat stats, and is centred on the
          // attacker's own position rather than the target's.
          ai.interruptTimer = model.stats.aoeDelay * 100 / ai.speedMod;
          Entity modificator_entity = new Entity("Health modificator AOE");
          modificator_entity.AttachComponent<ComponentModificatorHealthAoe>(new ComponentModificatorHealthAoe
          {
            attacker = entity,
            targetTeamNumber = model.targetTeamNumber,
            radius = model.stats.aoeRadius,
            meleePower = model.powerMelee,
            rangePower = model.powerRange,
            magicalPower = model.powerMagical,
            delay = ai.interruptTimer,
            targetRepetitions = model.stats.targetRepetitions,
            targetRepeatPeriod = model.stats.targetRepeatPeriod,
            aoeRepetitions = model.stats.aoeRepetitions,
            aoeRepeatPeriod = model.stats.aoeRepeatPeriod,
            position = selfTransform.Position,
            });
          newEntities.Add(modificator_entity);

          log.Append("Entity ");
          log.Append(entity.name);
          log.Append(" created ");
          log.Append(modificator_entity.name);
          log.Append(" onto ");
          log.Append(selfTransform.Position.ToString());
        }
        else
        {
          ai.interruptTimer = model.stats.meleeDelay * 100 / ai.speedMod;
          Entity modificator_entity = new Entity("Health modificator target");
          modificator_entity.AttachComponent<ComponentModificatorHealthTarget>(new ComponentModificatorHealthTarget
          {
            attacker = entity,
            target = sensor.target,
            delay = ai.interruptTimer,
            repetitions = model.stats.targetRepetitions,
            repeatPeriod = model.stats.targetRepeatPeriod,
            meleePower = model.powerMelee,
            rangePower = model.powerRange,
            magicalPower = model.powerMagical,
            });
          newEntities.Add(modificator_entity);

          log.Append("Entity ");
          log.Append(entity.name);
          log.Append(" created ");
          log.Append(modificator_entity.name);
          log.Append(", aimed at ");
          log.AppendLine(sensor.target.name);
        }
      }

      // Attached only after the loop so engine.entities isn't changed while it is being
      // enumerated.
      foreach (Entity entity in newEntities)
        engine.AttachEntity(entity);
      newEntities.Clear();
    }
  }
}
