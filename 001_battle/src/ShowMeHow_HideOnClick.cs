using System;
using UnityEngine;

/// <summary>
/// Sits on the show-me-how blocking widget: a tap on the dark block closes the hint. With
/// removeOnClick the component goes with the first tap, so the pop-ups shown after a plain text
/// are not closed by a tap beside them. Hide closes every open show-me-how (the back key does it).
/// </summary>
public class ShowMeHow_HideOnClick : MonoBehaviour
{
	public bool removeOnClick;

	void OnClick()
	{
		Hide();
		if (removeOnClick)
			Destroy(this);
	}

	public static void Hide()
	{
		foreach (ShowMeHow showMeHow in FindObjectsOfType<ShowMeHow>())
			Hide(showMeHow, null);
	}

	/// <summary>
	/// Fades the show-me-how out over 0.3 s of real time, then deactivates it and runs the callback
	/// once, as ShowMeHow_ConfirmUpgrade does on confirm.
	/// </summary>
	public static void Hide(ShowMeHow showMeHow, Action callback)
	{
		ShowMeHow.UpdateResourcesDepth(0, 0, 0, 0, 0, 1);
		TweenAlpha fade = TweenAlpha.Begin(showMeHow.gameObject, 0.3f, 0);
		fade.from = 1;
		fade.ignoreTimeScale = true;
		fade.style = UITweener.Style.Once;
		EventDelegate.Add(fade.onFinished, delegate() {
			showMeHow.gameObject.SetActive(false);
			if (callback != null)
				callback();
		}, true);
	}
}
