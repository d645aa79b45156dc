/*
 * Bit flags for grid nodes. Each team's node type combines the neutral bit with that team's own
 * bit: index 0 gives 3 and index 1 gives 5.
 */
namespace battle.Utilities
{
    public static class GridNodeType
    {
        public static int Neutral = 1;
        public static int LeftTeam = 1<<1;
        public static int RightTeam = 1 << 2;
    }

    public static class GridNodeTypeByTeam
    {
        /// <summary>
        /// Indexed by team number, so only teams 0 and 1 are valid.
        /// </summary>
        public static int[] types = new int[2]
        {
            GridNodeType.Neutral | GridNodeType.LeftTeam,
            GridNodeType.Neutral | GridNodeType.RightTeam
        };
    }
}
