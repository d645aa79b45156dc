/*
 * Holds the widgets of one row in the upgrades summary window; SetNewUpgradeCount writes the count
 * and shows the badge only when it is above zero.
 */
using UnityEngine;

public class AvailableUpgradesWindowEntry : MonoBehaviour
{
	public UILabel labelCaption;

	public UILabel labelDescription;

	public UILabel labelFinishUpgradeCrystalCost;

	public UILabel newUpgradesBadgeLabel;

	public UIButton buttonUpgrade;

	public UIButton buttonFinishUpgrade;

	public UISprite sprite;

	public UISprite newUpgradesBadgeSprite;

	public void SetNewUpgradeCount(int value)
	{
		newUpgradesBadgeLabel.text = value.ToString();
		newUpgradesBadgeSprite.gameObject.SetActive(value > 0);
	}
}
