/*
 * Checks a defense layout of towers and barriers on a hex board of 46 columns by 5 rows and
 * reports the first rule it breaks. VerifyModelNodes first counts objects against the limits. It
 * then expands the nodes into a full grid and builds per-cell score arrays: one counts towers
 * within a radius, the other counts connected barrier groups. Columns 0 to 12 and 40 to 45 get 100
 * added to every score, so any object standing there fails its placement check. Model coordinates
 * are doubled offset coordinates: row = y / 2 and column = (x - row % 2) / 2, with odd rows
 * shifted by one.
 */
using System;
using System.Collections.Generic;
using models.user.defense;
using UnityEngine;

namespace DefenseContructor
{
    public static class DefenseVerifier
    {
        /// <summary>
        /// Results in the order the checks run; VerifyModelNodes returns only the first failure it
        /// finds.
        /// </summary>
        public enum Error
        {
            None,
            BarriersAreCramped,
            TowersAreCramped,
            BarriersLimitIsExceeded,
            TowersLimitIsExceeded,
        }

        /// <summary>
        /// Width of the left strip where nothing may stand; SetBasicBlocks marks columns 0 to 12
        /// with it, while the right strip of 6 columns starts at the literal column 40 there.
        /// </summary>
        public const int left_side_block_width = 13;
        public const int right_side_block_width = 6;
        /// <summary>
        /// Largest allowed tower score on a tower's own cell: 1 means a tower may reach only itself
        /// within its radius.
        /// </summary>
        public const int largest_group_of_towers = 1;
        /// <summary>
        /// Largest allowed connected barrier group; a fourth barrier joined to a group makes every
        /// barrier in it fail.
        /// </summary>
        public const int largest_group_of_barriers = 3;

        /// <summary>
        /// object_type codes; nodes of any other type are neither counted nor checked, but they
        /// still occupy their cell in the score arrays.
        /// </summary>
        private const int tower_type = 1;
        private const int barrier_type = 2;

        /// <summary>
        /// Neighbour column and row offsets for the six hex directions, picked by row parity
        /// because odd rows sit half a cell further right. Example: from column 3 in odd row 1 the
        /// south-west neighbour is column 3 in row 2, but from column 3 in even row 2 it is column
        /// 2 in row 3.
        /// </summary>
        public static readonly int[][][] node_shifts =
        {
            new int[][] // y is even
            {
                new int[] { -1, 1 }, // sw
                new int[] { 0, 1 }, // se
                new int[] { -1, 0 }, // w
                new int[] { 1, 0 }, // e 
                new int[] { -1, -1 }, // nw
                new int[] { 0, -1 }, // ne
            },
            new int[][] // y is odd
            {
                new int[] { 0, 1 }, // sw
                new int[] { 1, 1 }, // se
                new int[] { -1, 0 }, // w
                new int[] { 1, 0 }, // e 
                new int[] { 0, -1 }, // nw
                new int[] { 1, -1 }, // ne
            },
        };

        /// <summary>
        /// Runs the cheapest check first and stops at the first error, so a layout over the tower
        /// limit reports only that, even if it is also cramped. Tower spacing is checked before
        /// barrier grouping. Every node must map inside the 46 by 5 grid, or the array lookups
        /// throw.
        /// </summary>
        public static Error VerifyModelNodes(DefenseNodeModel[] model_nodes, int towers_maximum, int barriers_maximum, int tower_block_radius)
        {
            Error error = VerifyObjectsCount(model_nodes, towers_maximum, barriers_maximum);

            if (Error.None != error)
            {
                return error;
            }

            // Built once and shared by both placement checks, so each cell is represented by a
            // single node instance in both.
            DefenseNodeModel[] grid = GetFullGrid(model_nodes);

            error = VerifyTowersPlacementOnGrid(model_nodes, grid, tower_block_radius);

            if (Error.None != error)
            {
                return error;
            }

            error = VerifyBarriersPlacementOnGrid(model_nodes, grid);

            if (Error.None != error)
            {
                return error;
            }

            return Error.None;
        }

        #region methods for tests
        /// <summary>
        /// Places each model node at its cell, then fills every empty cell with a new node carrying
        /// the matching doubled coordinates, so neighbour walks never meet null. Example: a node at
        /// x = 5, y = 2 lands in row 1, column 2, index 48, and an empty cell there would get back
        /// x = 5, y = 2. If two nodes map to one cell, only the later one stays in the grid.
        /// </summary>
        public static DefenseNodeModel[] GetFullGrid(DefenseNodeModel[] model_nodes)
        {
            const int max_x = 46;
            const int max_y = 5;
            DefenseNodeModel[] grid = new DefenseNodeModel[max_x * max_y];

            for (int i = 0; i < model_nodes.Length; i++)
            {
                DefenseNodeModel node = model_nodes[i];
                int y = node.y / 2;
                int x = (node.x - y % 2) / 2;
                int index = y * max_x + x;

                grid[index] = node;
            }

            for (int y = 0; y < max_y; y++)
            {
                for (int x = 0; x < max_x; x++)
                {
                    int index = y * max_x + x;

                    if (null == grid[index])
                    {
                        grid[index] = new DefenseNodeModel();
                        grid[index].x = x * 2 + y % 2;
                        grid[index].y = y * 2;
                    }
                }
            }

            return grid;
        }

        /// <summary>
        /// Scores every cell by how many towers reach it within tower_block_radius hex steps,
        /// counting each tower's own cell. It then adds 2 for every model node standing on the
        /// cell, on top of the 100 for the side strips.
        /// </summary>
        public static int[] GetTowersBlocks(DefenseNodeModel[] model_nodes, DefenseNodeModel[] grid, int tower_block_radius)
        {
            const int max_x = 46;
            const int max_y = 5;
            int[] blocks = new int[grid.Length];

            SetBasicBlocks(blocks);

            for (int i = 0; i < model_nodes.Length; i++)
            {
                DefenseNodeModel node = model_nodes[i];

                if (tower_type == node.object_type)
                {
                    // Cells this tower reaches. Each pass of the loop below widens the set by one
                    // ring: radius 0 leaves only the tower's cell, and radius 1 adds up to six
                    // neighbours.
                    var blocked_nodes = new HashSet<DefenseNodeModel>();

                    blocked_nodes.Add(node);

                    for (int block_range = 0; block_range < tower_block_radius; block_range++)
                    {
                        // Walks a copy because neighbours are added to blocked_nodes during the
                        // walk.
                        var nodes_to_check = new HashSet<DefenseNodeModel>(blocked_nodes);

                        foreach (var node_to_check in nodes_to_check)
                        {
                            int y = node_to_check.y / 2;
                            int x = (node_to_check.x - y % 2) / 2;
                            int[][] shift_var = node_shifts[y % 2];

                            foreach (var shift in shift_var)
                            {
                                int new_x = x + shift[0];
                                int new_y = y + shift[1];

                                if (new_x < 0 || new_x >= max_x || new_y < 0 || new_y >= max_y)
                                {
                                    continue;
                                }

                                DefenseNodeModel grid_node = grid[new_y * max_x + new_x];

                                // Neighbours come from the grid, so an occupied cell is the same
                                // model node instance that GetFullGrid stored there.
                                blocked_nodes.Add(grid_node);
                            }
                        }
                    }

                    foreach (var blocked_node in blocked_nodes)
                    {
                        int y = blocked_node.y / 2;
                        int x = (blocked_node.x - y % 2) / 2;
                        int index = y * max_x + x;

                        // One increment per tower per cell, so a cell reached by two towers gets
                        // 2.
                        blocks[index]++;
                    }
                }
            }

            foreach (var node in model_nodes)
            {
                int y = node.y / 2;
                int x = (node.x - y % 2) / 2;
                int index = y * max_x + x;

                // Any object type adds 2, so a second node on a tower's cell raises that tower's
                // count above the limit.
                blocks[index] += 2;
            }

            return blocks;
        }

        /// <summary>
        /// Scores every cell by the size of the barrier groups it touches, found by a breadth-first
        /// flood over neighbouring barriers. It then adds 4 per model node on the cell, on top of
        /// the 100 for the side strips. For a barrier cell the score is the size of its own group;
        /// for an empty cell it is the total size of all barrier groups next to it.
        /// </summary>
        public static int[] GetBarriersBlocks(DefenseNodeModel[] model_nodes, DefenseNodeModel[] grid)
        {
            const int max_x = 46;
            const int max_y = 5;
            int[] blocks = new int[grid.Length];

            SetBasicBlocks(blocks);

            for (int cur_y = 0; cur_y < max_y; cur_y++)
            {
                for (int cur_x = 0; cur_x < max_x; cur_x++)
                {
                    int cur_index = cur_y * max_x + cur_x;
                    DefenseNodeModel cur_node = grid[cur_index];

                    var nodes_to_check = new HashSet<DefenseNodeModel>();
                    // The start cell enters the frontier even when it is not a barrier, so its
                    // barrier neighbours are still explored, but only barrier cells are added to
                    // nodes_to_check.
                    var barriers_set = new HashSet<DefenseNodeModel>() { cur_node };

                    while (barriers_set.Count > 0)
                    {
                        var barriers_to_add = new List<DefenseNodeModel>();

                        foreach (var barrier in barriers_set)
                        {
                            // Skipping barriers already recorded is what ends the loop: once the
                            // whole group is recorded, the next frontier adds nothing new.
                            if (nodes_to_check.Contains(barrier))
                            {
                                continue;
                            }
                            else
                            {
                                if (barrier_type == barrier.object_type)
                                {
                                    nodes_to_check.Add(barrier);
                                }

                                int y = barrier.y / 2;
                                int x = (barrier.x - y % 2) / 2;
                                int[][] shift_var = node_shifts[y % 2];

                                foreach (var shift in shift_var)
                                {
                                    int new_x = x + shift[0];
                                    int new_y = y + shift[1];

                                    if (new_x < 0 || new_x >= max_x || new_y < 0 || new_y >= max_y)
                                    {
                                        continue;
                                    }

                                    DefenseNodeModel grid_node = grid[new_y * max_x + new_x];

                                    if (barrier_type == grid_node.object_type)
                                    {
                                        barriers_to_add.Add(grid_node);
                                    }
                                }
                            }
                        }

                        // The next frontier replaces the current one; the HashSet merges barriers
                        // reached from several group members.
                        barriers_set.Clear();
                        barriers_set.UnionWith(barriers_to_add);
                    }

                    // Example: three barriers in a row score 3 on each of their cells, and an
                    // empty cell touching two separate pairs scores 4.
                    blocks[cur_y * max_x + cur_x] += nodes_to_check.Count;
                }
            }

            foreach (var node in model_nodes)
            {
                int y = node.y / 2;
                int x = (node.x - y % 2) / 2;
                int index = y * max_x + x;

                // Two nodes on one cell add 8, which leaves an extra 4 after the check's
                // subtraction and already exceeds largest_group_of_barriers.
                blocks[index] += 4;
            }

            return blocks;
        }

        /// <summary>
        /// Builds an occupied-or-forbidden map: the side strips get 100 and each model node's cell
        /// gets another 100.
        /// </summary>
        public static int[] GetObjectsBlocks(DefenseNodeModel[] model_nodes)
        {
            const int max_x = 46;
            const int max_y = 5;
            int[] blocks = new int[max_x * max_y];

            SetBasicBlocks(blocks);

            foreach (var node in model_nodes)
            {
                int y = node.y / 2;
                int x = (node.x - y % 2) / 2;
                int index = y * max_x + x;

                blocks[index] += 100;
            }

            return blocks;
        }
        #endregion

        /// <summary>
        /// Counts only types 1 and 2. The tower limit is tested first, so exceeding both limits
        /// reports TowersLimitIsExceeded; a count equal to its maximum passes.
        /// </summary>
        private static Error VerifyObjectsCount(DefenseNodeModel[] model_nodes, int towers_maximum, int barriers_maximum)
        {
            int towers_count = 0;
            int barriers_count = 0;

            for (int i = 0; i < model_nodes.Length; i++)
            {
                DefenseNodeModel node = model_nodes[i];

                if (tower_type == node.object_type)
                {
                    towers_count++;
                }
                else if (barrier_type == node.object_type)
                {
                    barriers_count++;
                }
            }

            if (towers_count > towers_maximum)
            {
                return Error.TowersLimitIsExceeded;
            }

            if (barriers_count > barriers_maximum)
            {
                return Error.BarriersLimitIsExceeded;
            }

            return Error.None;
        }

        private static Error VerifyTowersPlacementOnGrid(DefenseNodeModel[] model_nodes, DefenseNodeModel[] grid, int tower_block_radius)
        {
            const int max_x = 46;
            int[] blocks = GetTowersBlocks(model_nodes, grid, tower_block_radius);

            // Only tower cells are tested, so an empty cell reached by many towers is harmless.
            // Example with radius 2 and two towers two steps apart outside the side strips: each
            // tower cell scores 1 + 1 + 2 = 4, the count is 2, which is above 1, so the layout is
            // cramped.
            for (int i = 0; i < model_nodes.Length; i++)
            {
                DefenseNodeModel node = model_nodes[i];

                if (tower_type != node.object_type)
                {
                    continue;
                }

                int y = node.y / 2;
                int x = (node.x - y % 2) / 2;
                // Less the 2 that GetTowersBlocks adds to every occupied cell.
                int count = blocks[y * max_x + x] - 2;

                if (count > largest_group_of_towers)
                {
                    return Error.TowersAreCramped;
                }
            }

            return Error.None;
        }

        private static Error VerifyBarriersPlacementOnGrid(DefenseNodeModel[] model_nodes, DefenseNodeModel[] grid)
        {
            const int max_x = 46;
            int[] blocks = GetBarriersBlocks(model_nodes, grid);

            // A lone barrier or a group of up to three passes; the side-strip 100 makes any
            // barrier in columns 0 to 12 or 40 to 45 fail.
            for (int i = 0; i < model_nodes.Length; i++)
            {
                DefenseNodeModel node = model_nodes[i];

                if (barrier_type != node.object_type)
                {
                    continue;
                }

                int y = node.y / 2;
                int x = (node.x - y % 2) / 2;
                // Less the 4 that GetBarriersBlocks adds to every occupied cell.
                int count = blocks[y * max_x + x] - 4;

                if (count > largest_group_of_barriers)
                {
                    return Error.BarriersAreCramped;
                }
            }

            return Error.None;
        }

        /// <returns>blocks</returns>
        private static int[] SetBasicBlocks(int[] blocks)
        {
            const int max_x = 46;
            const int max_y = 5;

            // Adds 100 to every cell in columns 0 to 12 and 40 to 45 of all five rows rather than
            // assigning it, and changes the passed array in place, so callers ignore the return
            // value.
            for (int y = 0; y < max_y; y++)
            {
                for (int x = 0; x < left_side_block_width; x++)
                {
                    blocks[y * max_x + x] += 100;
                }

                for (int x = 40; x < max_x; x++)
                {
                    blocks[y * max_x + x] += 100;
                }
            }

            return blocks;
        }
    }
}
