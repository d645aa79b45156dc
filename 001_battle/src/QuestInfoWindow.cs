/*
 * Fills and fades in a quest details window for one campaign, then starts that campaign's battle
 * on request. Show gathers the level's distinct ground and tower unit ids and passes them, with
 * their grades, to the enemy grid. It then lays out stars and rewards and activates the window,
 * whose OnEnable localizes the caption and description from the stored campaign id. StartBattle
 * either builds a fixed battle locally for two campaign ids or sends a PveStartCommand, loading
 * the scene while the reply is pending.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using models.content.level;
using models.user.battle;
using models.user;
using models.content.building;

[RequireComponent(typeof(UIPanel))]
public class QuestInfoWindow : MonoBehaviour {
	public UILabel questCaption;
	public UILabel questDescription;
	public UISprite questSprite;
	
	public UILabel labelStone;
	public UILabel labelWood;
	public UILabel labelFood;
	public UILabel labelGold;
	public UILabel labelXP;
	
	public UIGrid rewardGrid;
	public QuestInfoEnemyGrid gridEnemy;
	
	public UIButton startButton;
	public Stars stars;
	
	/// <summary>
	/// Show sets this before activating the window, because OnLocalize and StartBattle both read
	/// it.
	/// </summary>
	private int campaignId;
	/// <summary>
	/// Blocks repeated StartBattle calls. Only the failure paths clear it, so after a successful
	/// start it stays set.
	/// </summary>
	private bool isStarting = false;
	
	public void Show(int campaignId, bool showStartButton = true) {
		this.campaignId = campaignId;
		
		startButton.gameObject.SetActive(showStartButton);
		
		// Strips scene-name markers, so a scene named "PvE_Forest_Scene" would give
		// "questinfo_pictureForest".
		questSprite.spriteName = 
		    "questinfo_picture" +
            ProjectSettingsDbScenes.GetNameByCampaign(campaignId)
                .Replace("_Scene", string.Empty)
                .Replace("PvE_", string.Empty)
                .Replace("PVE_", string.Empty);
		
		LevelModel levelInfo = LevelModel.GetById(campaignId);
		
		HashSet<int> groundUnitIds = new HashSet<int>();
		HashSet<int> towerUnitIds = new HashSet<int>();
		Dictionary<int, UnitGrade> individualGrades = new Dictionary<int, UnitGrade>();
		
		// Grades are keyed by unit id, and a duplicate id in the level's grade list makes Add
		// throw.
		foreach (UnitGrade gradeInfo in levelInfo.grades) {
			individualGrades.Add(gradeInfo.id, gradeInfo);
		}
		
		foreach (Unit unitInfo in levelInfo.initUnits) {
			groundUnitIds.Add(unitInfo.id);
		}
		
		foreach (Unit unitInfo in levelInfo.towers) {
			towerUnitIds.Add(unitInfo.id);
		}
		
		// Each sequence frame has up to four nullable unit slots, and every filled one counts as a
		// ground unit.
		foreach (SequenceFrame frame in levelInfo.sequence) {
			if (frame.unit1 != null) {
				groundUnitIds.Add(frame.unit1.Value);
			}
			if (frame.unit2 != null) {
				groundUnitIds.Add(frame.unit2.Value);
			}
			if (frame.unit3 != null) {
				groundUnitIds.Add(frame.unit3.Value);
			}
			if (frame.unit4 != null) {
				groundUnitIds.Add(frame.unit4.Value);
			}
		}
		
		gridEnemy.ClearGrid();
		// Ground units fill the first slots and towers follow. A unit without its own grade gets a
		// new UnitGrade, so AddEnemy's null check does not drop it.
		foreach (int unitId in groundUnitIds) {
			gridEnemy.AddEnemy(unitId, individualGrades.ContainsKey(unitId) ? individualGrades[unitId] : new UnitGrade());
		}
		foreach (int unitId in towerUnitIds) {
			gridEnemy.AddEnemy(unitId, individualGrades.ContainsKey(unitId) ? individualGrades[unitId] : new UnitGrade());
		}
		
		// Moves the grid 50 to the left per enemy, starting from 300, so three enemies put it at x
		// = 150.
		gridEnemy.gameObject.transform.localPosition = new Vector3(300 - 50 * (groundUnitIds.Count + towerUnitIds.Count), 0, 0);
		
		MissionInfo mission = UserModel.Instance.GetMissionInfo(campaignId);
		// Star i is lit when i is below the mission's star count, so 2 stars light the first two.
		for (int i = 0; i < stars.foreground.Length; i++) {
			stars.foreground[i].cachedGameObject.SetActive(i < mission.starsCount);
		}
		
		int stone = mission.stone;
		int wood = mission.wood;
		int food = mission.food;
		int gold = mission.gold;
		int exp = mission.exp;
		
		SetRewards(stone, wood, food, gold, exp);
		
		// Alpha starts at 0 and tweens to 1 over 0.1 s. Activating the window afterwards triggers
		// OnEnable and its localization.
		UIPanel panel = this.GetComponent<UIPanel>();
		panel.alpha = 0;
		TweenAlpha.Begin(this.gameObject, 0.1f, 1f);
		gameObject.SetActive(true);
	}
	
	/// <summary>
	/// Fades out from full alpha over 0.1 s, then deactivates the window from a one-shot handler on
	/// the tween's finish.
	/// </summary>
	public void Hide() {
		GetComponent<UIPanel>().alpha = 1;
		TweenAlpha tween = TweenAlpha.Begin(this.gameObject, 0.1f, 0f);
		EventDelegate.Add(tween.onFinished, delegate {
			Disable();
		}, true);
	}
	public void Disable() {
		gameObject.SetActive(false);
	}
	
	public void StartBattle() {
		if (isStarting) {
            return;
        }

        isStarting = true;

        // Hired units are read into a list once, so the same units go to the request and to the
        // battle setup.
        var skirmishHirerResults = UserModel.Instance.GetHiredUnits().ToList();

        // This campaign id and the next one skip the server. The battle is built locally with
        // three fixed player unit slots, the nexus health from the last grade of building 11 and
        // fixed economics levels, and the scene loads directly.
        if (campaignId == 48)
        {
            int nexusHealth = BuildingModel.GetById(11).grades.Last().nexusHealth.Value;
            var battle = new BattleModel
            {
                playerUnits = new System.Collections.Generic.List<models.user.building.UnitSlot>
                {
                    new models.user.building.UnitSlot(1) { healthGrade = 0, attackGrade = 0, speedGrade = 0 },
                    new models.user.building.UnitSlot(4) { healthGrade = 0, attackGrade = 0, speedGrade = 1 },
                    new models.user.building.UnitSlot(7) { healthGrade = 0, attackGrade = 0, speedGrade = 2 }
                },

                playerNexusHealth = nexusHealth,

                economicsLevel = 24,
                enemyEconomicsLevel = 31,

                levelId = 48
            };

            Rendering.CuteTowers.SetCampaign(48);
            // Each hired unit maps to 0, and a unit repeated in the list would make ToDictionary
            // throw.
            Rendering.CuteTowers.SetBattle(battle, skirmishHirerResults.ToDictionary(x => x, x => 0));
            ProjectSettingsSceneLoader.thisStatic.LoadLevel(ProjectSettingsDbScenes.GetNameByCampaign(48));
            return;
        }

        // Same local setup as above, with level id 49.
        if (campaignId == 49)
        {
            int nexusHealth = BuildingModel.GetById(11).grades.Last().nexusHealth.Value;
            var battle = new BattleModel
            {
                playerUnits = new System.Collections.Generic.List<models.user.building.UnitSlot>
                {
                    new models.user.building.UnitSlot(1) { healthGrade = 0, attackGrade = 0, speedGrade = 0 },
                    new models.user.building.UnitSlot(4) { healthGrade = 0, attackGrade = 0, speedGrade = 1 },
                    new models.user.building.UnitSlot(7) { healthGrade = 0, attackGrade = 0, speedGrade = 2 }
                },

                playerNexusHealth = nexusHealth,

                economicsLevel = 24,
                enemyEconomicsLevel = 31,

                levelId = 49
            };

            Rendering.CuteTowers.SetCampaign(49);
            Rendering.CuteTowers.SetBattle(battle, skirmishHirerResults.ToDictionary(x => x, x => 0));
            ProjectSettingsSceneLoader.thisStatic.LoadLevel(ProjectSettingsDbScenes.GetNameByCampaign(49));
            return;
        }

        // The first callback turns allowSceneActivation off and starts the scene load, so loading
        // overlaps the request. The success callback turns activation back on only after the
        // battle is set.
        PveStartCommand command = new PveStartCommand(campaignId, skirmishHirerResults);
        command.Run(delegate () {
            ProjectSettingsSceneLoader.thisStatic.allowSceneActivation = false;
            ProjectSettingsSceneLoader.thisStatic.LoadLevel(ProjectSettingsDbScenes.GetNameByCampaign(campaignId));
            return true;
        }, delegate (PveStartResult result) {
            // When the local and server content versions differ, this shows an alert, clears the
            // start guard and throws, and activation is left off.
            if (models.user.ContentModel.contentVersion != result.contentVersion) {
                Debug.Log(models.user.ContentModel.contentVersion + " -> " + result.contentVersion);
                string message = "Content versions doesn't match! Tell about it as soon as possible, please!";
                PopupAlertSystem.thisStatic.ShowAlert(message);
                isStarting = false;
                throw new WhyOnEarthException(message);
            }
            Rendering.CuteTowers.SetCampaign(campaignId);
            Rendering.CuteTowers.SetBattle(result.battle, skirmishHirerResults.ToDictionary(x => x, x => 0));
            ProjectSettingsSceneLoader.thisStatic.allowSceneActivation = true;
        }, delegate(RestError error) {
            // Clearing the guard on a request error lets the player press start again.
            isStarting = false;
            error.Show();
            Debug.LogError(JsonFx.Json.JsonWriter.Serialize(error));
        });
    }
	
	#region internal
	private void SetCaption(string caption) {
		questCaption.text = caption;
	}
	private void SetDescription(string description) {
		questDescription.text = description;
	}
	
	/// <summary>
	/// A zero amount of stone, wood, food or gold hides that label, while XP is always shown. Each
	/// label goes after the previous one's printed width plus a fixed gap, or at the previous one's
	/// x when that one is hidden, so hidden labels leave no gap.
	/// </summary>
	private void SetRewards(int stone, int wood, int food, int gold, int exp) {
		labelStone.text = stone.FormatNumber();
		labelWood.text = wood.FormatNumber();
		labelFood.text = food.FormatNumber();
		labelGold.text = gold.FormatNumber();
		labelXP.text = exp.FormatNumber();
		
		labelStone.gameObject.SetActive(stone > 0);
		labelWood.gameObject.SetActive(wood > 0);
		labelFood.gameObject.SetActive(food > 0);
		labelGold.gameObject.SetActive(gold > 0);
		
		labelWood.gameObject.transform.localPosition = new Vector3(
			(labelStone.gameObject.activeSelf ? (labelStone.transform.localPosition.x + labelStone.printedSize.x + 65) : labelStone.transform.localPosition.x),
			labelWood.transform.localPosition.y,
			labelWood.transform.localPosition.z
		);
		labelFood.gameObject.transform.localPosition = new Vector3(
			(labelWood.gameObject.activeSelf ? (labelWood.transform.localPosition.x + labelWood.printedSize.x + 60) : labelWood.transform.localPosition.x),
			labelFood.transform.localPosition.y,
			labelFood.transform.localPosition.z
		);
		labelGold.gameObject.transform.localPosition = new Vector3(
			(labelFood.gameObject.activeSelf ? (labelFood.transform.localPosition.x + labelFood.printedSize.x + 65) : labelFood.transform.localPosition.x),
			labelGold.transform.localPosition.y,
			labelGold.transform.localPosition.z
		);
		labelXP.gameObject.transform.localPosition = new Vector3(
			(labelGold.gameObject.activeSelf ? (labelGold.transform.localPosition.x + labelGold.printedSize.x + 75) : labelGold.transform.localPosition.x),
			labelXP.transform.localPosition.y,
			labelXP.transform.localPosition.z
		);
		
		// The width adds up the visible labels, their gaps and the XP label, and the grid is
		// centred on x = 255, so a width of 200 puts it at 155.
		float grid_width = 0;
		grid_width += labelStone.gameObject.activeSelf ? (labelStone.printedSize.x + 65) : 0;
		grid_width += labelWood.gameObject.activeSelf ? (labelWood.printedSize.x + 60) : 0;
		grid_width += labelFood.gameObject.activeSelf ? (labelFood.printedSize.x + 65) : 0;
		grid_width += labelGold.gameObject.activeSelf ? (labelGold.printedSize.x + 75) : 0;
		grid_width += labelXP.printedSize.x;
		
		rewardGrid.transform.localPosition = new Vector3(255 - grid_width / 2, rewardGrid.transform.localPosition.y, 0);
	}
	#endregion
	
	// Localization
	void OnEnable () {
		OnLocalize();
	}
	
	void OnLocalize(){
		string capt = string.Format("QUEST_CAPTION_{0}", campaignId);
		SetCaption(Localization.Get(capt));
		
		string desc = string.Format("QUEST_DESCRIPTION_{0}", campaignId);
		SetDescription(Localization.Get(desc));
	}
}
