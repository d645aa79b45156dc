/*
 * Scene-wide holder of battle HUD references, published through the static thisStatic in Awake.
 * Awake also records the level and experience before the battle and hides the troop-spawn and
 * defense-constructor visuals. Start hides the pause, time-scale and player nexus HP controls in
 * enemy visit mode. Crystal tracking needs InitiateValues before UpdateCrystals. Each frame,
 * outside the offline tutorial, a lost connection opens the failure window and resets pending
 * commands.
 */
using UnityEngine;
using models.user;

public class UIBattlePlayer : MonoBehaviour 
{
	public static UIBattlePlayer thisStatic = null;

	//сколько получил за уровень игрок
	[HideInInspector]
	public int userCrystalInitial;
	[HideInInspector]
	public int userCrystalCurrent;
	[HideInInspector]
	public int playerLevelBeforeBattle;
	[HideInInspector]
	public int playerExpBeforeBattle;

    public Leaderboards_Window topPlayers;
	public UITownProfileWindow profile;
	public GameObject battlePanel;
	public GameObject hudPanel;
	public UIBattleResultWindow resultWindow;
	public UITownCrystalShopWindow crystalShopWindow;

	public UIBattleUnit[] battleUnits;
	public GameObject economics;

    public UILabel playerNameLabel;
    public UILabel enemyNameLabel;

    public UILabel playerRatingLabel;
    public UILabel enemyRatingLabel;


    public UIBattleAvailableLoot uiBattleAvailableLoot;
    public UIBattleStarsProgress uiBattleStarsProgress;

    public GameObject[] spells;
    public GameObject freeSpell;

    public UIButton pauseButton;
	public UIButton timeScaleButton;

	public UIBattleMinimap minimapNode;
	public TweenAlpha enemyNexusBlinkAnimationTween;

	public UISlider playerNexusHpSlider;
	public UILabel playerNexusHpLabel;
	public UISlider enemyNexusHpSlider;
	public UILabel enemyNexusHpLabel;

	public GameObject bottomRightCornerDecor;
	public UISprite bottomRightDefenseConstructorSprite;
	public UITexture spawnMoreTroops;

	public ShowMeHow showMeHow;
	public UIEventTrigger skipFlyingCameraButton;

	public AudioClip winScreamUnits;
	public TooltipSystem tooltipSystem;

	public void LockTopButtons()
	{
		// Turning off the colliders blocks clicks but leaves the buttons visible.
		pauseButton.GetComponent<BoxCollider>().enabled = false;
		timeScaleButton.GetComponent<BoxCollider>().enabled = false;
	}
	public void UnlockTopButtons()
	{
		pauseButton.GetComponent<BoxCollider>().enabled = true;
		timeScaleButton.GetComponent<BoxCollider>().enabled = true;
	}

	public void InitiateValues()
	{
		userCrystalInitial = UserModel.Instance.wallet.crystal;
		userCrystalCurrent = userCrystalInitial;

	}

	public void UpdateCrystals()
	{
		// userCrystalCurrent becomes the change since the last call, not the total for the battle.
		// Example: 100 initial and wallet 130 give 30, and initial becomes 130. A second call at
		// 130 gives 0.
		userCrystalCurrent = UserModel.Instance.wallet.crystal - userCrystalInitial;
		userCrystalInitial += userCrystalCurrent;
	}

    public void HideSpellsShowDefenseEnd()
    {
        // Swaps the spell controls for the defense constructor sprite.
        bottomRightDefenseConstructorSprite.gameObject.SetActive(true);
        bottomRightCornerDecor.SetActive(false);

        freeSpell.SetActive(false);

        foreach (var spell in spells)
            spell.SetActive(false);
    }

	void Awake()
	{
		thisStatic = this;
		playerLevelBeforeBattle = UserModel.Instance.progress.level;
		playerExpBeforeBattle = UserModel.Instance.progress.exp;
		spawnMoreTroops.gameObject.SetActive(false);
		bottomRightDefenseConstructorSprite.gameObject.SetActive(false);
	}

	void Start()
	{
		// disable pause/timescale buttons and nexus health in EnemyVisit mode
		if(Rendering.CuteTowers.IsEnemyVisitMode)
		{
			playerNexusHpSlider.gameObject.SetActive(false);
		   	pauseButton.transform.parent.gameObject.SetActive(false);
		   	timeScaleButton.gameObject.SetActive(false);
		}
	}

	void Update()
	{
		// show dialog on internet lost
		if (!OfflineTutorial.enabled && Application.internetReachability == NetworkReachability.NotReachable)
		{
			// Runs on every frame that the device is unreachable, not just once.
			ConnectionChecker.thisStatic.OpenServerCommandFailedWindow();
			CommandManager.Reset();
		}
	}
}
