/*
 * Plays the next stored replay in place of the current battle. A click watches the last entry of
 * CuteTowers.replayArray. The first callback hides and disables the battle before loading; the
 * second tears down the old battle, resets scene leftovers, records a log entry, removes the
 * watched id from the array and starts the new battle. Each click shortens the array until it is
 * empty, after which clicks do nothing.
 */
using UnityEngine;

using battle;
using battle.Common;
using models.user;
using models.user.battle;

using Rendering;
using Rendering.Systems;


public class NextReplayButton : MonoBehaviour
{
	private void OnClick()
	{
		var battle = CuteTowers.thisStatic;

		if (CuteTowers.replayArray == null || CuteTowers.replayArray.Length == 0)
			return;
		
		var new_run = new BattleWatchCommand(CuteTowers.replayArray[CuteTowers.replayArray.Length-1].battleId);

		new_run.Run(() =>
		{
			battle.auto_start = false;
			battle.enabled = false;
			battle.gameObject.SetActive(false);

			return true;
		}, (BattleWatchResult result) =>
		{
			battle.Deinit();

			// restore enemy gates
			{
				var environmentSettings = GameObject.FindObjectOfType<EnvironmentSettings>();
				if (null != environmentSettings)
				{
					if (environmentSettings.enemyGatesDisable != null)
						foreach (var obj in environmentSettings.enemyGatesDisable)
							obj.SetActive(true);

					if (null != environmentSettings.enemyGates)
					{
						var enemy_gates_animator = environmentSettings.enemyGates.GetComponent<Animator>();
						if (null != enemy_gates_animator)
						{
							var open_hash = Animator.StringToHash("Open");
							enemy_gates_animator.SetInteger(open_hash, 0);
						}
					}
				}
			}

			//restore unit health bars
			{

				foreach (var unitSettingsEffect in FindObjectsOfType<UnitSettingsEffects>())
					if (null == unitSettingsEffect.transform.parent)
						Destroy(unitSettingsEffect.gameObject);
			}

			// delete broken enemy gates
			{
				// The object is matched by its clone name, so only the first object with that name
				// is removed.
				var obj = GameObject.Find("PvP_gates_broken(Clone)"); // HARDCODE!
				if (obj != null)
					Destroy(obj);
			}

            CuteTowers.SetReplay(CuteTowers.isReplayDefense);
			// Must run before the array is replaced below, because it reads the last entry.
			CuteTowers.replayDefenceLog = CreateDefenseLogEntry();
			if(CuteTowers.replayArray != null)
            Debug.Log("replay array :"+CuteTowers.replayArray.Length);
			// Filters by battleId, so every entry with the watched id is dropped.
			CuteTowers.replayArray = GetNextReplays(CuteTowers.replayArray[CuteTowers.replayArray.Length-1].battleId);
			CuteTowers.SetBattle(result.battleModel);

			// Reactivated before Init, reversing the first callback.
			battle.gameObject.SetActive(true);
			battle.enabled = true;
			battle.Init();

			battle.uiBattlePlayer.battlePanel.SetActive(true);
			battle.uiBattlePlayer.hudPanel.SetActive(true);

			var battleMusic = AudioSingleton.instance.LoadMusicByLevel(Application.loadedLevel);
			AudioSingleton.instance.PlayMusic(battleMusic, true);
		});
	}

	private UITownDefenseLogWindow.DefenseLogEntry CreateDefenseLogEntry()
	{
		var entry = new UITownDefenseLogWindow.DefenseLogEntry();
		entry.log = CuteTowers.replayArray[CuteTowers.replayArray.Length - 1];
		// Counts as a win unless starsCount is exactly 0: null and 2 both give true, while 0 gives
		// false.
		entry.isWin = entry.log.starsCount != 0 || !entry.log.starsCount.HasValue;
		entry.isDefense = CuteTowers.isReplayDefense;
		
		return entry;
	}

	private models.user.DefenseLogModel[] GetNextReplays(string exceptBattleId)
	{
		System.Collections.Generic.List<models.user.DefenseLogModel> defenseList = new System.Collections.Generic.List<models.user.DefenseLogModel>();
		foreach (var obj in CuteTowers.replayArray)
		{
			if (obj.battleId != exceptBattleId)
			{
				defenseList.Add(obj);
			}
		}
		return defenseList.ToArray();
	}

}
