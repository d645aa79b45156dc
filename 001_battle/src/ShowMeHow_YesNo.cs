using System;
using UnityEngine;

/// <summary>
/// The show-me-how question with a yes and a no button. ShowMeHow.SetYesNo fills the label and the
/// callback; yes closes the pop-up and runs the callback, no only closes it.
/// </summary>
public class ShowMeHow_YesNo : MonoBehaviour
{
	public UIButton yesButton;
	public UIButton noButton;
	public UILabel label;

	[HideInInspector]
	public ShowMeHow showMeHow;
	[HideInInspector]
	public Action callback;

	void Awake()
	{
		EventDelegate.Set(yesButton.onClick, delegate() {
			ShowMeHow_HideOnClick.Hide(showMeHow, callback);
			callback = null;
		});
		EventDelegate.Set(noButton.onClick, delegate() {
			callback = null;
			ShowMeHow_HideOnClick.Hide(showMeHow, null);
		});
	}
}
