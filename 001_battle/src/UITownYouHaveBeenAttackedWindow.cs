using UnityEngine;

/// <summary>
/// Tells the player, on entering the town, how many times the town was attacked since the defense
/// log was last checked.
/// </summary>
public class UITownYouHaveBeenAttackedWindow : MonoBehaviour
{
	public UILabel attacksLabel;

	public void Show()
	{
		attacksLabel.text = AttackLogChecker.thisStatic.AttackCount.ToString();
		FindObjectOfType<WindowsPanel>().Activate(GetComponent<Window>());
	}
}
