/*
 * Season-change popup with two pages: page 1 shows the player's final place, previous league and
 * crystal reward, and page 2 shows the current league and its reward. Show opens at page 1 and
 * saves the season end time and current league in PlayerPrefs, so the next Show compares against
 * them. ShowTutorial opens straight at page 2. The next button moves from page 1 to page 2,
 * cross-fading the league sprite when the league changed, and on page 2 it closes the window.
 * While the window is enabled, town camera input is off, and LateUpdate rescales the window and
 * counts down to the season end.
 */
using models.user;
using UnityEngine;

public class UITownNewPVPSeasonWindow : MonoBehaviour
{
	public GameObject windowObject;

	public UILabel windowCaption;

	public UISprite overlay;

	public UIButton nextButton;

	public UILabel nextButtonLabel;

	public UILabel crystalLabel;

	public UILabel crystalLabelValue;

	public UILabel seasonTimeLabel;

	public UILabel placeLabel;

	public UISprite placeSprite;

	public UISprite leagueSprite;

	public GameObject page1Object;

	public GameObject page2Object;

	/// <summary>
	/// Season end in the same millisecond units as Server.Now; when zero or less, LateUpdate leaves
	/// the countdown label untouched.
	/// </summary>
	private long seasonEndTime;

	private string seasonEndTimeBaseText = string.Empty;

	/// <summary>
	/// Set by ShowTutorial; on page 2 the close button then opens the top-players rules.
	/// </summary>
	private bool isTutorial = false;

	private int currentLeague;

	/// <summary>
	/// League stored under "source_league" by the previous Show; -1 means nothing was stored, and
	/// it then equals the current league.
	/// </summary>
	private int previousLeague;

	/// <summary>
	/// Makes NextPage ignore clicks until the current page change, including any league tween, has
	/// finished.
	/// </summary>
	private bool isNextButtonBlocked;

	public void Show()
	{
		GetComponent<UIPlaySoundDW>().Play();

		isTutorial = false;

		seasonEndTime = UserModel.Instance.seasonEndTime;

		PlayerPrefs.SetString("lastSeasonEndTime", UserModel.Instance.seasonEndTime.ToString());
		PlayerPrefs.Save();

		// position is zero-based: places 1 to 3 get their own sprites with no text, and any other
		// place gets "place_n" plus the number, e.g. position 6 shows "7".
		switch (NewPVPSeasonChecker.thisStatic.position + 1)
		{
			case 1:
				placeSprite.spriteName = "place_1";
				placeLabel.text = string.Empty;
			break;

			case 2:
				placeSprite.spriteName = "place_2";
				placeLabel.text = string.Empty;
			break;

			case 3:
				placeSprite.spriteName = "place_3";
				placeLabel.text = string.Empty;
			break;

			default:
				placeLabel.text = (NewPVPSeasonChecker.thisStatic.position + 1).ToString();
				placeSprite.spriteName = "place_n";
			break;
		}

		currentLeague = UserModel.Instance.League;
		// The old league is read before the current one overwrites it, so page 1 shows last
		// season's league.
		previousLeague = PlayerPrefs.GetInt("source_league",-1);
		if (previousLeague < 0)
		{	
			previousLeague = currentLeague;	
		}
		PlayerTownStructure.thisStatic.league_change = false;
		var t = FindObjectOfType<UITownTopPlayersButton>();
		if (null != t)
		{	
			t.badgeSprite.cachedGameObject.SetActive(false);	
		}
		PlayerPrefs.SetInt("source_league", currentLeague);	
		PlayerPrefs.Save();
		leagueSprite.spriteName = "league_" + previousLeague;
		
		crystalLabelValue.text = NewPVPSeasonChecker.thisStatic.crystalReward.FormatNumber();
		// Both crystal labels are hidden when the reward is zero or less.
		crystalLabel.gameObject.SetActive(NewPVPSeasonChecker.thisStatic.crystalReward > 0);
		crystalLabelValue.gameObject.SetActive(NewPVPSeasonChecker.thisStatic.crystalReward > 0);

		SetPage(1);

		this.gameObject.SetActive(true);
		// The dimming overlay appears only when WindowsPanel reports that no window is open.
		overlay.gameObject.SetActive(!(FindObjectOfType<WindowsPanel>().IsOpen));
	}

	public void ShowTutorial()
	{
		GetComponent<UIPlaySoundDW>().Play();

		isTutorial = true;

		seasonEndTime = UserModel.Instance.seasonEndTime;

		PlayerPrefs.SetString("lastSeasonEndTime", UserModel.Instance.seasonEndTime.ToString());
		PlayerPrefs.Save();

		currentLeague = UserModel.Instance.League;

		leagueSprite.spriteName = "league_" + currentLeague;

		SetPage(2);

		this.gameObject.SetActive(true);
		overlay.gameObject.SetActive(!(FindObjectOfType<WindowsPanel>().IsOpen));
	}

	void Awake()
	{
		EventDelegate.Set(nextButton.onClick, NextPage);
	}

	void OnEnable()
	{
		leagueSprite.transform.localPosition = new Vector3(-9f, 1f, 0f);
		leagueSprite.alpha = 1f;

		// Camera input stays off while the popup is enabled; OnDisable turns it back on.
		UITownCamera.thisStatic.inputEnabled = false;

		OnLocalize();
	}

	void OnDisable()
	{
		UITownCamera.thisStatic.inputEnabled = true;
	}

	void LateUpdate()
	{
		// Shrinks the window on screens shorter than 1080. At 1080 high the scale is 1; at
		// 720x1280: (1-0.667) * (0.5625/1.125/5) = 0.333*0.1, giving a scale of about 0.967.
		float clip_scale = 1f - (1f - Screen.height / 1080f) * (9f / 16f / ((float)Screen.height / Screen.width * 2f) / 5f);
		windowObject.transform.localScale = new Vector3(clip_scale, clip_scale, clip_scale);

		if (seasonEndTime > 0)
		{
			// Milliseconds left divided by 1000 gives whole seconds.
			int leftSeconds = (int)((seasonEndTime - Server.Now) / 1000);
			string timeString = leftSeconds.SecondsToDaysHoursMinutesSeconds();
			// Bracketed hex codes are NGUI inline colours: one for the caption text and one for
			// the time.
			seasonTimeLabel.text = "[335F7F]" + seasonEndTimeBaseText + "[546F13]" + timeString;
		}
	}

	private void SetPage(int pageNum)
	{
		if (pageNum == 2)
		{
			SetLeagueReward();
			// Page 2 always shows the crystal value, filled in by SetLeagueReward.
			crystalLabelValue.gameObject.SetActive(true);
		}

		// The league sprite sits higher (y 1) when the crystal value is visible or on page 2, and
		// lower (y -26) otherwise.
		leagueSprite.transform.localPosition = crystalLabelValue.gameObject.activeSelf || pageNum == 2 ? new Vector3(-9f, 1f, 0f) : new Vector3(-9f, -26f, 0f);
		windowCaption.text = pageNum == 1 ? Localization.Get("WINDOW_CAPTION_SEASON_END") : Localization.Get("WINDOW_CAPTION_SEASON_START");
		nextButtonLabel.text = pageNum == 1 ? Localization.Get("NEXT") : Localization.Get("CLOSE");

		page1Object.SetActive(pageNum == 1);
		page2Object.SetActive(pageNum == 2);
	}

	private void NextPage()
	{
		if (isNextButtonBlocked)
			return;

		isNextButtonBlocked = true;

		// The current page is inferred from whether page1Object is active.
		var currentActivePage = page1Object.activeSelf ? 1 : 2;

		switch (currentActivePage)
		{
			case 1:
				if (!isTutorial)
				{
					// Same league: switch at once. Otherwise the sprite fades out over 0.6 s, then
					// the page and sprite switch, then it fades back in over 0.6 s after a 0.1 s
					// delay, and only then does the button unblock.
					if (previousLeague == currentLeague)
					{
						SetPage(2);
						isNextButtonBlocked = false;
					}
					else
					{
						TweenAlpha ta = TweenAlpha.Begin(leagueSprite.gameObject, 0.6f, 0f);
						// The true flag makes each handler one-shot, so it fires only for this
						// tween.
						EventDelegate.Add(ta.onFinished, delegate()
						{
							SetPage(2);
							leagueSprite.spriteName = "league_" + currentLeague;
							ta = TweenAlpha.Begin(leagueSprite.gameObject, 0.6f, 1f);
							ta.delay = 0.1f;
							EventDelegate.Add(ta.onFinished, delegate()
							{
								isNextButtonBlocked = false;
							}, true);
						}, true);
					}
				}
				break;

			case 2:
				gameObject.SetActive(false);
				if(isTutorial)
				{
					PlayerTownStructure.thisStatic.topPlayers.ShowRules();
				}
				isNextButtonBlocked = false;
				break;
		}
	}

	private void SetLeagueReward()
	{
		int league = UserModel.Instance.League;
		int crystalCount = 0;

		// seasonRewards is indexed by league minus one, so league must be at least 1; its entries
		// are summed, e.g. {100, 50} shows 150.
		foreach (int rewardItem in ProjectSettingsUser.seasonRewards[league - 1])
		{
			crystalCount += rewardItem;
		}

		crystalLabelValue.text = crystalCount.FormatNumber();
	}

	void OnLocalize()
	{
		// Cached on enable for the countdown text built in LateUpdate.
		seasonEndTimeBaseText = Localization.Get("TILL_END_OF_SEASON");
	}
}
