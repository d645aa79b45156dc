using UnityEngine;

/// <summary>
/// Tells the crystals a social network link has earned. The ok button closes it.
/// </summary>
public class ShowMeHow_SocialReward : MonoBehaviour
{
	public UIButton okButton;

	public UILabel captionLabel;
	public UILabel valueLabel;

	void Awake()
	{
		EventDelegate.Set(okButton.onClick, delegate() {
			ShowMeHow_HideOnClick.Hide(NGUITools.FindInParents<ShowMeHow>(gameObject), null);
		});
	}
}
