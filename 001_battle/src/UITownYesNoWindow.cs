using System;
using UnityEngine;

/// <summary>
/// Asks a yes or no question; yes runs the callback. Either answer closes the window.
/// </summary>
public class UITownYesNoWindow : MonoBehaviour
{
	public UILabel captionLabel;
	public UILabel textLabel;
	public UIButton yesButton;
	public UIButton noButton;

	private Action yesCallback;

	/// <summary>
	/// caption and text are localization keys.
	/// </summary>
	public void Show(string caption, string text, Action yesCallback)
	{
		this.yesCallback = yesCallback;
		captionLabel.text = Localization.Get(caption);
		textLabel.text = Localization.Get(text);
		gameObject.SetActive(true);
	}

	void Awake()
	{
		EventDelegate.Add(yesButton.onClick, OnYes);
		EventDelegate.Add(noButton.onClick, OnNo);
	}

	void OnYes()
	{
		gameObject.SetActive(false);
		if (yesCallback != null)
		{
			yesCallback();
		}
	}

	void OnNo()
	{
		gameObject.SetActive(false);
	}
}
