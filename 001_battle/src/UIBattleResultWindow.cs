/*
 * Fills and opens the battle result window. The four Show methods (PvE or PvP, win or loss) follow
 * the same order. They send result-screen analytics, store levelID and winnerTeam (0 win, 1 loss),
 * and configure the variant view. They finish with ShowThisWindow, which starts the animation and
 * activates the window through WindowsPanel. LateUpdate rescales the window to the screen's aspect
 * ratio every frame. When the window is disabled with goToTownAfterClose set, GoToTown first gives
 * the tutorial a chance to handle the battle end, then loads the town.
 */
using UnityEngine;
using models.user;
using JsonFx.Json;

public class UIBattleResultWindow : MonoBehaviour
{
	public UIBattleResultWindowVariant resultWindowVariant;

	public UIButton townButton;
	public GameObject replayObject;

	public UILabel damageLabel;
	public UIBattleHUDRatingAnimation hudRatingAnimation;
	
	private UIWidget thisWidget;
	private int winnerTeam;

	[HideInInspector]
	public bool goToTownAfterClose =false;

	private int levelID;

	public void ShowVictoryPVE
		(
		int levelID,
		int exp,
		int stone,
		int wood,
		int gold,
		int stars,
		int damage
		)
	{
		DbConversion.Send_ResultScreen();

		this.levelID = levelID;
		
		winnerTeam = 0;
		
        resultWindowVariant.SetWin(winnerTeam == 0);

		resultWindowVariant.ToggleReplayButtons(false);
		resultWindowVariant.ToggleDefenseConstructorButton(false);

		resultWindowVariant.SetStars(stars);

		SetDamage(damage);

		resultWindowVariant.SetResources(stone, wood, gold);

		resultWindowVariant.SetExpRating(exp);

		resultWindowVariant.spentUnitsLabel.text = Localization.Get("YOU_SPENT");

		resultWindowVariant.SetLostTroops();

		ShowThisWindow();

		// After campaign level 4, while the cached next campaign id is below 5, calls a static
		// showRateDialog method on an Android Java activity class.
		if(levelID == 4 && Rendering.CuteTowers.nextCampaignIDCache < 5)
		{
			AndroidJavaClass jc = new AndroidJavaClass("com.talritec.dragonwarlordsandroid.DragonTowersActivity");
			jc.CallStatic("showRateDialog");

		}

	}

	public void ShowLossPVE
		(
		int levelID,
		int exp,
		int stone,
		int wood,
		int gold,
		int damage
		)
	{
		DbConversion.Send_ResultScreen();

		this.levelID = levelID;

		winnerTeam = 1;
		
        resultWindowVariant.SetWin(winnerTeam == 0);

		resultWindowVariant.ToggleReplayButtons(false);
		resultWindowVariant.ToggleDefenseConstructorButton(false);

        // A PvE loss always shows zero stars. A PvP loss shows the stars passed in.
        resultWindowVariant.SetStars(0);

		SetDamage(damage);

		resultWindowVariant.SetResources(stone, wood, gold);

		resultWindowVariant.SetExpRating(exp);

		resultWindowVariant.spentUnitsLabel.text = Localization.Get("YOU_SPENT");

		resultWindowVariant.SetLostTroops();

		ShowThisWindow();

    }

	public void ShowVictoryPVP
		(
		int levelID,
		int exp,
		int rating,
		int stone,
		int wood,
		int gold,
		int stars,
		int damage,
		bool isDefense
		)
	{
		DbConversion.Send_ResultScreen();

		this.levelID = levelID;

		winnerTeam = 0;
		
        resultWindowVariant.SetWin(winnerTeam == 0);

		// Replay buttons appear only in a replay that has recorded data.
		resultWindowVariant.ToggleReplayButtons
			(Rendering.CuteTowers.isReplay && Rendering.CuteTowers.replayArray.Length > 0);

		resultWindowVariant.ToggleDefenseConstructorButton(false);

		resultWindowVariant.SetStars(stars);

		SetDamage(damage);

		resultWindowVariant.SetResources(stone, wood, gold, Rendering.CuteTowers.isReplay);

		if(Rendering.CuteTowers.isReplay)
		{
			// Replays pass null for experience and keep the rating.
			resultWindowVariant.SetExpRating(null, rating);
		}
		else
		{
			resultWindowVariant.SetExpRating(exp, rating);
		}

		if(Rendering.CuteTowers.isReplay)
		{
			// In a replay of a defense, the caption reads enemy spent instead of you spent.
			resultWindowVariant.spentUnitsLabel.text = isDefense ? Localization.Get("ENEMY_SPENT") : Localization.Get("YOU_SPENT");
		}
		else
		{
			resultWindowVariant.spentUnitsLabel.text = Localization.Get("YOU_SPENT");
		}

		resultWindowVariant.SetLostTroops();
				
		ShowThisWindow();
	}
	
	public void ShowLossPVP
		(
		int levelID,
		int exp,
		int rating, 
		int stone,
		int wood,
		int gold, 
		int stars,
		int damage,
		bool isDefense
		)
	{		
		DbConversion.Send_ResultScreen();

		this.levelID = levelID;

		winnerTeam = 1;

		resultWindowVariant.SetWin(winnerTeam == 0);
		resultWindowVariant.ToggleReplayButtons
			(Rendering.CuteTowers.isReplay && Rendering.CuteTowers.replayArray.Length > 0);

		// The defense constructor button appears only when a replay of a defense was lost.
		resultWindowVariant.ToggleDefenseConstructorButton
			(Rendering.CuteTowers.isReplay && isDefense);

		resultWindowVariant.SetStars(stars);

		SetDamage(damage);

		resultWindowVariant.SetResources(stone, wood, gold, Rendering.CuteTowers.isReplay);

		if(Rendering.CuteTowers.isReplay)
		{
			resultWindowVariant.SetExpRating(null, rating);
		}
		else
		{
			resultWindowVariant.SetExpRating(exp, rating);
		}

		if(Rendering.CuteTowers.isReplay)
		{
			resultWindowVariant.spentUnitsLabel.text = isDefense ? Localization.Get("ENEMY_SPENT") : Localization.Get("YOU_SPENT");
		}
		else
		{
			resultWindowVariant.spentUnitsLabel.text = Localization.Get("YOU_SPENT");
		}

		resultWindowVariant.SetLostTroops();
		
		ShowThisWindow();
	}

	public void ToggleAnimation(bool on)
	{
		resultWindowVariant.ToggleAnimation(on);
	}

    void LateUpdate()
    {
        float width0 = 1300f;
        float width_090622 = 900f;
        // Example: at 16:9, width is about 1300 - 7 = 1293. At 4:3, it is about 1300 + 393 = 1693.
        // For a 1300-wide widget, that gives a factor near 1.0 and 0.77, so narrower screens
        // shrink the window.
        float width = width0 + width_090622 * (1.77f - 1f * Screen.width / Screen.height);
        float factor = thisWidget.width / width;

        transform.localScale = new Vector3(factor, factor, factor);
    }
	void Awake()
	{
		thisWidget = GetComponent<UIWidget>();
	}

	void OnDisable()
	{
		// The town is loaded only when the flag was set before closing.
		if (goToTownAfterClose)
			GoToTown();
	}

	void ShowThisWindow()
	{
		ToggleAnimation(true);
		
		FindObjectOfType<WindowsPanel>().Activate(GetComponent<Window>());
	}

	void SetDamage(int damage)
	{
		// Example: damage 75 shows the localized word, a space, then "75%".
		damageLabel.text = Localization.Get("DAMAGE") + " " + damage.ToString() + "%";
	}
	
	void GoToTown()
	{
		if(!Rendering.CuteTowers.isReplay)
		{
			// Outside replays, the town is not loaded if the tutorial's BattleEnded returns true.
			// Replays skip this check.
			if (TutorialEvents.BattleEnded(levelID, winnerTeam))
				return;
		}

		// If no scene loader exists, nothing is loaded and no click-to-town event is sent.
		if(ProjectSettingsSceneLoader.thisStatic != null)
		{
			DbConversion.Send_ClickToTown();
			ProjectSettingsSceneLoader.thisStatic.LoadLevel
				(ProjectSettingsDbScenes.GetName(ProjectSettingsDbScenes.Type.Town));
		}
	}
}
