using UnityEngine;

/// <summary>
/// Invites the player to like the game's social page; valueLabel shows the crystal reward. The
/// like button closes the pop-up, leaves a ShowMeHow_SocialLikeWaiter that claims the reward when
/// the player is back, and opens the page.
/// </summary>
public class ShowMeHow_SocialLike : MonoBehaviour
{
	public UIButton likeButton;
	public UILabel valueLabel;
	public string pageUrl;

	void Awake()
	{
		EventDelegate.Set(likeButton.onClick, delegate() {
			ShowMeHow_HideOnClick.Hide(NGUITools.FindInParents<ShowMeHow>(gameObject), null);
			GameObject waiterSupplier = new GameObject("Facebook like waiter");
			waiterSupplier.AddComponent<ShowMeHow_SocialLikeWaiter>().likeTime = Server.Now;
			Application.OpenURL(pageUrl);
		});
	}
}
