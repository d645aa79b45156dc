/*
 * Turns a placement snapshot into per-node block flags on the DefenseGrid attached to the same
 * object, and recolours tiles to show them. The Block methods ask DefenseVerifier for one count
 * per node and write node i from entry i, so the verifier's arrays must follow the grid's
 * row-major node order. Visualize draws the result, and flags persist until the next Block call
 * overwrites them.
 */
using UnityEngine;
using models.user;
using models.user.building;
using models.user.defense;
using models.content.building;

namespace DefenseContructor
{
    public class DefenseGridBlocker : MonoBehaviour
    {
        /// <summary>
        /// Set once in Awake from the current grade of building 11; grades are stored 1-based,
        /// hence slot.grade - 1. A null towersBlockX gives 0.
        /// </summary>
        int tower_block_radius;

        /// <summary>
        /// Static, so it selects the barrier rule for every blocker at once.
        /// </summary>
        public static bool drag_block_for_barriers = true;

        void Awake()
        {
            BuildingSlot slot = UserModel.Instance.GetBuildingWithId(11);
            BuildingModel model = BuildingModel.GetById(11);
            Grade grade = model.grades[slot.grade - 1];
            tower_block_radius = grade.towersBlockX != null ? (int)grade.towersBlockX : 0;
        }

        public void Visualize()
        {
            DefenseGrid grid = GetComponent<DefenseGrid>();
            for (int i = 0; i < grid.nodes.Length; i++)
            {
                DefenseNode node = grid.nodes[i];
                // all_block covers the trimmed edge tiles, which stay blocked whatever the
                // snapshot.
                node.hexagon_sprite_renderer.sprite = (node.block || node.all_block) ? grid.hexagon_block_sprite : grid.hexagon_sprite;
            }
        }

        public void BlockForTowers(DefenseNodeModel[] snapshot)
        {
            DefenseGrid grid = GetComponent<DefenseGrid>();

            DefenseNodeModel[] full_grid = DefenseVerifier.GetFullGrid(snapshot);
            int[] blocks = DefenseVerifier.GetTowersBlocks(snapshot, full_grid, tower_block_radius);

            for (int i = 0; i < blocks.Length; i++)
            {
                // Any count of one or more blocks the tile for a tower.
                grid.nodes[i].block = blocks[i] >= 1;
            }
        }

        public void BlockForBarriers(DefenseNodeModel[] snapshot)
        {
            DefenseGrid grid = GetComponent<DefenseGrid>();
            if (drag_block_for_barriers)
            {
                DefenseNodeModel[] full_grid = DefenseVerifier.GetFullGrid(snapshot);
                int[] blocks = DefenseVerifier.GetBarriersBlocks(snapshot, full_grid);

                for (int i = 0; i < blocks.Length; i++)
                {
                    // In this mode a tile blocks only at three or more counts; a count of 2 stays
                    // free.
                    grid.nodes[i].block = blocks[i] >= 3;
                }
            }
            else
            {
                int[] blocks = DefenseVerifier.GetObjectsBlocks(snapshot);

                for (int i = 0; i < blocks.Length; i++)
                {
                    // Fallback rule: only tiles whose count is above zero are blocked.
                    grid.nodes[i].block = blocks[i] > 0;
                }
            }
        }
    }
}
