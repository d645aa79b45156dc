/*
 * Shows one enemy slot in a quest info window: its sprite, type, level and stats, with a caption
 * localized from the unit id.
 */
using UnityEngine;

public class QuestInfoEnemy : MonoBehaviour {
	public UISprite enemySprite;
	public UISprite typeSprite;
	public UILabel enemyLabel;
	public UILabel unitLevelLabel;
	public UIUnitStats unitStats;
	[HideInInspector]public int id;
	
	public void SetSprite(string name) {
		enemySprite.spriteName = name;
	}

	public void OnLocalize() {
		string caption = string.Format("UNIT_CAPTION_{0}", id);
		enemyLabel.text = Localization.Get(caption);
	}
	void OnEnable() {
		OnLocalize();
	}
}
