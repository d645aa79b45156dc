using UnityEngine;
using models.user;

/// <summary>
/// Offers a shield for crystals. ShowMeHow.SetBuyShield shows the price; the buy button closes the
/// pop-up and buys a shield of the set duration on the server, which sets the new defence date
/// and crystal balance, then refreshes the town's shield and counters.
/// </summary>
public class ShowMeHow_BuyShield : MonoBehaviour
{
	public UIButton buyButton;
	public UILabel crystalsLabel;
	public int duration;

	void Awake()
	{
		EventDelegate.Set(buyButton.onClick, delegate() {
			ShowMeHow_HideOnClick.Hide(NGUITools.FindInParents<ShowMeHow>(gameObject), delegate() {
				new Command.user.DefenseShieldCommand(duration).Run(null, result => {
					PlayerTownStructure.thisStatic.shieldStructure.Refresh();
					PlayerTownStructure.thisStatic.ResourceCountUpdate(UserModel.Instance.wallet);
				});
			});
		});
	}
}
