/*
 * Holds up to four optional unit ids for one frame. Units returns the ids that are set, in slot
 * order with gaps skipped, as a new array.
 */
using System.Collections.Generic;

namespace models.content.level
{
	public class SequenceFrame
	{
		public int? unit1;
		public int? unit2;
		public int? unit3;
		public int? unit4;

		//-------------------------------

		public int[] Units
		{
			get
			{
				List<int> units = new List<int>();

				if(unit1.HasValue)
					units.Add(unit1.Value);

				if(unit2.HasValue)
					units.Add(unit2.Value);

				if(unit3.HasValue)
					units.Add(unit3.Value);

				if(unit4.HasValue)
					units.Add(unit4.Value);

				return units.ToArray();
			}
		}
	}
}
