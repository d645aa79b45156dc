/*
 * Plain data holders for a player's recorded battle actions. Nullable fields mean a value was not
 * given.
 */
using System.Collections.Generic;
using battle.Systems;

namespace battle.Utilities
{
	public class PlayerActions
	{
		public int? ticks;
		public bool cheatWin;
		public int? starsCount;
		public int? damagePercent;
		public SystemModificatorHealth2Target.Resources resources;
		/// <summary>
		/// Per-frame actions keyed by an int.
		/// </summary>
		public Dictionary<int, PlayerActionsFrame> frames;
		public Dictionary<int, int> boughtSpells;
	}
	
	public class PlayerActionsFrame
	{
		public int? unit;
		public int? spell;
		public int? spellX;
		public int? spellY;
		public int? towerX;
		public int? towerY;
		
		/// <summary>
		/// Returns the number as text, or "null" when it has no value.
		/// </summary>
		static string GetValueOrNull(int? nullable)
		{
			return nullable.HasValue ? nullable.Value.ToString() : "null";
		}

		/// <summary>
		/// Prints unit, spell and the spell coordinates only. towerX and towerY are not printed.
		/// </summary>
		public override string ToString()
		{
			return "{unit: " +  GetValueOrNull(unit) 
				+ "; spell: " + GetValueOrNull(spell) 
				+ "; spellX: " + GetValueOrNull(spellX) 
				+ "; spellY: " + GetValueOrNull(spellY)
				+ "}";
		}
	}
}
