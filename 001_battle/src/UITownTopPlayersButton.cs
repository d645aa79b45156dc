/*
 * Opens the top players list when clicked, but only while the town scene is loaded.
 */
using UnityEngine;

public class UITownTopPlayersButton : MonoBehaviour
{
    public UISprite 	badgeSprite;

	#region EVENT CALLBACKS
	void OnClick()
	{
		if (Application.loadedLevel == (int)ProjectConsts.Scenes.Town)
		{
			PlayerTownStructure.thisStatic.topPlayers.Show();
		}
	}
	#endregion
}
