/*
 * Rebuilds, for every entity that has both a transform and a sensor, a map from each positioned
 * entity to its squared grid distance. The targeting and actor systems read this map afterwards.
 */
using System.Collections.Generic;

using UnityEngine;

using battle.EntityEngine;
using battle.Components;
using battle.Utilities;

namespace battle.Systems
{
  public sealed class SystemAi2SensorCalculateDistances : ISystem
  {
    private BattleEngine battleEngine;

    public SystemAi2SensorCalculateDistances()
    {
    }

    public void SetBattleEngine(BattleEngine battleEngine)
    {
      this.battleEngine = battleEngine;
    }

    public void EntityAttached(Entity entityA)
    {
    }

    public void EntityDetached(Entity entity)
    {
    }

    public void Update()
    {
      // Parallel lists: transformA[i] belongs to entityA[i], so each transform is fetched once
      // rather than once per pair.
      List<Entity> entityA = new List<Entity>();
      List<ComponentTransform> transformA = new List<ComponentTransform>();
      foreach (Entity entity in battleEngine.engine.entities)
      {
        ComponentTransform transform = entity.GetComponent<ComponentTransform>();
        if( transform != null )
        {
          entityA.Add( entity );
          transformA.Add(transform);
        }
      }

      for( int i = 0; i < entityA.Count; ++i )
      {
        ComponentAiSensor sensor = entityA[i].GetComponent<ComponentAiSensor>();
        if( sensor == null ) continue;
        // Emptied first so the map holds only this update's entries. It includes the entity itself
        // at 0 and entities with no sensor; for example, (1,2) to (4,6) stores 9+16=25.
        sensor.SquaredDistances.Clear();
        ComponentTransform transform_i = transformA[i];
        for( int j = 0; j < entityA.Count; ++j )
        {
          ComponentTransform transform_j = transformA[j];
          int delta_x = transform_j.Position.x - transform_i.Position.x;
          int delta_y = transform_j.Position.y - transform_i.Position.y;
          int distance_squared = delta_x * delta_x + delta_y * delta_y;
          sensor.SquaredDistances.Add( entityA[j], distance_squared );
        }
      }
    }
  }
}
