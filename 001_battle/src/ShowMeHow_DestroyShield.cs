using System;
using UnityEngine;

/// <summary>
/// Warns that attacking now ends the player's own shield. The confirm button closes the pop-up and
/// runs the callback, which starts the attack.
/// </summary>
public class ShowMeHow_DestroyShield : MonoBehaviour
{
	public UIButton confirmButton;

	[HideInInspector]
	public Action callback;

	void Awake()
	{
		EventDelegate.Set(confirmButton.onClick, delegate() {
			ShowMeHow_HideOnClick.Hide(NGUITools.FindInParents<ShowMeHow>(gameObject), callback);
			callback = null;
		});
	}
}
