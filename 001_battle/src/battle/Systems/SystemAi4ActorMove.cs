/*
 * Moves idle AIs one node at a time along paths toward their sensor target on the hex search grid.
 * Walkers are gathered and ordered by x according to team. Each one then releases its previous
 * reservation, plans a path if it has none, and either steps or waits 300 action points as
 * IdleAction. Node block counts record blocking entities and units on white nodes, and a unit
 * crossing non-white cells reserves the next white node ahead by adding 100. Planning tries
 * PathSearcher.FindWhite first and falls back to FindSimple toward fixed offsets.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using battle.Common;
using battle.Components;
using battle.EntityEngine;
using battle.Utilities;
using Pf;

namespace battle.Systems
{
  public sealed class SystemAi4ActorMove : ISystem
  {
    private BattleEngine battleEngine;

    public SystemAi4ActorMove()
    {
    }

    /// <summary>
    /// Fallback targets per team, indexed by team number, so only 0 and 1 are valid. Team 0's logic
    /// offsets all point to +x and team 1's are the mirror image; they are tried in order.
    /// </summary>
    private static int[][][] pass_through_shifts = new int[][][]
      {
        new int[][]{new int[]{8, 4}, new int[]{6, 4}, new int[]{8, 0}, new int[]{6, -4}, new int[]{8, -4}},
        new int[][]{new int[]{-8, 4}, new int[]{-6, 4}, new int[]{-8, 0}, new int[]{-6, -4}, new int[]{-8, -4}}
      };

    /// <summary>
    /// Per-update snapshot of the components a walker needs, so the sorted pass doesn't look them
    /// up again.
    /// </summary>
    class Walker
    {
      public Entity entity;
      public ComponentAi ai;
      public ComponentAiPathAgent pathAgent;
      public ComponentTransform transform;
      public ComponentTransform targetTransform;
      public int team;
    }

    public void SetBattleEngine(BattleEngine battleEngine)
    {
      this.battleEngine = battleEngine;
    }

    public void EntityAttached(Entity entity)
    {
      ComponentTransform transform = entity.GetComponent<ComponentTransform>();
      if (transform == null) return;
      Pf.Node node = battleEngine.searchGrid.GetByLogic(transform.Position);

      // Only blocking transforms occupy their starting node; EntityDetached undoes the same count.
      if (transform.blocking)
        node.block++;
    }

    public void EntityDetached(Entity entity)
    {
      ComponentTransform transform = entity.GetComponent<ComponentTransform>();
      if (transform == null) return;
      Pf.Node node = battleEngine.searchGrid.GetByLogic(transform.Position);
      
      if (transform.blocking) 
        node.block--;
      ComponentAiPathAgent pathAgent = entity.GetComponent<ComponentAiPathAgent>();
      if (pathAgent != null && pathAgent.white_target != null)
      {
        // Releases the 100-point reservation so the node doesn't stay blocked after the entity
        // leaves.
        pathAgent.white_target.block -= 100;
        pathAgent.white_target = null;
      }
    }

    public void Update()
    {
      HexGrid grid = battleEngine.searchGrid;
      List<Walker> walkers = new List<Walker>();
      foreach (Entity entity in battleEngine.engine.entities)
      {
        ComponentAiPathAgent pathAgent = entity.GetComponent<ComponentAiPathAgent>();
        if (pathAgent == null) continue;
        ComponentAi ai = entity.GetComponent<ComponentAi>();
        if (ai == null) continue;
        if (ai.speedMod == 0) continue;
        if (ai.state != ComponentAi.State.Idle) continue;
        if (ai.actionPoints < 0) continue;
        ComponentAiSensor sensor = entity.GetComponent<ComponentAiSensor>();
        if (sensor == null) continue;
        if (sensor.target == null) continue;
        ComponentTransform selfTransform = entity.GetComponent<ComponentTransform>();
        if (selfTransform == null) continue;
        ComponentTransform targetTransform = sensor.target.GetComponent<ComponentTransform>();
        ComponentTeam team = entity.GetComponent<ComponentTeam>();
        walkers.Add(new Walker 
        {
          entity = entity,
          ai = ai,
          pathAgent = pathAgent,
          transform = selfTransform,
          targetTransform = targetTransform,
          team = team.number
        });
      }

      // The key is -x for team 0 and +x for team 1; for example, in team 0 x=9 (key -9) goes
      // before x=5 (key -5). Walkers furthest along their team's shift direction therefore move
      // first and free nodes for those behind.
      walkers = walkers.OrderBy(Q => Q.transform.Position.x * (2 * Q.team - 1)).ToList();
      for (int i = 0; i < walkers.Count; ++i)
      {
        Entity entity = walkers[i].entity;
        ComponentAi ai = walkers[i].ai;
        ComponentAiPathAgent pathAgent = walkers[i].pathAgent;
        // Each turn starts by dropping the reservation made on the walker's last step, so it can't
        // block the walker's own search. Move sets a fresh one.
        if (pathAgent.white_target != null)
        {
          pathAgent.white_target.block -= 100;
          pathAgent.white_target = null;
        }
        if (pathAgent.path == null)
        {
          ComponentTransform selfTransform = walkers[i].transform;
          ComponentTransform targetTransform = walkers[i].targetTransform;
          pathAgent.path_advance = 0;
          pathAgent.path = Find(selfTransform.Position, targetTransform.Position, selfTransform.type, walkers[i].team);
          if (pathAgent.path == null)
          {
            ai.state = ComponentAi.State.IdleAction;
            ai.stateChange = true;
            // Waiting costs 300 points, which the timer repays at 10 per update at speedMod 100,
            // so 30 updates.
            ai.period = 300;
            ai.actionPoints = -ai.period;
            continue;
          }
        }
        if (pathAgent.path_advance >= pathAgent.path.Length - 1) 
        {
          pathAgent.path = null;
          ai.state = ComponentAi.State.IdleAction;
          ai.stateChange = true;
          ai.period = 300;
          ai.actionPoints = -ai.period;
        }
        else
        {
          // The next node is occupied: wait, but keep the path for a later retry.
          if (pathAgent.path[pathAgent.path_advance + 1].block > 0)
          {
            ai.state = ComponentAi.State.IdleAction;
            ai.stateChange = true;
            ai.period = 300;
            ai.actionPoints = -ai.period;
          }
          else 
          {
            if (Move(entity, pathAgent))
            {
              ai.stateChange = true;
              ai.state = ComponentAi.State.Move;
              ComponentAiModel model = walkers[i].entity.GetComponent<ComponentAiModel>();
              ai.period = model.movementPeriod * 100 / ai.speedMod;
              ai.actionPoints -= ai.period;
            }
            else 
            {
              ai.state = ComponentAi.State.IdleAction;
              ai.stateChange = true;
              ai.period = 300;
              ai.actionPoints = -ai.period;
            }
            // Arriving on a white node drops the path, so the route is searched again from there
            // on the next turn.
            if (pathAgent.path[pathAgent.path_advance].white)
              pathAgent.path = null;
          }
        }
      }
    }

    /// <summary>
    /// Advances one node: it updates the logical position, gives the motion component the world
    /// endpoints, and moves the white-node occupancy count. When landing on a non-white node it
    /// reserves the next white node ahead, then sets DirectionReal to a unit vector toward the
    /// target.
    /// </summary>
    private bool Move(Entity entity, ComponentAiPathAgent pathAgent)
    {
      if (pathAgent.path_advance >= pathAgent.path.Length - 1)
        return false;
      ComponentTransform transform = entity.GetComponent<ComponentTransform>();
      transform.Position = pathAgent.path[pathAgent.path_advance + 1].position;
      ComponentUnityMotion motion = entity.GetComponent<ComponentUnityMotion>();
      motion.OriginPositionReal = pathAgent.path[pathAgent.path_advance].world_position;
      motion.TargetPositionReal = pathAgent.path[pathAgent.path_advance + 1].world_position;

      // Movement changes block only on white nodes; non-white nodes change only through attach and
      // detach.
      if (pathAgent.path[pathAgent.path_advance].white)
        pathAgent.path[pathAgent.path_advance].block--;
      
      if (pathAgent.path[pathAgent.path_advance + 1].white) 
        pathAgent.path[pathAgent.path_advance + 1].block++;

      pathAgent.path_advance = pathAgent.path_advance + 1;

      if (!pathAgent.path[pathAgent.path_advance].white)
      {
        for(int index = pathAgent.path_advance + 1; index < pathAgent.path.Length; ++index )
        {
          if (pathAgent.path[index].white)
          {
            pathAgent.white_target = pathAgent.path[index];
            pathAgent.white_target.block += 100;
            break;
          }
        }
      }

      transform.DirectionReal = motion.TargetPositionReal - motion.OriginPositionReal;
      float L = (float)Math.Sqrt(Vector3f.Dot(transform.DirectionReal, transform.DirectionReal));
      transform.DirectionReal = transform.DirectionReal / L;

      return true;
    }
    
    /// <summary>
    /// Returns FindWhite's route to the target if there is one. Otherwise it returns the first
    /// FindSimple route from the start to an in-bounds, unblocked shifted node, and null if none
    /// exists.
    /// </summary>
    private Pf.Node[] Find(Vector2i logic_start, Vector2i logic_end, int type, int team)
    {
      HexGrid grid = battleEngine.searchGrid;
      Pf.Node startNode = grid.GetByLogic(logic_start);
      Pf.Node endNode = grid.GetByLogic(logic_end);

      var path = PathSearcher.FindWhite(grid.nodes, startNode, endNode, type);

      if (path == null)
      {
        int[][] shifts = pass_through_shifts[team];
        foreach (int[] shift in shifts)
        {
          Vector2i adjasent_logic = new Vector2i(logic_start.x + shift[0], logic_start.y + shift[1]);
          Vector2i adjasent_rect = grid.LogicToRect(adjasent_logic);
          // Shifted cells outside the grid's rectangle are skipped before the grid is indexed.
          if (adjasent_rect.x < 0 || adjasent_rect.y < 0 || adjasent_rect.x >= grid.size.x || adjasent_rect.y >= grid.size.y) continue;
          Pf.Node adjasentNode = grid.GetByRect(adjasent_rect);
          if (adjasentNode.block > 0) continue;
          path = PathSearcher.FindSimple(grid.nodes, startNode, adjasentNode, type);
          if (path != null) break;
        }
      }
      return path;
    }
  }
}
