/*
 * Fills and animates the enemy information panel shown while choosing or visiting an enemy.
 * SetEnemyDefense gives every unit and tower slot id 0, fills one slot per type from
 * CuteTowers.battle.enemyUnits, and then writes the enemy's name, level and rating. SetLoot shows
 * only the positive loot amounts and calls RepositionLootGrid, which lines the visible labels up
 * by their printed widths and centres them over a resized background. TweenIn and TweenOut slide
 * the EIlayers objects, and LateUpdate deactivates the panel once neither enemy mode is active.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Linq;
using models.user.building;
using models.content;
using models.content.level;
using Rendering;

public class UIBattleEnemyInfo : MonoBehaviour
{
	public UILabel labelEnemyName;
	public UILabel labelEnemyLevel;
	public UILabel labelEnemyRating;

	public UIGrid lootGrid;
	public UISprite lootBackgroundSprite;
	public UILabel labelGold;
	public UILabel labelStone;
	public UILabel labelWood;
	public UILabel labelXP;
	public UILabel labelRating;

	/// <summary>
	/// Slots by unit type: index 0 is warrior, 1 archer and 2 mage. Towers use 0 for Wrecker, 1 for
	/// Cannon and 2 for Electro prefabs.
	/// </summary>
	public UIBattleUnit[] enemyUnits;
    public UIBattleUnit[] enemyTowers;

	public GameObject[] EIlayers;

	private bool showFirstEnemy = true;

	private bool isTutorial;
	private bool isStarting;

	private int spentNextGold;
	private int spentNextCrystals;
	private int spentStartFood;
	private int spentStartCrystals;
	private int nextEnemyGoldCost;

	public void SetEnemyDefense()
	{
        // Every slot first gets id 0, so only slots matched by a current enemy unit receive a real
        // id below.
        foreach (UIBattleUnit ui in this.enemyUnits)
            ui.SetId(0);

        foreach (UIBattleUnit ui in this.enemyTowers)
            ui.SetId(0);

        // Units are sorted by ascending tier. When several units share a type they write to the
        // same slot, so the highest-tier one is what stays shown.
        var units = CuteTowers.battle.enemyUnits
            .Where(x => UnitModel.idToType[x.id] != UnitType.Tower)
            .OrderBy(x => UnitModel.GetById(x.id).Tier)
            .ToList();

        for (int i = 0; i < units.Count; ++i)
        {
            switch (UnitModel.idToType[units[i].id])
            {
                case UnitType.Warrior:
                    {
                        UIBattleUnit ui = this.enemyUnits[0];
                        ui.SetId(units[i].id, 1);
                        ui.unitStats.SetStats(units[i].healthGrade, units[i].attackGrade, units[i].speedGrade);
                        ui.unitStats.gameObject.SetActive(true);
                        // The displayed level is the sum of the three grades plus one, so grades
                        // 2, 1 and 0 show level 4.
                        ui.unitLevelLabel.text = (units[i].healthGrade + units[i].attackGrade + units[i].speedGrade + 1).ToString();
                        break;
                    }
                case UnitType.Archer:
                    {
                        UIBattleUnit ui = this.enemyUnits[1];
                        ui.SetId(units[i].id, 1);
                        ui.unitStats.SetStats(units[i].healthGrade, units[i].attackGrade, units[i].speedGrade);
                        ui.unitStats.gameObject.SetActive(true);
                        ui.unitLevelLabel.text = (units[i].healthGrade + units[i].attackGrade + units[i].speedGrade + 1).ToString();
                        break;
                    }
                case UnitType.Mage:
                    {
                        UIBattleUnit ui = this.enemyUnits[2];
                        ui.SetId(units[i].id, 1);
                        ui.unitStats.SetStats(units[i].healthGrade, units[i].attackGrade, units[i].speedGrade);
                        ui.unitStats.gameObject.SetActive(true);
                        ui.unitLevelLabel.text = (units[i].healthGrade + units[i].attackGrade + units[i].speedGrade + 1).ToString();
                        break;
                    }
            }
        }

        var towers = CuteTowers.battle.enemyUnits
            .Where(x => UnitModel.idToType[x.id] == UnitType.Tower)
            .OrderBy(x => UnitModel.GetById(x.id).Tier)
            .ToList();

        for (int i = 0; i < towers.Count; ++i)
        {
            int index = -1;

            // These are separate ifs, so a prefab name containing several keywords ends on the
            // last match (Electro over Cannon over Wrecker). A name with none of them leaves index
            // at -1 and the tower is skipped.
            if (ProjectSettingsDbUnits.prefabs[towers[i].id].Contains("Wrecker"))
                index = 0;

            if (ProjectSettingsDbUnits.prefabs[towers[i].id].Contains("Cannon"))
                index = 1;

            if (ProjectSettingsDbUnits.prefabs[towers[i].id].Contains("Electro"))
                index = 2;

            if (0 <= index && index < 3)
            {
                UIBattleUnit ui = this.enemyTowers[index];
                ui.SetId(towers[i].id, 1);
                ui.unitStats.SetStats(towers[i].healthGrade, towers[i].attackGrade);
                ui.unitStats.gameObject.SetActive(true);
                // Towers have no speed grade, so their level is health plus attack plus one.
                ui.unitLevelLabel.text = (towers[i].healthGrade + towers[i].attackGrade + 1).ToString();
            }
            
        }

		SetEnemyNameLevelRating(CuteTowers.battle.enemyName, CuteTowers.battle.enemyLevel.Value, CuteTowers.battle.enemyRating.Value);
    }
	
	public void SetEnemyNameLevelRating(string name, int level, int rating)
	{
		labelEnemyName.text = name;
		labelEnemyLevel.text = level.ToString();
		labelEnemyRating.text = rating.ToString();
	}

	private void RepositionLootGrid()
	{
		// Each label's x is the previous label's x plus that label's printed width plus a fixed
		// gap: 80 after stone, 70 after wood, 95 after gold and 55 after XP. A hidden predecessor
		// adds nothing and passes its own x on. With stone at x 0 and 40 wide, wood lands at 120;
		// with stone hidden, wood sits at 0.
		labelWood.gameObject.transform.localPosition = new Vector3(this.labelStone.gameObject.activeSelf ? labelStone.transform.localPosition.x + labelStone.printedSize.x + 80f : labelStone.transform.localPosition.x, labelWood.transform.localPosition.y, labelWood.transform.localPosition.z);
		labelGold.gameObject.transform.localPosition = new Vector3(this.labelWood.gameObject.activeSelf ? labelWood.transform.localPosition.x + labelWood.printedSize.x + 70f : labelWood.transform.localPosition.x, labelGold.transform.localPosition.y, labelGold.transform.localPosition.z);
		labelXP.gameObject.transform.localPosition = new Vector3(this.labelGold.gameObject.activeSelf ? labelGold.transform.localPosition.x + labelGold.printedSize.x + 95f : labelGold.transform.localPosition.x, labelXP.transform.localPosition.y, labelXP.transform.localPosition.z);
		labelRating.gameObject.transform.localPosition = new Vector3(this.labelXP.gameObject.activeSelf ? labelXP.transform.localPosition.x + labelXP.printedSize.x + 55f : labelXP.transform.localPosition.x, labelRating.transform.localPosition.y, labelRating.transform.localPosition.z);

		var sizeX = 0f;
		sizeX += this.labelStone.gameObject.activeSelf ? labelStone.printedSize.x + 80f : 0f;
		sizeX += this.labelWood.gameObject.activeSelf ? labelWood.printedSize.x + 70f : 0f;
		sizeX += this.labelGold.gameObject.activeSelf ? labelGold.printedSize.x + 95f : 0f;
		sizeX += this.labelXP.gameObject.activeSelf ? labelXP.printedSize.x + 55f : 0f;
		sizeX += this.labelRating.gameObject.activeSelf ? labelRating.printedSize.x  : 0f;

		// The bounds of the grid's widgets are measured relative to the grid, and shifting the
		// grid by minus their centre x centres the row on its parent. The background is made 60
		// wider than the row, so a row 300 wide gets a background 360 wide.
		var grid = NGUIMath.CalculateRelativeWidgetBounds(lootGrid.transform);
		lootGrid.transform.localPosition = new Vector3(-grid.center.x, -1f, 0);
		lootBackgroundSprite.width = (int)(grid.size.x + 60f);
	}
	
	public void SetLoot(int gold, int stone, int wood, int xp, int rating)
	{
		// Each label is shown only for an amount above zero, but its text is set either way.
		// Rating is written without FormatNumber.
		labelStone.gameObject.SetActive(stone > 0);
		labelStone.text = stone.FormatNumber();
		labelWood.gameObject.SetActive(wood > 0);
		labelWood.text = wood.FormatNumber();
		labelGold.gameObject.SetActive(gold > 0);
		labelGold.text = gold.FormatNumber();
		labelXP.gameObject.SetActive(xp > 0);
		labelXP.text = xp.FormatNumber();
		labelRating.gameObject.SetActive(rating > 0);
		labelRating.text = rating + "";
		// Positions depend on printedSize, so layout runs after every text has been set.
		RepositionLootGrid();
	}

	public void TweenIn(EventDelegate.Callback callback)
	{
        float delay = 0f;
        TweenPosition twPosLast = null;
        for (int i = 0; i < this.EIlayers.Count(); ++i)
        {
            // Each layer moves to (0,600) minus its own position and starts 0.3 s after the
            // previous one. With three layers the last starts at 0.6 s and ends at 1.6 s.
            TweenPosition twPos = TweenPosition.Begin(EIlayers[i].gameObject, 1f, new Vector3(0f, 600f) - EIlayers[i].gameObject.transform.localPosition);
            twPos.delay = delay;
            twPos.from = EIlayers[i].gameObject.transform.localPosition;
            twPos.ignoreTimeScale = true;
            twPos.style = UITweener.Style.Once;
            twPos.method = UITweener.Method.EaseIn;
            twPos.onFinished.Clear();
            delay += 0.3f;
            // Only active layers can become twPosLast, so the callback waits for the last visible
            // layer rather than a hidden one.
            if (EIlayers[i].gameObject.activeSelf)
                twPosLast = twPos;
        }
        
        if (null != callback)
            EventDelegate.Add(twPosLast.onFinished, callback.Invoke, true);
    }

    public void TweenOut(EventDelegate.Callback callback)
    {
        TweenPosition twPos = null;
        float delay = 0f;
        // Layers are processed in reverse, but delay stays 0, so all of them start together. twPos
        // ends as the tween of layer 0, which carries the callback.
        for (int i = this.EIlayers.Count() - 1; i >= 0; --i)
        {
            twPos = TweenPosition.Begin(EIlayers[i].gameObject, 0.5f, new Vector3(0f, 600f) - EIlayers[i].gameObject.transform.localPosition);
            twPos.delay = delay;
            twPos.from = EIlayers[i].gameObject.transform.localPosition;
            twPos.ignoreTimeScale = true;
            twPos.style = UITweener.Style.Once;
            twPos.method = UITweener.Method.EaseIn;
            twPos.onFinished.Clear();
        }

        EventDelegate.Add(twPos.onFinished, delegate()
        {
            if (callback != null)
            {
                callback();
            }
        }, true);
    }

	private Dictionary<int, UnitGrade> unitGrades;

	private void Awake()
	{
        this.unitGrades = new Dictionary<int, UnitGrade>();

		// Disabling the UIGrid keeps it from arranging the labels, which RepositionLootGrid
		// positions by hand.
		lootGrid.enabled = false;
	}

	private void OnEnable()
	{
	}

	private void LateUpdate()
	{

		// This is checked every frame while the panel is active: outside enemy visit and enemy
		// choose modes the panel hides itself.
		bool attacking = CuteTowers.IsEnemyVisitMode || CuteTowers.IsEnemyChooseMode;
        if (!attacking)
        {
            gameObject.SetActive(false);
        }
	}
}
