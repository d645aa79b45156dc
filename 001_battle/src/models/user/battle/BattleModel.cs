/*
 * Carries everything about one battle: the player's recorded actions, units, spells and nexus
 * health, the rating and experience results, and the enemy's level, rating, name, defense, units,
 * nexus health and resources. Many numeric fields are nullable, so a value that is absent stays
 * null rather than reading as zero. The enemyGold, enemyWood and enemyStone getters each add the
 * collectable part and the wallet part, and count a null part as zero.
 */
using System.Collections.Generic;
using battle.Utilities;
using models.user.building;
using models.user.defense;
using models.user.spell;

namespace models.user.battle
{
	public class BattleModel
	{
		/// <summary>
		/// Recorded input for the battle: tick count, star count and a cheat-win flag, plus
		/// string-keyed frames of actions and string-keyed counts of bought spells.
		/// </summary>
		public class PlayerActions
		{
			public int ticks;
			public bool cheatWin;
			public int starsCount;
			public Dictionary<string, PlayerActionsFrame> frames;
			public Dictionary<string, int> boughtSpells;
		}

		public string _id;
		public PlayerActions playerActions;
		public List<UnitSlot> playerUnits;
		public List<SpellSlotModel> playerSpells;
		public int playerNexusHealth;
		public int? playerRating;
		public int? loseRating;
		public int? rewardRating;
		public int? rewardExp;
		public int economicsLevel;
		public int? levelId;
		public int? enemyLevel;
		public int? enemyRating;
		public string enemyName;
		public DefenseModel enemyDefense;
		public List<UnitSlot> enemyUnits;
		public int? enemyEconomicsLevel;
		public int? enemyNexusHealth;
		public int? enemyCollectGold;
		public int? enemyCollectWood;
		public int? enemyCollectStone;
		public int? enemyWalletGold;//simulation has gold stored in wallet, but not collected
		public int? enemyWalletWood;
		public int? enemyWalletStone;
		public int? enemyWavesDelay;
		public int? damagePercent;

		public bool isTutorial;

		public int enemyGold
		{
			get
			{
				// Example: enemyCollectGold 120 with a null wallet gives 120, and both null gives
				// 0. The wood and stone getters below follow the same pattern.
				int res = 0;
				if (enemyCollectGold != null)
					res += enemyCollectGold.Value;
				if (enemyWalletGold != null)
					res += enemyWalletGold.Value;
				return res;
			}
		}

		public int enemyWood
		{
			get
			{
				int res = 0;
				if (enemyCollectWood != null)
					res += enemyCollectWood.Value;
				if (enemyWalletWood != null)
					res += enemyWalletWood.Value;
				return res;
			}
		}

		public int enemyStone
		{
			get
			{
				int res = 0;
				if (enemyCollectStone != null)
					res += enemyCollectStone.Value;
				if (enemyWalletStone != null)
					res += enemyWalletStone.Value;
				return res;
			}
		}
	}
}
