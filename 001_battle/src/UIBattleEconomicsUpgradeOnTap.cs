/*
 * On an NGUI click it only logs a message and upgrades nothing.
 */
using UnityEngine;

public class UIBattleEconomicsUpgradeOnTap : MonoBehaviour
{
	private void OnClick()
	{
		Debug.Log("Upgrade economics in battle is obsolete.");
	}
}
