/*
 * Links a Facebook account from the name window and, once it is linked, reads the profile name
 * from the Graph API "/me" call to prefill the name field.
 */
using UnityEngine;
using System.Collections.Generic;

public class LinkFacebookGetNameOnTap : MonoBehaviour
{
	void OnClick()
	{
		if (OfflineTutorial.enabled)
		{
			// In the offline tutorial the session is authenticated first, and linking runs only if
			// that succeeds; an auth error is dropped silently.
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
		FacebookUtil.Link
		(
			()=> 
			{
				FB.API("/me",Facebook.HttpMethod.GET,(result) =>
				{
					var dict = Facebook.MiniJSON.Json.Deserialize(result.Text) as Dictionary<string, object>;
					string name = (string)dict["name"];
					DbConversion.Send(DbConversionStep.Step_11_Name_WindowFacebook);
					if (PlayerTownStructure.thisStatic.nameChooseWindow.inputLabel.text == string.Empty)
					{
						// Spaces are stripped and the name is used only if the player has typed
						// nothing, e.g. "Ann Lee" becomes "AnnLee".
						PlayerTownStructure.thisStatic.nameChooseWindow.inputLabel.text = name.Replace(" ", string.Empty);
					}
					PlayerTownStructure.thisStatic.nameChooseWindow.RefreshSocialButtons();
				});
			}
		);
	}
}
