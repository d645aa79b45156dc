/*
 * Starts ranged attacks for idle AIs carrying the ranged actor marker. The same white-node,
 * battle-zone, sensor-band and actionPoints rules as melee apply, but reach is measured against
 * rangeDistanceSquared. Instead of damaging directly, it builds a projectile entity carrying a
 * copy of the attacker's powers and stats, the melee actor marker, and a transform at the
 * shooter's position. The projectile is stored on the shooter's ComponentProjectileLauncher rather
 * than attached to the engine here.
 */
using System.Collections.Generic;

using battle.Components;
using battle.EntityEngine;
using battle.Utilities;

namespace battle.Systems
{
  public sealed class SystemAi3ActorChangeHealthRange : ISystem
  {
    private BattleEngine battleEngine;

    public SystemAi3ActorChangeHealthRange()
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
      log.AppendLine("SystemAi3ActorChangeHealthRange");

      List<Entity> newEntities = new List<Entity>();
      foreach( Entity entity in engine.entities )
      {
        ComponentAiActorChangeHealthRange _ = entity.GetComponent<ComponentAiActorChangeHealthRange>();
        if( _ == null ) continue;
        ComponentAi ai = entity.GetComponent<ComponentAi>();
        if( ai == null ) continue;
        if( ai.speedMod == 0 ) continue;
        if( ai.state != ComponentAi.State.Idle ) continue;
        // Negative actionPoints mean an earlier action is still being repaid by the timer system.
        if( ai.actionPoints < 0 ) continue;
        ComponentAiSensor sensor = entity.GetComponent<ComponentAiSensor>();
        if( sensor == null ) continue;
        if( sensor.target == null ) continue;
        ComponentTransform selfTransform = entity.GetComponent<ComponentTransform>();
        if( selfTransform == null ) continue;

        Pf.Node node = battleEngine.searchGrid.GetByLogic(selfTransform.Position);
        if( !node.white ) continue;
        // Only units standing on a white node inside the battle zone may fire.
        if( !node.battle_zone ) continue;

        int distanceSquared = sensor.SquaredDistances[sensor.target];
        ComponentAiModel model = entity.GetComponent<ComponentAiModel>();
        // Being beyond range only marks outOfRange; unlike melee, there is no IdleNextTick band
        // just past reach.
        if( model.rangeDistanceSquared < distanceSquared )
        {
          sensor.outOfRange = true;
          continue;
        }
        if( distanceSquared < model.sensorNearSquared || model.sensorFarSquared < distanceSquared )
        {
          sensor.outOfRange = true;
          continue;
        }
        sensor.outOfRange = false;

        if( ai.actionPoints < 0 )
        {
          ai.state = ComponentAi.State.IdleNextTick;
        }
        else
        {
          ai.state = ComponentAi.State.RangedAction;
          ai.stateChange = true;
          // Same scaling as melee: rangePeriod 40 at speedMod 200 costs 20 points.
          ai.period = model.rangePeriod * 100 / ai.speedMod;
          ai.actionPoints -= ai.period;
          ComponentAiPathAgent pathAgent = entity.GetComponent<ComponentAiPathAgent>();
          if( pathAgent != null )
            pathAgent.path = null;
          // Scaled like the period; the timer system counts it down by tick each update.
          ai.interruptTimer = model.stats.launchProjectileDelay * 100 / ai.speedMod;
          Entity modificator_entity = new Entity("Health modificator projectile");
          modificator_entity.AttachComponent<ComponentProjectile>(new ComponentProjectile
          {
            attacker = entity,
            });
          // A separate model gives the projectile the attacker's powers, team filter, movement
          // period and stats, alongside the melee actor marker attached next.
          ComponentAiModel projectileModel = new ComponentAiModel
          {
            powerMelee = model.powerMelee,
            powerRange = model.powerRange,
            powerMagical = model.powerMagical,
            movementPeriod = model.movementPeriod,
            targetTeamNumber = model.targetTeamNumber,
            stats = model.stats,
            };
          modificator_entity.AttachComponent<ComponentAiModel>(projectileModel);
          modificator_entity.AttachComponent<ComponentAiActorChangeHealthMelee>(new ComponentAiActorChangeHealthMelee());
          ComponentTransform projectileTransform = new ComponentTransform
          {
            Position = selfTransform.Position,
          };
          modificator_entity.AttachComponent(projectileTransform);

          // The launcher is created on first use and holds only the latest projectile; assigning a
          // new one replaces the previous.
          ComponentProjectileLauncher projectile_launcher = entity.GetComponent<ComponentProjectileLauncher>();
          if (projectile_launcher == null)
          {
            projectile_launcher = new ComponentProjectileLauncher();
            entity.AttachComponent<ComponentProjectileLauncher>(projectile_launcher);
          }
          projectile_launcher.projectile = modificator_entity;

          log.Append("Entity ");
          log.Append(entity.name);
          log.Append(" created projectile, aimed at ");
          log.AppendLine(sensor.target.name);
        }
      }
      
      foreach( Entity entity in newEntities )
        engine.AttachEntity(entity);
      newEntities.Clear();
    }
  }
}
