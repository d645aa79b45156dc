/*
 * Holds town-wide economy content: in-app entries, resource-per-crystal tables, upgrade times and
 * prices, resource rates, league thresholds, and reward and experience percents. Save sets it as
 * one global instance, and Instance logs an error and returns null if it is read before Save.
 */
using System.Collections.Generic;
using UnityEngine;

namespace models.content.town
{
	public class TownModel
	{
		static TownModel instance;

		public List<InApp> inApps = new List<InApp>();
		public int[] goldPerCrystal;
		public int[] foodPerCrystal;
		public int[] woodPerCrystal;
		public int[] stonePerCrystal;
		public int[] upgradeTime;
		public int[] upgradePrice;
		public int goldRate;
		public int foodRate;
		public int woodRate;
		public int stoneRate;
		public int[] leagues;
		public int towerRewardPercent;
		public int unitRewardPercent;
		public int towerExpPercent;
		public int unitExpPercent;

		////-------------------------------

		public static TownModel Instance
		{
			get
			{
				if (instance == null)
					Debug.LogError("Content wasn't loaded as expected");

				return instance;
			}
		}

		/// <summary>
		/// Returns one plus the last index whose threshold the rating reaches, and 0 if it reaches
		/// none. Example: leagues {0, 100, 300} and rating 150 give 2.
		/// </summary>
		public int GetLeagueByRating(int rating)
		{
			int result = 0;

			for (int i = 0; i < leagues.Length; i++)
			{
				if (rating >= leagues[i])
					result = i + 1;
			}

			return result;
		}

		public void Save()
		{
			instance = this;
		}
	}
}
