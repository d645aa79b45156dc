/*
 * Fills a fixed set of enemy slots in order, one per AddEnemy call, and shows only the filled
 * ones, laid out by the UIGrid. ClearGrid resets the count, so the next AddEnemy refills from the
 * first slot.
 */
using UnityEngine;
using models.content.level;
using models.content;

[RequireComponent(typeof(UIGrid))]
public class QuestInfoEnemyGrid : MonoBehaviour {
	public QuestInfoEnemy[] enemySlots;
	
	private int enemyCount;
	
	public void ClearGrid() {
		enemyCount = 0;
		RefreshGrid();
	}
	
	public void AddEnemy(int id, UnitGrade grade) {
		if (grade == null) {
			return;
		}
		
		if (enemyCount >= enemySlots.Length) {
			Debug.LogError("Too much enemies, fix it somehow!");
			return;
		}
		
		bool isTower = (UnitType.Tower == UnitModel.idToType[id]);
		
		enemySlots[enemyCount].id = id;
		// The level is 1 plus the grades, and speed counts only for non-towers, so health 2,
		// attack 1 and speed 3 give 7, or 4 for a tower.
		int totalLevel = 1 + grade.healthGrade + grade.attackGrade;
		if(!isTower) {
			totalLevel += grade.speedGrade;
		}
		enemySlots[enemyCount].unitLevelLabel.text = totalLevel.ToString();
		
		if(isTower) {
			enemySlots[enemyCount].unitStats.SetStats(grade.healthGrade, grade.attackGrade);
		}
		else {
			enemySlots[enemyCount].unitStats.SetStats(grade.healthGrade, grade.attackGrade, grade.speedGrade);
		}
		enemySlots[enemyCount].typeSprite.spriteName = ProjectSettingsDbUnits.spritesTypes[id];
		// Refreshes the caption because the slot's id has just changed.
		enemySlots[enemyCount].OnLocalize();
		enemySlots[enemyCount].SetSprite(ProjectSettingsDbUnits.sprites[id]);
		enemyCount ++;
		
		RefreshGrid();
	}
	
	public void RefreshGrid() {
		foreach(QuestInfoEnemy slot in enemySlots) {
			slot.gameObject.SetActive(false);
		}
		
		// Reposition runs only when some slot is shown; with no enemies every slot stays hidden.
		if(enemyCount > 0) {
			for(var i = 0; i < enemyCount; i ++) {
				enemySlots[i].gameObject.SetActive(true);
			}			
			GetComponent<UIGrid>().Reposition();
		}
	}
	
}
