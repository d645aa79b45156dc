using UnityEngine;

/// <summary>
/// The timer bar over a town building (or the town square): the time left, the progress and the
/// unit being upgraded or trained, if any.
/// </summary>
public class UITownBuildingProgressBar : MonoBehaviour
{
	public UISlider slider;
	public UILabel timeLabel;
	public UISprite unitSprite;

	/// <summary>
	/// Shows the unit's portrait; 0 shows none.
	/// </summary>
	public void SetUnit(int unitId)
	{
		unitSprite.gameObject.SetActive(unitId > 0);
		if (unitId > 0)
		{
			unitSprite.spriteName = ProjectSettingsDbUnits.sprites[unitId];
		}
	}
}
