/*
 * Searches the Pf node grid for a route between two nodes with a best-first search. Each open node
 * is scored by its squared step count plus its squared straight-line distance to the goal.
 * FindWhite advances two cells at a time in a straight line. FindSimple advances one cell and,
 * from each node, prefers white neighbours when any are usable. Both lower the block count of the
 * start and end nodes for the duration of the search and fall back to the visited node closest to
 * the goal. ConvertPathToNodes then trims the route so it ends on a white node.
 */
using System;
using System.Collections.Generic;

using UnityEngine;

using battle.Common;

namespace Pf
{
  public static class PathSearcher
  {
    /// <summary>
    /// Returns nodes from start to the last white node on the route. Returns null when start equals
    /// end, when nothing got closer than the start, or when the trimmed route has fewer than three
    /// nodes. Every node.index must be a valid index into nodes, because all per-node arrays are
    /// sized by nodes.Length.
    /// </summary>
    public static Node[] FindWhite(Node[] nodes, Node start_node, Node end_node, int type)
    {
      if( start_node == end_node ) return null;

      HashSet<Node> reachable = new HashSet<Node>();
      bool[] visited = new bool[nodes.Length];
      int[] heuristics = new int[nodes.Length];
      int[] step_costs = new int[nodes.Length];
      int[] parents = new int[nodes.Length];
      for( int i = 0; i < parents.Length; ++i )
        parents[i] = -1;

      heuristics[start_node.index] = GetHeuristics( start_node.position, end_node.position );

      reachable.Add( start_node );
      // Lowered so a single blocking occupant on either node doesn't exclude it. Every return
      // raises both counts back, keeping them balanced. A node holding a 100-point reservation
      // still stays blocked.
      start_node.block--;
      end_node.block--;
      Node incomplete_end_node = start_node;
      while( reachable.Count > 0 )
      {
        Node node = GetBestReachableNode( reachable, step_costs, heuristics );
        reachable.Remove( node );
        visited[node.index] = true;
        // Tracks the visited node with the smallest squared distance to the goal; it becomes the
        // partial destination when the goal is never reached.
        if( heuristics[incomplete_end_node.index] > heuristics[node.index] )
          incomplete_end_node = node;
        for( int adjasent_index = 0; adjasent_index < node.adjacent.Length; ++adjasent_index )
        {
          Node adjasent_node = node.adjacent[adjasent_index];
          if( adjasent_node == null ) continue;
          if( visited[adjasent_node.index] ) continue;
          if( adjasent_node.block > 0 ) continue;
          // A node is passable only when all of its type bits are also set in type. For example,
          // type 0b011 admits node type 0b001 but not 0b100.
          if( ( type & adjasent_node.type ) != adjasent_node.type ) continue;

          // Takes the neighbour's neighbour in the same direction slot, so each expansion jumps
          // two cells in a straight line. Only this far cell enters the open set. The middle cell
          // just gets a cost and parent so the parent chain stays unbroken.
          Node next_node1 = adjasent_node.adjacent[adjasent_index];
          if( next_node1 == null ) continue;
          if( visited[next_node1.index] ) continue;
          if( next_node1.block > 0 ) continue;
          if( ( type & next_node1.type ) != next_node1.type ) continue;

          if( !reachable.Contains( next_node1 ) )
          {
            heuristics[adjasent_node.index] = GetHeuristics( adjasent_node.position, end_node.position );
            step_costs[adjasent_node.index] = step_costs[node.index] + 1;
            parents[adjasent_node.index] = node.index;
            heuristics[next_node1.index] = GetHeuristics( next_node1.position, end_node.position );
            step_costs[next_node1.index] = step_costs[adjasent_node.index] + 1;
            parents[next_node1.index] = adjasent_node.index;
            reachable.Add( next_node1 );
          }
          else if( step_costs[adjasent_node.index] > step_costs[node.index] + 1 )
          {
            // Already queued: relink through node only when that gives the middle cell a lower
            // step cost.
            step_costs[adjasent_node.index] = step_costs[node.index] + 1;
            parents[adjasent_node.index] = node.index;
            step_costs[next_node1.index] = step_costs[adjasent_node.index] + 1;
            parents[next_node1.index] = adjasent_node.index;
          }
          // Reaching the goal as either the middle or the far cell ends the search. In both cases
          // the path is built from the far cell.
          if( adjasent_node == end_node || next_node1 == end_node )
          {
            start_node.block++;
            end_node.block++;
            return ConvertPathToNodes( nodes, next_node1, parents );
          }
        }
      }

      start_node.block++;
      end_node.block++;

      if( start_node == incomplete_end_node )
        return null;
      else
        return ConvertPathToNodes( nodes, incomplete_end_node, parents );
    }

    /// <summary>
    /// Single-step variant of FindWhite with the same return rules.
    /// </summary>
    public static Node[] FindSimple(Node[] nodes, Node start_node, Node end_node, int type)
    {
      if (start_node == end_node) return null;

      HashSet<Node> reachable = new HashSet<Node>();
      bool[] visited = new bool[nodes.Length];
      int[] heuristics = new int[nodes.Length];
      int[] step_costs = new int[nodes.Length];
      int[] parents = new int[nodes.Length];
      for (int i = 0; i < parents.Length; ++i)
        parents[i] = -1;

      heuristics[start_node.index] = GetHeuristics(start_node.position, end_node.position);

      reachable.Add(start_node);
      start_node.block--;
      end_node.block--;
      Node incomplete_end_node = start_node;
      while (reachable.Count > 0)
      {
        Node node = GetBestReachableNode(reachable, step_costs, heuristics);
        reachable.Remove(node);
        visited[node.index] = true;
        if (heuristics[incomplete_end_node.index] > heuristics[node.index])
          incomplete_end_node = node;

        // считаем наличие белых рядом и переменной
        bool good_adjacent_white = false;
        for( int adjasent_index = 0; adjasent_index < node.adjacent.Length; ++adjasent_index )
        {
          Node adjasent_node = node.adjacent[adjasent_index];
          if( adjasent_node == null ) continue;
          if( visited[adjasent_node.index] ) continue;
          if( adjasent_node.block > 0 ) continue;
          if( ( type & adjasent_node.type ) != adjasent_node.type ) continue;
          if( !adjasent_node.white ) continue;
          good_adjacent_white = true;
          break;
        }

        for (int adjasent_index = 0; adjasent_index < node.adjacent.Length; ++adjasent_index)
        {
          Node adjasent_node = node.adjacent[adjasent_index];
          if (adjasent_node == null) continue;
          if (visited[adjasent_node.index]) continue;
          if (adjasent_node.block > 0) continue;
          if ((type & adjasent_node.type) != adjasent_node.type) continue;
          // Skips non-white neighbours whenever the first pass found a usable white one.
          if( good_adjacent_white && !adjasent_node.white ) continue;

          if (!reachable.Contains(adjasent_node))
          {
            heuristics[adjasent_node.index] = GetHeuristics(adjasent_node.position, end_node.position);
            step_costs[adjasent_node.index] = step_costs[node.index] + 1;
            parents[adjasent_node.index] = node.index;
            reachable.Add(adjasent_node);
          }
          else if (step_costs[adjasent_node.index] > step_costs[node.index] + 1)
          {
            step_costs[adjasent_node.index] = step_costs[node.index] + 1;
            parents[adjasent_node.index] = node.index;
          }
          // Unlike FindWhite, the search stops only when the goal itself is a neighbour.
          if (adjasent_node == end_node)
          {
            start_node.block++;
            end_node.block++;
            return ConvertPathToNodes(nodes, adjasent_node, parents);
          }
        }
      }

      start_node.block++;
      end_node.block++;

      if (start_node == incomplete_end_node)
        return null;
      else
        return ConvertPathToNodes(nodes, incomplete_end_node, parents);
    }

    /// <summary>
    /// Squared Euclidean distance with no square root: a=(0,0), b=(3,4) gives 9+16=25.
    /// </summary>
    private static int GetHeuristics(Vector2i a, Vector2i b)
    {
      Vector2i delta = b - a;
      return Vector2i.Dot(delta, delta);
    }

    /// <summary>
    /// Linear scan for the lowest step_cost squared plus heuristic; for example, cost 2 with
    /// heuristic 9 scores 13 and beats cost 4 with heuristic 0 at 16. Squaring the step count puts
    /// it on the same scale as the squared-distance heuristic. Ties keep whichever node the set
    /// enumerates first. reachable must not be empty, which both callers ensure through their loop
    /// condition.
    /// </summary>
    private static Node GetBestReachableNode(IEnumerable<Node> reachable, int[] step_costs, int[] heuristic_costs)
    {
      Node first = null;
      foreach (Node node in reachable) { first = node; break; }
      int penalty = step_costs[first.index] * step_costs[first.index] + heuristic_costs[first.index];
      foreach (Node node in reachable)
      {
        int node_penalty = step_costs[node.index] * step_costs[node.index] + heuristic_costs[node.index];
        if (penalty > node_penalty)
        {
          first = node;
          penalty = node_penalty;
        }
      }
      return first;
    }

    /// <summary>
    /// Walks parents from end_node back past non-white nodes to the nearest white one, then counts
    /// every node from there back to the start. If no white node is found the count is 0 and null
    /// is returned. The array is filled from the back, so result[0] is the start. For example, the
    /// chain start, a, b(white), c, end trims to [start, a, b].
    /// </summary>
    private static Node[] ConvertPathToNodes(Node[] nodes, Node end_node, int[] parents)
    {
      if (end_node == null)
        return null;
      else
      {
        int index = end_node.index;
        for( ; index >= 0 && !nodes[index].white; index = parents[index] ) ;
        int whites = 0;
        for( ; index >= 0; index = parents[index] )
          ++whites;
        if( whites < 3 )
          return null;
        Node[] result = new Node[whites];
        index = end_node.index;
        for( ; index >= 0 && !nodes[index].white; index = parents[index] ) ;
        for( int i = result.Length; i > 0; --i )
        {
          result[i-1] = nodes[index];
          index = parents[index];
        }
        return result;
      }
    }
  }
}
