/*
 * Runs the town button that starts a PvP attack. On enable it reads the attack price from the
 * grade of building 1, and it sets tutorial mode when the local PvP win count is zero. A click
 * goes through an optional shield-removal prompt and then a gold check, and a shortfall goes
 * through a purchase prompt first. The battle comes either from the server via FirstEnemyCommand
 * or from a locally built tutorial level. Both paths save the attack time, hand the battle to
 * Rendering.CuteTowers and load the PvP scene.
 */
using UnityEngine;
using System.Linq;
using System.Collections.Generic;
using models.content;
using models.user;
using models.user.building;
using models.user.defense;

public class UITownSiegeButton : MonoBehaviour
{
    public UILabel labelGold;
    public Window nameWindow;
    public PVPEnemyWindow pvpEnemyWindow;

    private int startGoldCost;
    private int spentGold;
    private int spentCrystals;

    private bool isTutorial;

	private float clickTime;

	private void OnEnable()
	{
		models.user.building.BuildingSlot bld = UserModel.Instance.GetBuildingWithId(1);
		models.content.building.BuildingModel btl = models.content.building.BuildingModel.GetById(1);
		
		// Grades are indexed from zero while the user grade starts at 1, so grade 3 reads
		// grades[2].
		models.content.building.Grade grade = btl.grades[bld.grade - 1];

		startGoldCost = (int)grade.pvpChangePrice;
		labelGold.text = startGoldCost.FormatNumber();

		// Read only here, so a win recorded later is seen only after the button is enabled again
		// or RefreshCost is called.
		isTutorial = ProjectSettingsDbAchievements.GetMetric(MetricName.PvpWinCountLocal) == 0;
	}

	/// <summary>
	/// Reads the attack price and the tutorial state again, as enabling the button does.
	/// </summary>
	public void RefreshCost()
	{
		OnEnable();
	}

	private void OnClick()
	{
		// Clicks less than two real seconds after the last accepted click are dropped, ignoring
		// time scale: clicks at 10.0 and 11.5 start only one attempt.
		if (Time.realtimeSinceStartup - clickTime < 2.0f)
			return;

		clickTime = Time.realtimeSinceStartup;

		if(PlayerTownStructure.IsTutorial)
		{
			TryStartPVP();
		}
		else
		{
			// A defense date in the future means an active shield, so the player must agree to
			// destroy it before TryStartPVP runs as the callback; tutorial mode skips this check.
			if (UserModel.Instance.defenseDate > Server.Now)
				PlayerTownStructure.thisStatic.showMeHow.SetDestroyShield(TryStartPVP);
			else
				TryStartPVP();
		}
	}

	private void TryStartPVP()
	{
		int startGoldValue = UserModel.Instance.wallet.gold;
		if (startGoldCost > startGoldValue)
		{
			int needGold = startGoldCost - startGoldValue;
			// This equals the gold the player holds: a cost of 500 with 320 gold gives needGold
			// 180 and spentGold 320.
			spentGold = startGoldCost - needGold;
			spentCrystals = PlayerTownStructure.thisStatic.showMeHow.SetBuyResources(needGold, 0, 0, 0, () =>
			{
				ConvertWindowCallbackStartBattle(needGold);
			});
		}
		else
		{
			spentGold = startGoldCost;
			spentCrystals = 0;

			// The counter animates down before the battle starts; if no enemy is found, StartPVP
			// finishes the animation and redraws the wallet.
			PlayerTownStructure.thisStatic.gold.AnimateByValue(-spentGold, 1.5f);
			if (isTutorial)
			{
				StartBattlePVPTutorial();
			}
			else
			{
				StartPVP();
			}
		}
	}

	private void ConvertWindowCallbackStartBattle(int needGold)
	{
		// A negative result is the crystal shortfall, so the battle does not start and its size is
		// offered for purchase instead.
		int remainCrystals = ProjectSettingsDbResources.GetRemainedCrystalsAfterExchange(needGold, 0, 0, 0);
		
		if(remainCrystals >= 0)
		{
			if (isTutorial)
			{
				StartBattlePVPTutorial();
			}
			else
			{
				StartPVP();
			}
		}
		else
		{
			PlayerTownStructure.thisStatic.showMeHow.SetBuyCrystals(-remainCrystals);
		}
	}

	private void StartPVP()
	{
		ProjectSettingsSceneLoader.thisStatic.Waiting(true);
		// This object stays shown while waiting and is hidden again on the error path.
		ProjectSettingsSceneLoader.thisStatic.gameObjectsToEnable[0].SetActive(true);
		
		service.command.FirstEnemyCommand command = new service.command.FirstEnemyCommand();
		command.Run
		(
			() => true,
			(result) =>
			{
				ProjectSettingsSceneLoader.thisStatic.Waiting(false);
				PlayerTownStructure.thisStatic.ResourceCountUpdate(models.user.UserModel.Instance.wallet);
				
				// pvp time: last attack
				PlayerPrefs.SetString("Pvp time", Server.Now.ToString());
				PlayerPrefs.Save();

				Rendering.CuteTowers.SetPvP(false);
				AttackLogChecker.thisStatic.attackLogList = null;												
				List<int> units = new List<int>(UserModel.Instance.GetHiredUnits());
				// Every hired unit id maps to 0; ToDictionary throws if an id appears twice.
				Rendering.CuteTowers.SetBattle(result.battle, units.ToDictionary(x => x, x => 0));
				ProjectSettingsSceneLoader.thisStatic.LoadLevel(ProjectSettingsDbScenes.GetName(ProjectSettingsDbScenes.Type.Pvp));
			},
			(err) =>
			{
				ProjectSettingsSceneLoader.thisStatic.Waiting(false);
				ProjectSettingsSceneLoader.thisStatic.gameObjectsToEnable[0].SetActive(false);
	
				PlayerTownStructure.thisStatic.showMeHow.text.text = Localization.Get("NO_PVP_ENEMIES_FOUND");
				PlayerTownStructure.thisStatic.showMeHow.SetPlainText
				(
					Tutorial.TooltipMentor.female,
					Tutorial.TooltipMentorPosition.left,
					-120.0f,
					() =>
					{
						// Runs when the tooltip ends and closes the first WindowsPanel found in
						// the scene.
						FindObjectOfType<WindowsPanel>().Close();
					}
				);
				PlayerTownStructure.thisStatic.gold.FinishAnimation();
				PlayerTownStructure.thisStatic.ResourceCountUpdate(models.user.UserModel.Instance.wallet);
			}
		);
	}
		

	private void StartBattlePVPTutorial()
	{		
		// The player's nexus health comes from the first Nexus grade in content, not from the
		// user's own building grade.
		int playerNexusHealth = (int)models.content.building.BuildingModel.GetById((int)ProjectSettingsDbBuildings.Type.Nexus).grades[0].nexusHealth;
		List<UnitSlot> playerUnits = new List<UnitSlot>();
		foreach (int hiredId in UserModel.Instance.GetHiredUnits())
		{
			playerUnits.Add(UserModel.Instance.GetUnitById(hiredId));
		}
			
		models.content.level.LevelModel levelTutorialPVP = models.content.level.LevelModel.GetById(50);
		
		var tutorialDefense = new DefenseModel{waves = new List<Wave>()};
		foreach (var waweTutorialPVP in levelTutorialPVP.sequence)
		{
			int enemyType = (int)waweTutorialPVP.unit1;
			// Each sequence entry becomes a wave of three copies of its unit1 type.
			var newWawe = new Wave {units = new[] {enemyType, enemyType, enemyType}};
			
			tutorialDefense.waves.Add(newWawe);
		}
		
		var towers = new List<DefenseNodeModel>();
		foreach (var unit in levelTutorialPVP.towers)
		{
			var tower = new DefenseNodeModel
			{
				x = unit.x,
				y = unit.y,
				object_id = unit.id,
				object_type = (int)ProjectSettingsDbBuildings.Type.Tower
			};
			towers.Add(tower);
		}
		tutorialDefense.objects = towers.ToArray();

		// Distinct ids are gathered in first-seen order, wave units first and then tower ids, so
		// each defender slot is created once.
		List<int> defIds = new List<int>();
		foreach (Wave wave in tutorialDefense.waves)
		{
			foreach (int unit in wave.units)
			{
				if (!defIds.Contains(unit))
				{
					defIds.Add(unit);
				}
			}
		}
		
		foreach (DefenseNodeModel node in tutorialDefense.objects)
		{
			if (node.object_type == (int) ProjectSettingsDbBuildings.Type.Tower)
			{
				int lvl = node.object_id;
				if (!defIds.Contains(lvl))
				{
					defIds.Add(lvl);
				}
			}
		}
		var defendersUnits = new List<UnitSlot>();
		foreach (var defId in defIds)
		{
			var defender = new UnitSlot(defId);
			defendersUnits.Add(defender);
		}
		var defencer = models.content.building.BuildingModel.GetById((int)ProjectSettingsDbBuildings.Type.Nexus);
		var enemyNexus = defencer.grades[0];
		
		models.user.battle.BattleModel battle = new models.user.battle.BattleModel
		{
			playerUnits = playerUnits,
			playerNexusHealth = playerNexusHealth,
			//Economic LVL.		
			economicsLevel = UserModel.Instance.progress.level,              
			rewardExp = levelTutorialPVP.expReward,
			loseRating = -10,   // increment of local in case of defeat
			rewardRating = 10,  // increment of local in case of victory   
			// opponents
			enemyLevel = 2,
			enemyRating = 10,
			enemyName = Localization.Get("TUTORIAL_PVP_ENEMY_NAME"),
			// wave
			enemyDefense = tutorialDefense,
			// units drop
			enemyUnits = defendersUnits,
			enemyNexusHealth = enemyNexus.nexusHealth,                 
			enemyWavesDelay = enemyNexus.wavesDelay,             
			// box drop
			enemyWalletGold  = levelTutorialPVP.goldReward,
			enemyWalletWood  = levelTutorialPVP.woodReward,
			enemyWalletStone  = levelTutorialPVP.stoneReward,
			enemyCollectGold = 0,
			enemyCollectWood = 0, 
			enemyCollectStone = 0,
			isTutorial  = true			
		};
		
		// Calculate opponent's economic level
		List<int> levelForGradeList = new List<int>(models.content.EconomicsModel.Instance.levelForGrade);
		// Reversing lets the scan stop at the highest threshold not above enemyLevel. With
		// thresholds [1,3,6] and enemyLevel 2, the reversed list [6,3,1] matches at i=2, giving
		// 3-2=1. If none match, enemyEconomicsLevel is left unset.
		levelForGradeList.Reverse();
		int count = levelForGradeList.Count;
		for(int i = 0; i < count; ++i)
		{
			var levelForCalc = levelForGradeList[i];
			if (battle.enemyLevel != null && (int) battle.enemyLevel >= levelForCalc)
			{
				battle.enemyEconomicsLevel = (count - i);            
				break;
			}
		}
		
		// pvp time: last attack
		PlayerPrefs.SetString("Pvp time", Server.Now.ToString());
		PlayerPrefs.Save();

		// The tutorial path calls SetTutorialPVP where the server path calls SetPvP(false) and
		// clears the attack log.
		Rendering.CuteTowers.SetTutorialPVP();
		List<int> units = new List<int>(UserModel.Instance.GetHiredUnits());
		Rendering.CuteTowers.SetBattle(battle, units.ToDictionary(x => x, x => 0));
		ProjectSettingsSceneLoader.thisStatic.LoadLevel(ProjectSettingsDbScenes.GetName(ProjectSettingsDbScenes.Type.Pvp));
	}
}
