/*
 * Shows an inbox gift and claims it on the button press. Show accepts only gift messages, fills
 * their numbered placeholders, and sets the resource sprite and the amount before activating the
 * window. ClaimGift takes a snapshot of the wallet, then runs the claim command. The result amount
 * is treated as the new total for the gift's resource, so the difference from the snapshot is the
 * gain that is animated and reported. After that, the window closes, and another gift is shown if
 * the inbox checker reports that one remains.
 */
using DevToDev;
using models.user;
using Command.user;
using System;
using UnityEngine;

public class UITownGiftWindow : MonoBehaviour
{
	public UILabel messageLabel;
	public UISprite giftSprite;
	public UILabel amountLabel;
	public UIButton claimButton;

	private InboxModel currentGift;
	// Resource types and sprite names must be updated when new types are added
	private string[] giftTypeSprites = new string[] {
		string.Empty,
		"stone",
		"wood",
		"food",
		"gold",
		"crystal"
	};

	public void Show (InboxModel gift)
	{
		// Messages with any other key are ignored, and currentGift keeps its previous value.
		if (gift.messageLocalizationKey != "GIFT_INFOSUPPORT")
			return;
		currentGift = gift;
		string messageString = Localization.Get(gift.messageLocalizationKey);
		// Each "{i}" is replaced by the i-th value, so a text containing "{0}" with values [500]
		// shows "500".
		for (int i = 0; i < gift.messageValues.Length; i++) {
			messageString = messageString.Replace("{" + i + "}", gift.messageValues[i].ToString());
		}
		messageLabel.text = messageString;
		giftSprite.spriteName = giftTypeSprites[gift.type];
		giftSprite.MakePixelPerfect();
		amountLabel.text = gift.amount.FormatNumber();
		FindObjectOfType<WindowsPanel>().Activate(GetComponent<Window>());
	}

	void Awake ()
	{
		EventDelegate.Set(claimButton.onClick, ClaimGift);
	}

	void ClaimGift ()
	{
		// Snapshots are taken before the command because the result reports the resulting total,
		// not the amount gained.
		WalletModel w = UserModel.Instance.wallet;
		int stoneBeforeCommand = w.stone;
		int woodBeforeCommand = w.wood;
		int foodBeforeCommand = w.food;
		int goldBeforeCommand = w.gold;
		int crystalBeforeCommand = w.crystal;

		// Give resources to player
		var claimGiftCommand = new ClaimGiftCommand(currentGift);
		claimGiftCommand.Run(null, result => {
			UserModel model = UserModel.Instance;
			switch (claimGiftCommand.gift.type) {
			case 1:
                // If stone was 1000 before the claim and result.amount is 1500, a gain of 500 is
                // animated. It is reported to analytics only outside the tutorial, for non-tester
                // users and when the gain is positive.
                if (!PlayerTownStructure.IsTutorial && !model.tester && (result.amount - stoneBeforeCommand) > 0) {
                    DevToDevSDK.CurrencyAccrual(result.amount - stoneBeforeCommand, "stone", AccrualType.USER_IAP);
                }
				PlayerTownStructure.thisStatic.stone.AnimateByValue(result.amount - stoneBeforeCommand, 1.5f);
				break;
			case 2:
                if (!PlayerTownStructure.IsTutorial && !model.tester && (result.amount - woodBeforeCommand) > 0) {
                    DevToDevSDK.CurrencyAccrual(result.amount - woodBeforeCommand, "wood", AccrualType.USER_IAP);
                }
				PlayerTownStructure.thisStatic.wood.AnimateByValue(result.amount - woodBeforeCommand, 1.5f);
				break;
			case 3:
                if (!PlayerTownStructure.IsTutorial && !model.tester && (result.amount - foodBeforeCommand) > 0) {
                    DevToDevSDK.CurrencyAccrual(result.amount - foodBeforeCommand, "food", AccrualType.USER_IAP);
                }
				PlayerTownStructure.thisStatic.iron.AnimateByValue(result.amount - foodBeforeCommand, 1.5f);
				break;
			case 4:
                if (!PlayerTownStructure.IsTutorial && !model.tester && (result.amount - goldBeforeCommand) > 0) {
                    DevToDevSDK.CurrencyAccrual(result.amount - goldBeforeCommand, "gold", AccrualType.USER_IAP);
                }
				PlayerTownStructure.thisStatic.gold.AnimateByValue(result.amount - goldBeforeCommand, 1.5f);
				break;
			case 5:
                if (!PlayerTownStructure.IsTutorial && !model.tester && (result.amount - crystalBeforeCommand) > 0) {
                    DevToDevSDK.CurrencyAccrual(result.amount - crystalBeforeCommand, "crystals", AccrualType.USER_IAP);
                }
				PlayerTownStructure.thisStatic.crystals.AnimateByValue(result.amount - crystalBeforeCommand, 1.5f);
				break;
			}
			// The counters are refreshed from the wallet after the animation starts, so they show
			// the updated total.
			PlayerTownStructure.thisStatic.ResourceCountUpdate(UserModel.Instance.wallet);

			// If this returns true, the next gift message is shown after the window has finished
			// closing; otherwise the window just closes.
			if (InboxChecker.thisStatic.GiftWasClaimed()) {
				FindObjectOfType<WindowsPanel>().Close(() => {
					// If player has any messages, show the next
					PlayerTownStructure.thisStatic.giftWindow.Show(InboxChecker.thisStatic.GetTopMessage("GIFT_INFOSUPPORT"));
				});
			} else {
				FindObjectOfType<WindowsPanel>().Close();
			}
		});
	}
}
