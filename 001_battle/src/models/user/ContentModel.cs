/*
 * Keeps the downloaded content on disk and its version in PlayerPrefs. Reading contentVersion the
 * first time loads the saved content if both exist, or else resets the version to 0. Load decrypts
 * and parses the file, fills each content registry and copies crystal offers onto local in-app
 * products.
 */
using System;
using System.IO;
using Common.Cryptography;
using models.content.building;
using models.content.level;
using JsonFx.Json;
using models.content;
using UnityEngine;
namespace models.user
{
	public class ContentModel
	{
		public static string contentPath = Application.persistentDataPath + "/content2.json";
		static long? _contentVersion;

		public static long donateDate;
		public static bool fbLikeShow;
		public static long replayVersion;

		public static long contentVersion
		{
			get
			{
				if (_contentVersion == null) 
				{
					// A stored value that is not a number makes Convert.ToInt64 throw
					// FormatException.
					_contentVersion = Convert.ToInt64(PlayerPrefs.GetString("contentVersion", "0"));
					Debug.Log("Content version: " + _contentVersion);
					if (_contentVersion != 0 && File.Exists(contentPath)) 
					{
						Debug.Log(contentPath);
						Debug.Log("Content was found; loading");
						ContentModel.Load();
					}
					else
					{
						// This goes through the setter, so "0" is written back to PlayerPrefs.
						contentVersion = 0;
						Debug.Log("No content; will download");
					}
				}
				return (long)_contentVersion;
			}
			set
			{
				_contentVersion = value;
				PlayerPrefs.SetString("contentVersion", _contentVersion.ToString());
			}
		}
		public static void Load()
		{
			string raw = File.ReadAllText(contentPath);
			string content = AES.Decrypt(raw, "CONTENT_KEY_PLACEHOLDER", null, null);
            
			ContentResult result = (JsonReader.Deserialize<ContentResult>(content));
			donateDate = result.donateDate;
			fbLikeShow = result.fbLikeShow;
			replayVersion = result.replayVersion;
            
			// These collections must be present, while town, economics and waves below may be
			// null.
			foreach (UnitModel u in result.units) u.Save();
			foreach (SpellModel s in result.spells) s.Save();
			foreach (BuildingModel b in result.buildings) b.Save();
			foreach (LevelModel l in result.levels) l.Save();
			foreach (ExperienceModel l in result.experience) l.Save();
			foreach (AchievementModel l in result.achievements) l.Save();
			if (result.town != null) result.town.Save();	
			if (result.economics != null) result.economics.Save();	
			if (result.waves != null) result.waves.Save();
			
			// Matches offers to local products by position, so the local list must be at least as
			// long as town.inApps.
			for (int i = 0; result.town != null && i < result.town.inApps.Count; ++i)
			{
				ProjectSettingsDbInAppProducts.InAppProduct p = ProjectSettingsDbInAppProducts.inAppProductListCrystals[i];
				models.content.town.InApp ip = result.town.inApps[i];
				p.crystals = ip.crystal;
				p.bonus = ip.bonus;
				p.isHot = ip.isHot;
			}
		}
	}
}
