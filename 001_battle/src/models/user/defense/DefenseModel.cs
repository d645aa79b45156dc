/*
 * The player's defense layout: map nodes at grid positions, each with an object id and type, three
 * tower slots, and a list of attack waves, each naming three unit ids and a morale grade.
 */
using System.Collections.Generic;
using models.user.building;

namespace models.user.defense
{
	public class DefenseModel
	{
		public DefenseNodeModel[] objects;
        public UnitSlot[] towers = new UnitSlot[3];
        public List<Wave> waves = new List<Wave>();

        public enum NodeType
        {
            none = 0,
            tower = 1,
            barrier = 2,
            nexus = 3,
        }
		public DefenseModel ()
		{
		}
	}

    public class DefenseNodeModel
    {
        public int x;
        public int y;

        public int object_id;
        public int object_type;
    }

    public class Wave
    {
        public int[] units = new int[3];
        public int moraleGrade;
    }


}
