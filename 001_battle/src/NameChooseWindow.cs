/*
 * Name entry window. A tap on the input label opens an on-screen keyboard, LateUpdate checks the
 * text whenever it changes and enables OK only for 5 to 14 characters, and OK sends a NameCommand.
 * The Facebook and Twitter link scripts fill inputLabel and call RefreshSocialButtons, which shows
 * a link button only for an account that is not yet linked.
 */
using UnityEngine;
using System;
using System.Text.RegularExpressions;
using models.user;

public class NameChooseWindow : MonoBehaviour
{
	public UILabel inputLabel;
	public UILabel caretLabel;
	public UILabel warningLabel;
	public UISprite warningSprite;
	public UIButton okButton;
	public UILabel bottomLabel;
	public UIButton facebookButton;
	public UIButton twitterButton;
	public Keyboard keyboard;

	readonly int minChars = 5;
	readonly int maxChars = 14;

	Regex latinDigitsRegex;
	string lastInputValue;
	UIEventListener warningSpriteEventsListener;
	bool inputStarted;

	public void RefreshSocialButtons()
	{
		facebookButton.gameObject.SetActive(! isFacebookConnected);
		twitterButton.gameObject.SetActive(! isTwitterConnected);
		// The hint below the buttons stays visible while at least one link button is shown.
		bottomLabel.gameObject.SetActive(facebookButton.gameObject.activeSelf || twitterButton.gameObject.activeSelf);
	}

	public void ShowScreenKeyboard()
	{
		// No keyboard opens while a name submission is running, detected by the running command's
		// string form.
		if (CommandManager.commandInProgress != null && CommandManager.commandInProgress.ToString() == "NameCommand")
		{
			return;
		}

		DbConversion.Send(DbConversionStep.Step_11_Name_Edit);
		keyboard.gameObject.SetActive(true);
		
		// The first opening wipes any preset text, including a name filled in by a social link,
		// and turns validation on.
		if (! inputStarted)
		{
			inputLabel.text = String.Empty;
			inputStarted = true;
		}
	}
	
	bool isFacebookConnected
	{
		get
		{
			return (UserModel.Instance.fbUserId != null);
		}
	}

	bool isTwitterConnected
	{
		get
		{
			return (UserModel.Instance.twUserId != null);
		}
	}

	void Awake() 
	{
		latinDigitsRegex = new Regex(@"^[A-Za-z0-9]+$", RegexOptions.Compiled);

		warningSpriteEventsListener = warningSprite.gameObject.AddComponent<UIEventListener>();
		warningSpriteEventsListener.onClick += this.ClearInput;

		RefreshSocialButtons();

		inputLabel.GetComponent<TextBoxTap>().OnTextBoxTap += NameChooseWindow_OnTextBoxTap;
		EventDelegate.Add(okButton.onClick, SendName);
	}

	/// <summary>
	/// OK sends the typed name; the window closes once the server has stored it, and a refused
	/// name shows the server's error.
	/// </summary>
	void SendName()
	{
		new NameCommand(inputLabel.text).Run(null, result => FindObjectOfType<WindowsPanel>().Close(), error => error.Show());
	}

	void NameChooseWindow_OnTextBoxTap ()
	{
		ShowScreenKeyboard();
	}

	void ClearInput(GameObject owner)
	{
		// The warning label is on only for a too-short name, so tapping the cross clears the field
		// and tapping the checkmark does nothing.
		if (warningLabel.enabled)
		{
			inputLabel.text = String.Empty;
		}
	}

	void Update() 
	{
		caretLabel.gameObject.SetActive(keyboard.gameObject.activeSelf);
	}

	void LateUpdate()
	{
		if (inputStarted)
		{
			// Validation runs only when the text has changed since the last check; lastInputValue
			// starts null, so the first frame after input starts always checks.
			if (inputLabel.text == lastInputValue)
			{
				return;
			}

			// Truncates to maxChars, e.g. a 17-character entry keeps its first 14.
			inputLabel.text = inputLabel.text.Substring(0, Mathf.Min(maxChars, inputLabel.text.Length));
			lastInputValue = inputLabel.text;

			string s = String.Empty;
			if (lastInputValue.Length < minChars)
			{
				s = String.Format(Localization.Get("NAME_IS_TOO_SHORT"), minChars);
			}
			
			if (s == String.Empty)
			{
				warningLabel.enabled = false;
				warningSprite.spriteName = "checkmark";
				warningSprite.enabled = true;
				okButton.isEnabled = true;
			}
			else
			{
				warningLabel.text = s;
				warningLabel.enabled = true;
				warningSprite.spriteName = "cross";
				warningSprite.enabled = true;
				okButton.isEnabled = false;
			}
		}
		else
		{
			warningLabel.enabled = false;
			warningSprite.enabled = false;
			okButton.isEnabled = false;
		}
	}
}
