using System.Collections.Generic;
using System.Linq;
using Command.user;
using models.user;
using UnityEngine;

/// <summary>
/// Fetches the player's inbox when the town loads and shows its first support gift in the gift
/// window; the gift window asks it for the next one after each claim.
/// </summary>
public class InboxChecker : MonoBehaviour
{
	public const string supportGiftKey = "GIFT_INFOSUPPORT";

	public static InboxChecker thisStatic;

	private List<InboxModel> gifts = new List<InboxModel>();

	/// <summary>
	/// The first message with this localization key, or null.
	/// </summary>
	public InboxModel GetTopMessage(string messageLocalizationKey)
	{
		return gifts.FirstOrDefault(x => x.messageLocalizationKey == messageLocalizationKey);
	}

	/// <summary>
	/// Drops the support gift just claimed (the top one, which the gift window shows) and tells
	/// whether another one is waiting.
	/// </summary>
	public bool GiftWasClaimed()
	{
		gifts.Remove(GetTopMessage(supportGiftKey));
		return GetTopMessage(supportGiftKey) != null;
	}

	void Awake()
	{
		thisStatic = this;
		var command = new CheckInboxCommand();
		command.Run(
			null,
			result =>
			{
				gifts = result.gifts;
				ProjectSettingsUser.inboxChecked = true;
				// As with the defense log, nothing is shown during the tutorial.
				var gift = GetTopMessage(supportGiftKey);
				if (gift != null && !PlayerTownStructure.IsTutorial)
				{
					PlayerTownStructure.thisStatic.giftWindow.Show(gift);
				}
			},
			error =>
			{
				// Set on error too, so the town still finishes loading.
				ProjectSettingsUser.inboxChecked = true;
			});
	}
}
