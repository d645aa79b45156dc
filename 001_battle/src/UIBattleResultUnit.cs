/*
 * Fills one unit tile on the result screen. SetId resets the overlay and visibility, then picks
 * the unit and type sprites by id. It shows the level as 1 plus the engine's grade-0 health,
 * damage and speed values, and the count as "x" plus count.
 */
using UnityEngine;

public class UIBattleResultUnit : MonoBehaviour
{
	public UISprite overlaySprite;
	public UISprite unitSprite;
	public UISprite typeSprite;
	public UILabel unitLevelLabel;
	public TweenPosition[] animations;
	public UILabel unitCountLabel;

	private int id;

	private TweenAlpha overlayTween;

	public void SetId(int value, int count)
	{
		id = value;

		overlaySprite.alpha = 0;
		unitSprite.alpha = 1;
		typeSprite.gameObject.SetActive(true);
		unitLevelLabel.gameObject.SetActive(true);
		unitCountLabel.gameObject.SetActive(true);

		unitSprite.spriteName = ProjectSettingsDbUnits.sprites[id];
		typeSprite.spriteName = ProjectSettingsDbUnits.spritesTypes[id];

		int healthSum = Rendering.CuteTowers.thisStatic.battleEngine.GetUnitGradeHealth(id, 0);
		int damageSum = Rendering.CuteTowers.thisStatic.battleEngine.GetUnitGradeDamage(id, 0);
		int movementSum = Rendering.CuteTowers.thisStatic.battleEngine.GetUnitGradeSpeed(id, 0);

		// Example: grade sums of 2, 1 and 0 give "4".
		unitLevelLabel.text = (1 + healthSum + damageSum + movementSum).ToString();
		unitCountLabel.text = string.Format("x{0}", count);
	}
}
