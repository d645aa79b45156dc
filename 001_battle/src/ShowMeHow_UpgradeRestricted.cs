using System;
using UnityEngine;

/// <summary>
/// Explains why an upgrade cannot start (and, through SetYouHaveAGift, that a gift waits). The ok
/// button closes the pop-up and runs the callback; the close button only closes it.
/// </summary>
public class ShowMeHow_UpgradeRestricted : MonoBehaviour
{
	public UIButton okButton;
	public UIButton closeButton;

	public UISprite overlaySprite;
	public UILabel mainTextLabel;

	[HideInInspector]
	public Action callback;

	void Awake()
	{
		EventDelegate.Set(okButton.onClick, delegate() {
			ShowMeHow_HideOnClick.Hide(NGUITools.FindInParents<ShowMeHow>(gameObject), callback);
			callback = null;
		});
		EventDelegate.Set(closeButton.onClick, delegate() {
			callback = null;
			ShowMeHow_HideOnClick.Hide(NGUITools.FindInParents<ShowMeHow>(gameObject), null);
		});
	}
}
