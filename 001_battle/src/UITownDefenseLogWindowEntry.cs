/*
 * Fills one row of the battle log window with the enemy's name, level, rating, up to three unit
 * slots and four spell slots, the outcome, stars, damage percent, loot and an "ago" time.
 * defenceLog and window are not serialized and must be assigned before SetResult, OnClick, Replay
 * or Revenge run, since all of them read these fields. SetResult stores isWin and isDefense, and
 * later calls depend on them: they pick the result colour, which log list Replay queues next, and
 * whether revenge is offered. The replay and revenge buttons send server commands; on success they
 * hand the battle to CuteTowers and load the PvP scene.
 */
using Rendering;
using models.user;
using models.user.building;
using JsonFx.Json;
using models.user.spell;
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Linq;

public class UITownDefenseLogWindowEntry : MonoBehaviour
{
	public UILabel labelEnemyName;
	public UILabel labelEnemyLevel;
	public UILabel labelEnemyRating;
	public UITownDefenseLogWindowEntryUnit[] enemyUnits;
	public UITownDefenseLogWindowEntrySpell[] enemySpells;
	public UIGrid unitsAndSpells;
	public UILabel labelResult;
	public UILabel labelResultRating;
	public UILabel labelGold;
	public UILabel labelStone;
	public UILabel labelWood;
	public UILabel labelTime;
	public UIGrid resourceGrid;
	
	public UIGrid replayAndRevengeGrid; 
	public UIButton replayButton;
	public UIButton revengeButton;
	
	public UISprite playerInfoSprite;
	public UISprite[] stars;
	public UILabel progressPercentLabel;
	[System.NonSerialized]
	public UITownDefenseLogWindow.DefenseLogEntry defenceLog;
	public static Color colorRed = new Color(157f/255f,0,0);
	public static Color colorGreen = new Color(84f/255,111f/255,19f/255);
	[System.NonSerialized]
	public UITownDefenseLogWindow window;
	
	private bool isWin = false;
	private bool isDefense = false;
	
	/// <summary>
	/// Unit lengths in seconds, largest first: week, day, hour, minute and second. The localization
	/// key for each unit sits at the same index in symbols.
	/// </summary>
	private static int[] durations = new int[] { 604800, 86400, 3600, 60, 1 };
	private static string[] symbols = new string[] { "WEEKS_SHORT", "DAYS_SHORT", "HOURS_SHORT", "MINUTES_SHORT", "SECONDS_SHORT" };
	
	private UIRoot uiRoot;
	private UISprite backgroundSprite;

	public void SetEnemy (string enemyName, int enemyLevel, int enemyRating, 
		List<UnitSlot> units, List<SpellSlotModel> spells)
	{
		labelEnemyName.text = enemyName;
		labelEnemyLevel.text = enemyLevel.ToString();
		labelEnemyRating.text = enemyRating.ToString();
		// emptyUnits stays true only when every unit has count 0, which includes an empty list.
		bool emptyUnits = true;
		foreach(var unit in units) {
			emptyUnits = emptyUnits && (unit.count == 0);
		}
		
		// There are three unit widgets, so units past the third are ignored. Zero-count slots are
		// hidden unless all slots are empty; in that case they are still shown, so the row is not
		// left blank.
		for (int i = 0; i < 3; i++) {
			if (i < units.Count) {
				if (units[i].count == 0 && !emptyUnits) {
					enemyUnits[i].gameObject.SetActive(false);
				} else {
					enemyUnits[i].SetUnit(units[i]);
				}
			} else {
				enemyUnits[i].gameObject.SetActive(false);
			}
		}
		
		// There are four spell widgets; passing null hides the unused ones.
		for (int i = 0; i < 4; i++) {
			if (i < spells.Count) {
				enemySpells[i].SetSpell(spells[i]);
			} else {
				enemySpells[i].SetSpell(null);
			}
		}
		
		// The grid is repositioned after children are toggled, so hidden slots leave no gaps.
		unitsAndSpells.repositionNow = true;
		unitsAndSpells.Reposition();
	}
	
	/// <summary>
	/// For a defense entry the shown outcome is inverted: isWin true with defense true shows LOST
	/// in red. Revenge is offered only in that case. The loot grid is shown whenever isWin is true.
	/// </summary>
	public void SetResult (bool isWin, int resultRating, bool defense, int starsCount, int damagePercent)
	{
		this.isWin = isWin;
		this.isDefense = defense;
		var svers = ContentModel.replayVersion;
		// Replay is offered only when the log's content version equals the current replay version.
		replayButton.gameObject.SetActive(defenceLog.log.contentVersion == svers);
		
		revengeButton.gameObject.SetActive(isDefense && isWin && defenceLog.log.canRevenge);
		replayAndRevengeGrid.Reposition();
	
		resourceGrid.gameObject.SetActive(isWin);
		labelResult.text = (isDefense ? !isWin : isWin)  ? "BATTLE_LOG_WON" : "BATTLE_LOG_LOST";
		labelResult.color = (isDefense ? !isWin : isWin) ? colorGreen : colorRed;
		// Only positive ratings get a "+" sign. For example, 15 gives "+15" in green, 0 gives "0"
		// in green and -8 gives "-8" in red.
		labelResultRating.text = (resultRating > 0 ? "+" : string.Empty) + resultRating.ToString();
		labelResultRating.color = resultRating >= 0 ? colorGreen : colorRed;
		for (int i = 0; i < 3; i++) {
			stars[i].gameObject.SetActive(i < starsCount);
		}
		progressPercentLabel.text = string.Format("{0}%", damagePercent);
		// labelResult holds a localization key at this point, and OnLocalize replaces it with the
		// translated text.
		OnLocalize();
	}
	
	/// <summary>
	/// Both times are in milliseconds and are divided by 1000 to get seconds. A future attack time
	/// is only logged; the negative difference is then raised to 5 seconds by SecondsToStringTime.
	/// </summary>
	public void SetTime (long attackTime)
	{
		var currentTime = Server.Now;
		if (currentTime <= attackTime) {
			Debug.LogWarning("Current time is: " + currentTime + ". Attack time is: " + attackTime);
		}
		int timeDiff = (int) ((currentTime - attackTime) / 1000);
		labelTime.text = SecondsToStringTime(timeDiff);
	}
	
	public void SetResources (int gold, int stone, int wood)
	{
		labelGold.text = gold.ToString();
		labelStone.text = stone.ToString();
		labelWood.text = wood.ToString();
	}

	/// <summary>
	/// Produces at most two nonzero units, largest first, and drops the rest without rounding. Any
	/// input below 5 seconds shows as 5 seconds. For example, 86430 gives 1 day, then 0 hours and 0
	/// minutes are skipped, then 30 seconds, so the result is "1 day 30 seconds" in short localized
	/// form, followed by the localized "AGO".
	/// </summary>
	private string SecondsToStringTime (int seconds)
	{
		int timeRemained = Mathf.Max(seconds, 5);
		string res = string.Empty;
		for (int i = 0, p = 0; i < UITownDefenseLogWindowEntry.durations.Length && p<2; i++) {
			int duration = UITownDefenseLogWindowEntry.durations[i];
			int value = timeRemained/duration;
			if (value == 0 && p==0)
				continue;
			if(value==0)
				continue;
			var numberString = value.ToString();
			res += numberString + Localization.Get(symbols[i]) + (value > 0 ? " " : string.Empty);
			timeRemained -= value * duration;
			p+=1;
		}
		return res + Localization.Get("AGO");
	}

	void OnEnable ()
	{
		OnLocalize();
	}

	/// <summary>
	/// Treats whatever the label currently shows as the lookup key; it also runs each time the row
	/// is enabled.
	/// </summary>
	void OnLocalize ()
	{
		labelResult.text = Localization.Get(labelResult.text);
	}
	
	void Awake () 
	{
		backgroundSprite = GetComponent<UISprite>();
		// Set replaces any handlers already on the buttons, so each button runs only this entry's
		// action.
		EventDelegate.Set(replayButton.onClick, Replay);
		EventDelegate.Set(revengeButton.onClick, Revenge);
		if (uiRoot == null) {
			uiRoot =  FindObjectOfType<UIRoot>();
		}
	}

    void OnClick()
    {
        // Opens the player menu anchored to this row's background, inside the window's scroll
        // panel.
        PopUps.instance.playerMenu.Show(uiRoot, window.entryScrollView.panel, backgroundSprite, labelEnemyName.text, defenceLog.log.bot);
    }

    /// <summary>
    /// Shows the waiting indicator and the first object in gameObjectsToEnable while the battle is
    /// fetched. Success sets up replay mode, queues the later logs and loads the PvP scene; an
    /// error undoes both indicators and shows the error.
    /// </summary>
    void Replay ()
	{
		ProjectSettingsSceneLoader.thisStatic.Waiting();
		ProjectSettingsSceneLoader.thisStatic.gameObjectsToEnable[0].SetActive(true);

		var battleWatchCommand = new BattleWatchCommand(defenceLog.log.battleId);
		battleWatchCommand.Run(null, result => {
			ProjectSettingsSceneLoader.thisStatic.Waiting(false);
			CuteTowers.SetReplay(isDefense);
			CuteTowers.replayDefenceLog = defenceLog;
			CuteTowers.replayArray = GetNextReplays(defenceLog.log.date);
			CuteTowers.SetBattle(result.battleModel, null);
			ProjectSettingsSceneLoader.thisStatic.LoadLevel(ProjectSettingsDbScenes.GetName(ProjectSettingsDbScenes.Type.Pvp));
		}, error => {
			ProjectSettingsSceneLoader.thisStatic.Waiting(false);
			ProjectSettingsSceneLoader.thisStatic.gameObjectsToEnable[0].SetActive(false);
			error.Show();
		});
	}
	
	/// <summary>
	/// Uses the defense list or the attack list depending on isDefense. It returns, in list order,
	/// the entries dated strictly after the given date; the result is empty if there are none.
	/// </summary>
	private models.user.DefenseLogModel[] GetNextReplays(long date)
	{
		List<models.user.DefenseLogModel> result = new List<DefenseLogModel>();
		List<DefenseLogModel> logList;
		if (isDefense) {
			logList = AttackLogChecker.thisStatic.defenseLogList;
		} else {
			logList = AttackLogChecker.thisStatic.attackLogList;
		}
		foreach (var defenseLogModel in logList) {
			if (defenseLogModel.date > date) {
				result.Add(defenseLogModel);
			}
		}
		return result.ToArray();
	}
	
	void Revenge ()
	{
		var windowsPanel = FindObjectOfType<WindowsPanel>();
		// With no hired units, the windows close and the no-units tutorial coroutine runs, and no
		// revenge is attempted.
		if (models.user.UserModel.Instance.GetHiredUnits().Count == 0) {
			windowsPanel.Close(() => {
				CoroutineHandler.StartCoroutine_Static(DbShowMeHow.NoUnitsForBattle(false));
			});
			return;
		}

		// While the player's own shield is active, the revenge request is sent only after the
		// destroy-shield prompt calls back.
		if (models.user.UserModel.Instance.defenseDate > Server.Now) {
			PlayerTownStructure.thisStatic.showMeHow.SetDestroyShield(() => {
				TryRevenge(defenceLog.log._id);	
			});
			return;
		}
		
		TryRevenge(defenceLog.log._id);
	}
	
	/// <summary>
	/// Three outcomes are possible. If the opponent is online, a notice is shown. If the opponent
	/// has a shield, the remaining shield time is shown. Otherwise the battle starts, and this
	/// entry loses its revenge option.
	/// </summary>
	void TryRevenge (string defense_id)
	{
		ProjectSettingsSceneLoader.thisStatic.Waiting();
		ProjectSettingsSceneLoader.thisStatic.gameObjectsToEnable[0].SetActive(true);
		
		var revengeCommand = new BattleRevengeCommand(defense_id);
		revengeCommand.Run(null, (result) => {
			ProjectSettingsSceneLoader.thisStatic.Waiting(false);
			if (result.isActive) {
				PlayerTownStructure.thisStatic.showMeHow.text.text = Localization.Get("REVENGE_PLAYER_IS_IN_GAME");
				PlayerTownStructure.thisStatic.showMeHow.SetPlainText(Tutorial.TooltipMentor.male, Tutorial.TooltipMentorPosition.left, -120);
				ProjectSettingsSceneLoader.thisStatic.gameObjectsToEnable[0].SetActive(false);
				
				var windowsPanel = FindObjectOfType<WindowsPanel>();
				windowsPanel.Back();
				
				return;
			}
			if(result.defenseDate != null) {
				ProjectSettingsSceneLoader.thisStatic.gameObjectsToEnable[0].SetActive(false);
				
				// The difference is in milliseconds, so 90000 ms until the shield ends becomes 90
				// seconds.
				int seconds = (int)((long)(result.defenseDate - Server.Now)/1000);
				string time = UnityExtensions.SecondsToDaysHoursMinutesSeconds(seconds);
				string txt = Localization.Get("REVENGE_PLAYER_HAS_SHIELD");
				PlayerTownStructure.thisStatic.showMeHow.text.text = txt.Replace("{TIME}",time);
				PlayerTownStructure.thisStatic.showMeHow.SetPlainText(Tutorial.TooltipMentor.male, Tutorial.TooltipMentorPosition.left, -120);
				
				var windowsPanel = FindObjectOfType<WindowsPanel>();
				windowsPanel.Back();
				
				return;
			}
			
			PlayerTownStructure.thisStatic.ResourceCountUpdate(UserModel.Instance.wallet);
			
			long date = Server.Now;
			// The start time of this PvP battle is stored as milliseconds text under "Pvp time".
			PlayerPrefs.SetString("Pvp time", date.ToString());
			PlayerPrefs.Save();
			
			AttackLogChecker.thisStatic.attackLogList = null;

			this.revengeButton.gameObject.SetActive(false);
			this.defenceLog.log.canRevenge = false;
			
			CuteTowers.SetPvP(true);
			
			var revengeList = new List<int>(UserModel.Instance.GetHiredUnits());

			// Every hired unit id is mapped to 0 in the dictionary passed with the battle.
			CuteTowers.SetBattle(result.battle, revengeList.ToDictionary(x => x, x => 0));

			ProjectSettingsSceneLoader.thisStatic.LoadLevel(ProjectSettingsDbScenes.GetName(ProjectSettingsDbScenes.Type.Pvp)); 

		}, error => {
			ProjectSettingsSceneLoader.thisStatic.Waiting(false);
			ProjectSettingsSceneLoader.thisStatic.gameObjectsToEnable[0].SetActive(false);
			
			// The error is only logged, and the gold animation and resource counters are brought
			// back in line with the wallet.
			Debug.Log(JsonWriter.Serialize(error));
			PlayerTownStructure.thisStatic.gold.FinishAnimation();
			PlayerTownStructure.thisStatic.ResourceCountUpdate(UserModel.Instance.wallet);
		});
	}
}
