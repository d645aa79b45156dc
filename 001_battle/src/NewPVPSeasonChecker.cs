/*
 * Watches for the end of a PvP season and queues a SeasonEnd GUI event after filling in position,
 * crystal reward and new league. LateUpdate polls with a growing interval, and CheckNewSeason
 * either uses values already known locally or asks the server through SeasonEndCommand, with
 * commandInProgress keeping it to one request at a time. RefreshLastSeasonEndTime must run before
 * polling, because lastCheckTime stays 0 until it does.
 */
using DevToDev;
using UnityEngine;
using System;
using models.user;
using models.user.battle;

public class NewPVPSeasonChecker : MonoBehaviour 
{	
	public static NewPVPSeasonChecker thisStatic;

	[HideInInspector]
	public int position;
	[HideInInspector]
	public int crystalReward;
	[HideInInspector]
	public int newLeague;
	[HideInInspector]
	public bool seasonChecked;

	float checkInterval;
	float lastCheckTime;
	long lastSeasonEndTime;
	bool commandInProgress;
	bool isOldPlayerTutorial;

	public void RefreshLastSeasonEndTime()
	{
		isOldPlayerTutorial = UserModel.Instance.version < 300; 
		try 
		{
			// A missing or unparsable stored value counts as 0, which LateUpdate treats as a first
			// run.
			lastSeasonEndTime = Convert.ToInt64(PlayerPrefs.GetString("lastSeasonEndTime", "0"));
		}
		catch
		{
			lastSeasonEndTime = 0;
		}

		// During the tutorial the current season counts as already seen, so no season end is
		// reported.
		if (PlayerTownStructure.IsTutorial)
		{
			lastSeasonEndTime = UserModel.Instance.seasonEndTime;
		}

		if (isOldPlayerTutorial)
		{
			PlayerPrefs.SetString("lastSeasonEndTime", "0");
			PlayerPrefs.Save();
		}

		lastCheckTime = Time.realtimeSinceStartup;
	}
	
	void CheckNewSeason()
	{
		if (lastSeasonEndTime < UserModel.Instance.seasonEndTime)
		{
			position = ProjectSettingsUser.pvpSeasonPosition;
			crystalReward = ProjectSettingsUser.pvpSeasonCrystalReward;
			newLeague = UserModel.Instance.League;
			lastSeasonEndTime = UserModel.Instance.seasonEndTime;

			PlayerTownStructure.thisStatic.AddGUIEvent(GUIEvent.SeasonEnd);
		}
		else
		{
			commandInProgress = true;

			int crystalsBeforeSeasonEnd = UserModel.Instance.wallet.crystal;

			SeasonEndCommand seasonEndCommand = new SeasonEndCommand();
			seasonEndCommand.Run
			(
				() =>
				{
					if (PlayerTownStructure.IsTutorial)
					{
						lastSeasonEndTime = UserModel.Instance.seasonEndTime;
						lastCheckTime = Time.realtimeSinceStartup;
						commandInProgress = false;
						return false;
					}

					return true;
				},
				
				(result) =>
				{
					// Animates the crystal gain against the balance captured before the request,
					// e.g. 120 before and a total of 170 animates +50.
					PlayerTownStructure.thisStatic.crystals.AnimateByValue(result.crystalTotal - crystalsBeforeSeasonEnd, 1.5f);
					PlayerTownStructure.thisStatic.experience.UpdateHUD();
					PlayerTownStructure.thisStatic.ResourceCountUpdate(UserModel.Instance.wallet);

					lastSeasonEndTime = UserModel.Instance.seasonEndTime;

					position = result.position;
					crystalReward = result.crystal;					
					newLeague = result.league;

					PlayerTownStructure.thisStatic.AddGUIEvent(GUIEvent.SeasonEnd);

					lastCheckTime = Time.realtimeSinceStartup;
					commandInProgress = false;

					if (! PlayerTownStructure.IsTutorial && ! UserModel.Instance.tester && (result.crystal - UserModel.Instance.wallet.crystal > 0))
					{
						DevToDevSDK.CurrencyAccrual(result.crystal - crystalsBeforeSeasonEnd, "crystals", AccrualType.QUEST_REWARD);
					}
				},

				(error) =>
				{
					// Clearing the busy flag and restarting the timer lets LateUpdate retry after
					// the next interval.
					lastCheckTime = Time.realtimeSinceStartup;
					commandInProgress = false;
				}
			);
		}
	}
	
	void Awake() 
	{
		thisStatic = this;
		RefreshLastSeasonEndTime();
	}
	
	void LateUpdate()
	{
		if (isOldPlayerTutorial)
		{
			return;
		}

		if (lastCheckTime == 0)
		{
			return;
		}
		
		if (commandInProgress)
		{
			return;
		}

		UserModel um = UserModel.Instance;
		if (0 == um.seasonEndTime)
		{
			// No seasons at the moment
			return;
		}

		seasonChecked = true;

		// Nothing to do while the known end time is current and the season has not yet ended on
		// server time.
		if (um.seasonEndTime <= lastSeasonEndTime && Server.Now < um.seasonEndTime)
		{
			return;
		}

		if (Time.realtimeSinceStartup - lastCheckTime < checkInterval)
		{
			return;
		}

		// A zero end time means no season was ever recorded, so the current one is adopted and
		// TutorialEnd is queued instead of a season end.
		if (lastSeasonEndTime == 0)
		{
			lastSeasonEndTime = UserModel.Instance.seasonEndTime;
			PlayerTownStructure.thisStatic.AddGUIEvent(GUIEvent.TutorialEnd);
		}
		else if (lastSeasonEndTime > 0)
		{
			// checkInterval starts at 0, so the first check is immediate; each later check waits 5
			// seconds longer than the last, up to 30 (5, 10, ... 30).
			checkInterval = Math.Min(30, checkInterval + 5);
			CheckNewSeason();
		}
	}
}
