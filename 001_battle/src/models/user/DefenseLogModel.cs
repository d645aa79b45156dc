/*
 * Plain data record for one entry of the defense log: the attacker's name, level, rating, units
 * and spells, a bot flag, the outcome (winner team, optional stars, damage percent, time),
 * resource and rating figures, and whether revenge is offered.
 */
using System.Collections.Generic;
using models.user.building;
using models.user.spell;

namespace models.user
{
    public class DefenseLogModel
	{
        public long date;
        public string battleId;

        public string _id;
        public string enemyName;
        public int enemyLevel;
        public int enemyRating;
        public List<UnitSlot> enemyUnits;
        public List<SpellSlotModel> enemySpells;
        public bool bot;
        public int time;
        public int? starsCount;
        public int winnerTeam;
        public int damagePercent;
        public int gold;
        public int wood;
        public int stone;
        public int rating;
        public bool canRevenge;
        public long contentVersion;

        public DefenseLogModel()
		{
		}
	}
}
