/*
 * After linking a Twitter account, fills the name field with the stored screen name if the player
 * has typed nothing, then refreshes the social buttons.
 */
using UnityEngine;

public class LinkTwitterGetNameOnTap : MonoBehaviour
{
	void OnClick()
	{
		if (OfflineTutorial.enabled)
		{
			// Offline tutorial sessions authenticate first, and a failed auth does nothing.
			AuthCommand authCommand = new AuthCommand(Server.userSessionToken);
			authCommand.Run
			(
				null,
				(result) =>
				{
					RunCommandLink();
				},
				(error) =>
				{
				}
			);
		}
		else
		{
			RunCommandLink();
		}
	}

	void RunCommandLink()
	{
		TwitterManager.Link
		(
			() => 
			{
				DbConversion.Send(DbConversionStep.Step_11_Name_WindowTwitter);
				if (PlayerTownStructure.thisStatic.nameChooseWindow.inputLabel.text == string.Empty)
				{
					PlayerTownStructure.thisStatic.nameChooseWindow.inputLabel.text = PlayerPrefs.GetString("twitter_screenname");
				}
				PlayerTownStructure.thisStatic.nameChooseWindow.RefreshSocialButtons();
			}
		);
	}
}
