using UnityEngine;
using models.user;

/// <summary>
/// Claims the social like reward from the server once, on the first frame the game runs after
/// likeTime is set (null: nothing to claim). The reward shows only when the server raised the
/// crystal balance; the like then counts as complete and the stored like time is dropped, so the
/// offer is not made again. The waiter's object goes once the server has answered.
/// </summary>
public class ShowMeHow_SocialLikeWaiter : MonoBehaviour
{
	public long? likeTime;

	void Update()
	{
		if (null == likeTime) return;
		likeTime = null;

		int crystalsBefore = UserModel.Instance.wallet.crystal;
		new FacebookLikeCommand().Run(null, result => {
			int reward = UserModel.Instance.wallet.crystal - crystalsBefore;
			if (reward > 0)
			{
				PlayerPrefs.SetInt("Facebook like complete", 1);
				PlayerPrefs.DeleteKey("Facebook like time");
				PlayerPrefs.Save();
				PlayerTownStructure.thisStatic.ResourceCountUpdate(UserModel.Instance.wallet);
				PlayerTownStructure.thisStatic.showMeHow.SetSocialReward(Localization.Get("SMH_FACEBOOK_LIKE_REWARD"), reward);
			}
			Destroy(gameObject);
		});
	}
}
