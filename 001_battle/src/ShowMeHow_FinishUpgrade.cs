using System;
using UnityEngine;

/// <summary>
/// Offers to finish a running upgrade at once. ShowMeHow.SetFinishUpgrade fills the caption, the
/// crystal price and the callback; the finish button closes the pop-up and runs the callback.
/// </summary>
public class ShowMeHow_FinishUpgrade : MonoBehaviour
{
	public UIButton finishButton;

	public UILabel captionLabel;
	public UILabel valueLabel;

	[HideInInspector]
	public Action callback;

	void Awake()
	{
		EventDelegate.Set(finishButton.onClick, delegate() {
			ShowMeHow_HideOnClick.Hide(NGUITools.FindInParents<ShowMeHow>(gameObject), callback);
			callback = null;
		});
	}
}
