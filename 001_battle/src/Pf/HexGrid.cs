/*
 * Builds a rectangular grid of hex nodes stored row by row in one flat array, and links each node
 * to up to six neighbours. InitNodes must run before InitEdges, because InitEdges reads size and
 * fills the adjacent arrays that InitNodes allocates. Each node has a rect position (column, row)
 * and a logic position that doubles both values and shifts odd rows one step right. Its world
 * position scales the logic position by cell_radius, with rows spaced by sqrt(0.75). GetByRect and
 * GetByLogic map either kind of position back to the array through RectToIndex.
 */
using System;
using battle.Common;
using battle.Components;

namespace Pf
{
    public class HexGrid
    {                       
        
        public battle.Common.Vector2i size;            
        public float cell_radius;   

        public Node[] nodes;

        /// <summary>
        /// Neighbour offsets in rect coordinates. Set 0 is for even rows and set 1 for odd rows,
        /// because odd rows sit half a cell to the right. The order of the six offsets is the slot
        /// order of Node.adjacent.
        /// </summary>
        private static int[][][] even_odd_hex_shifts =
        {
            new[] { 
                new[] { -1, 1 }, new[] { 0, 1 }, 
                new[] { -1, 0 }, new[] { 1, 0 }, 
                new[] { -1, -1 }, new[] { 0, -1 } 
            },

            new[] {
                new[] { 0, 1 }, new[] { 1, 1 }, 
                new[] { -1, 0 }, new[] { 1, 0 },
                new[] { 0, -1 }, new[] { 1, -1 }
            }
        };

        public HexGrid()
        {            
        }
        
        public void InitNodes(battle.Common.Vector2i size, float cell_radius)
        {           
            this.size = size;
            this.cell_radius = cell_radius;
            // With this factor every neighbour lies 2 * cell_radius away. A same-row neighbour is
            // 2 logic units, or 2r, across. A diagonal neighbour is r across and 2r * 0.866 up,
            // and sqrt(r² + 3r²) = 2r.
            float H = (float)Math.Sqrt(0.75);

            nodes = new Node[size.x * size.y];

            battle.Common.Vector2i pos = new battle.Common.Vector2i(0, 0);
            while(pos.y < size.y)
            {
                // Only even rows can hold white cells, and the white column alternates every two
                // rows. Rows 0–1 give ToogleTwiceOneLine 0 and rows 2–3 give 1. So row 0 marks
                // even columns white, row 2 marks odd columns white, and odd rows mark none.
                int toogleEvenOddLine = pos.y % 2;
                int ToogleTwiceOneLine = (pos.y % 4) / 2;

                pos.x = 0;
                while(pos.x < size.x)
                {
                    int toogleEvenOddCell = (pos.x + ToogleTwiceOneLine) % 2;

                    int whiteCell = toogleEvenOddCell + toogleEvenOddLine;

                    // Same row-major layout as RectToIndex, so GetByRect finds the node that is
                    // built here.
                    int index = pos.y * this.size.x + pos.x;

                    nodes[index] = new Node();
                    nodes[index].position = RectToLogic(pos);
                    nodes[index].world_position = new Vector3f(nodes[index].position.x * this.cell_radius, 0,
                                                       nodes[index].position.y * this.cell_radius * H);
                    nodes[index].index = index;
                    // Six slots, one for each offset. InitEdges fills them, and slots whose
                    // neighbour falls off the grid stay null.
                    nodes[index].adjacent = new Node[6];
                    nodes[index].white = (0 == whiteCell ? true : false);

                    pos.x = pos.x + 1;
                }
                pos.y = pos.y + 1;
            }
        }

        public void InitEdges()
        {
            battle.Common.Vector2i pos = new battle.Common.Vector2i(0, 0);
            while(pos.y < size.y)
            {
                int eo = pos.y % 2;
                int[][] SHIFT = even_odd_hex_shifts[eo];

                pos.x = 0;
                while(pos.x < size.x)
                {
                    Node node = GetByRect(pos);

                    for(int i = 0; i < SHIFT.Length; ++i)
                    {
                        int[] _shift = SHIFT[i];
                        battle.Common.Vector2i _pos = new battle.Common.Vector2i(pos.x + _shift[0], pos.y + _shift[1]);
                        // Off-grid neighbours are skipped without compacting, so slot i always
                        // matches offset i and edge nodes keep null holes.
                        if(_pos.x < 0 || _pos.y < 0 || _pos.x >= size.x || _pos.y >= size.y)
                            continue;
                        node.adjacent[i] = GetByRect(_pos);
                    }

                    pos.x = pos.x + 1;
                }
                pos.y = pos.y + 1;
            }
        }

        /// <summary>
        /// Example: rect (3,1) on an odd row gives logic (7,2).
        /// </summary>
        public battle.Common.Vector2i RectToLogic(battle.Common.Vector2i position)
        {
            sbyte toogle = (sbyte)(position.y % 2);            
            return new battle.Common.Vector2i(position.x * 2 + toogle, position.y * 2);
        }
        /// <summary>
        /// Logic y is always even for positions made by RectToLogic, so toogle is 0 here. The
        /// odd-row shift is then dropped by integer division: logic (7,2) → rect (3,1).
        /// </summary>
        public battle.Common.Vector2i LogicToRect(battle.Common.Vector2i position)
        {
            sbyte toogle = (sbyte)(position.y % 2);
            return new battle.Common.Vector2i((position.x - toogle) / 2, position.y / 2);
        }

        /// <summary>
        /// Does no bounds check. Callers must keep the position inside size, or the lookup lands on
        /// another node or goes past the array.
        /// </summary>
        public int RectToIndex(battle.Common.Vector2i position)
        {
            return position.x + position.y * size.x;
        }

        public Node GetByLogic(battle.Common.Vector2i position)
        {
            battle.Common.Vector2i rect = LogicToRect(position);
            int index = RectToIndex(rect);
            return nodes[index];
        }

        public Node GetByRect(battle.Common.Vector2i position)
        {
            int index = RectToIndex(position);
            return nodes[index];
        }        
        
    }
    
    public class Node
    {
        public battle.Common.Vector2i position;
        public Vector3f world_position;

        public int index;

        public Node[] adjacent;

        public int block;

        public bool white;

        public int type;
        public bool battle_zone;
    }
}
