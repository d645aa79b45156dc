/*
 * Unit kinds; Any is 0, the default, and later members count up from Warrior's 1.
 */
using UnityEngine;
namespace models.content
{
	public enum UnitType
	{
		Any = 0,
		Warrior = 1,
		Archer,
		Mage,
		Tower
	}
}
