using UnityEngine;
using models.user;

/// <summary>
/// Opens the level-up window once the user model reports a new level. Switched off while an
/// upgrade is being finished, so the window waits for the end of that animation.
/// </summary>
public class LevelUpChecker : MonoBehaviour
{
	void Update()
	{
		UserModel user = UserModel.Instance;
		if (user == null || !user.newLevel || PlayerTownStructure.thisStatic == null)
		{
			return;
		}
		user.newLevel = false;
		PlayerTownStructure.thisStatic.levelUpWindow.Show();
	}
}
