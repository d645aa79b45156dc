/*
 * Advances every AI's action clock once per update. Actions and moves leave actionPoints negative,
 * and this system repays them by tick until the entity is Idle again, setting stateChange whenever
 * the state differs from the one it started the update with.
 */
using UnityEngine;

using battle.EntityEngine;
using battle.Components;
using battle.Utilities;

namespace battle.Systems
{
  public sealed class SystemAi1Timer : ISystem
  {
    private BattleEngine battleEngine;

    public SystemAi1Timer()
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
      foreach( Entity entity in battleEngine.engine.entities )
      {
        ComponentAi ai = entity.GetComponent<ComponentAi>();
        if( ai == null ) continue;

        // Tick is 10 scaled by speedMod percent, using integer division: speedMod 150 gives 15,
        // and speedMod 5 gives 0. An action period of 30 at speedMod 100 returns to Idle after
        // three updates.
        ai.tick = 10 * ai.speedMod / 100;
        ComponentAi.State prev_state = ai.state;
        // Other systems set IdleNextTick to end an action. Here the debt is wiped and the entity
        // becomes Idle in this same update.
        if( ai.state == ComponentAi.State.IdleNextTick )
        {
          ai.actionPoints = 0;
          ai.interruptTimer = int.MaxValue;
          ai.state = ComponentAi.State.Idle;
        }
        else if( ai.state == ComponentAi.State.Idle )
        {
          ai.interruptTimer = int.MaxValue;
        }
        else
        {
          ai.actionPoints += ai.tick;
          ai.interruptTimer -= ai.tick;
          if( ai.actionPoints >= 0 )
          {
            ai.interruptTimer = int.MaxValue;
            ai.state = ComponentAi.State.Idle;
          }
        }
        ai.stateChange = prev_state != ai.state;
      }
    }

  }
}
