using UnityEngine;

/// <summary>
/// The stat levels of a unit (health, attack, speed) or a tower (no speed), each shown as grade
/// plus one.
/// </summary>
public class UIUnitStats : MonoBehaviour
{
	public UILabel healthLabel;
	public UILabel attackLabel;
	public UILabel speedLabel;

	public void SetStats(int healthGrade, int attackGrade)
	{
		healthLabel.text = (healthGrade + 1).ToString();
		attackLabel.text = (attackGrade + 1).ToString();
		speedLabel.gameObject.SetActive(false);
	}

	public void SetStats(int healthGrade, int attackGrade, int speedGrade)
	{
		SetStats(healthGrade, attackGrade);
		speedLabel.text = (speedGrade + 1).ToString();
		speedLabel.gameObject.SetActive(true);
	}

	/// <summary>
	/// A disabled unit's stats are drawn half transparent.
	/// </summary>
	public void SetEnabled(bool isEnabled)
	{
		foreach (UIWidget widget in GetComponentsInChildren<UIWidget>(true))
		{
			widget.alpha = isEnabled ? 1f : 0.5f;
		}
	}
}
