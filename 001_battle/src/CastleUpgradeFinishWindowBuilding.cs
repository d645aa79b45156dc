using UnityEngine;

/// <summary>
/// One building the new castle grade unlocks: its picture, name and the grade it can reach.
/// </summary>
public class CastleUpgradeFinishWindowBuilding : MonoBehaviour
{
	public UITexture buildingTexture;
	public UILabel nameLabel;
	public UILabel gradeLabel;

	public void Set(int buildingId, int buildingGrade, Texture2D texture)
	{
		buildingTexture.mainTexture = texture;
		nameLabel.text = Localization.Get(string.Format("BUILDING_CAPTION_{0}", ProjectSettingsDbBuildings.GetTypeString(buildingId).ToUpper()));
		gradeLabel.text = buildingGrade.ToString();
	}
}
