/*
 * Shows one town spell's stats and its upgrade controls, and runs the upgrade. Set(id) loads the
 * user's slot and the content model and shows only the bars for that id, then forces Refresh.
 * Refresh gives the bars the current grade's value, animates them toward the next grade's value,
 * and then shows either the upgrade button or a restriction label. UpgradeSpell runs
 * SpellUpgradeCommand and starts a star tween and a bar drain. The window redraws through
 * Refresh(false) only after both serverUpgradeSuccess and upgradeAnimationFinished are set,
 * whichever arrives last. The arrow buttons cycle through the spell tower's spell ids.
 */
using DevToDev;
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Linq;

public class UITownSpellInfoWindow : MonoBehaviour {
    public									UIGrid				statsGrid				= null;
    public									UIGrid				textStatsGrid			= null;
    public									UILabel				descriptionLabel		= null;
    public									UILabel				upgradeButtonLabel		= null;
    public									UILabel				upgradeCrystalCostLabel	= null;
    public									UILabel				upgradeThrobberLabel	= null;
    public									UILabel				maxLevelLabel			= null;
    public									UILabel				restrictUpgradeLabel	= null;
    public						            UISprite			upgradeButtonCrystalSprite = null;
    public						            UISprite			redBackground			= null;
    public									UISprite			spellSprite				= null;
    public									UISprite			stripesSprite			= null;
    public									UISprite			scrollArrowLeft			= null;
    public									UISprite			scrollArrowRight		= null;
    public									UISprite[]			stars					= null;
    public									UIButton			upgradeSpellButton		= null;
    
    public									UITownProgressBar	heal1					= null;
    public									UITownProgressBar	heal2					= null;
    public									UITownProgressBar	damage					= null;
    public									UITownProgressBar	shield					= null;
    public									UITownProgressBar	freeze					= null;
                
    public									UITownTextValue	    duration				= null;
    public									UITownTextValue		cooldown				= null;
    public									UITownTextValue		price					= null;

	public									UITownSpellInfoWindowShowButton	showButton = null;

	private									UIEventListener		upgradeButtonListener	= null;

	private									models.user.spell.SpellSlotModel	slot				= null;
	private									int					slotGrade				= 0;
    /// <summary>
    /// Slider positions for the shield bar, indexed by grade 0 to 3; the shield bar reads these
    /// fixed values and does not compute its position from the cooldown.
    /// </summary>
    private float[]                         shieldCooldownValues = new float[] {0.1f, 0.25f, 0.5f, 1.0f};
	
	private									models.content.SpellModel			spellModel		= null;
	/// <summary>
	/// Filled by Set and indexed by grade; entry 0 is 0, so grade 0 has no rank bonus and index
	/// slotGrade + 1 gives the next upgrade.
	/// </summary>
	private									int[]				ranks					= null;
    private									int[]				prices					= null;
	
	private Window				window				= null;
    private WindowsPanel		windowsPanel		= null;
	
	/// <summary>
	/// Together with upgradeAnimationFinished, this gates Refresh(false), so the redraw waits for
	/// both the server reply and the star tween; Refresh clears both flags.
	/// </summary>
	private									bool				serverUpgradeSuccess	= false;
	private									bool				upgradeAnimationFinished= false;

    /// <summary>
    /// Set only inside Refresh and shown by OnLocalize in the REQUIRES_NTH_LEVEL text.
    /// </summary>
    private                                 int                 requiredPlayerLevel     = 0;

	/// <summary>
	/// Spell ids of building 6, read once in Awake; the arrow buttons step through them in this
	/// order.
	/// </summary>
	private									int[]				scrollIds				= null;
	private									UIEventListener		scrollArrowRightListener= null;
	private									UIEventListener		scrollArrowLeftListener	= null;

    private bool                            isAvailable = false;

	/// <summary>
	/// Cleared by the spell tower's upgrade button, which opens the window to upgrade the spell.
	/// </summary>
	[HideInInspector]
	public bool IsInfo = true;

	public void OpenWindow() {
		if (window == null) {
			window = base.GetComponent<Window>();
		}
		window.useHeader = false;
	
		if (windowsPanel == null) {
			windowsPanel = GameObject.FindObjectOfType<WindowsPanel>();
		}
		windowsPanel.Activate(window, null);
	}

	/// <summary>
	/// Order matters here: slot and slotGrade must be set before spellModel and the arrays, and all
	/// of them before Refresh(true), which reads every one of them.
	/// </summary>
	public void Set(int id) {
		slot = models.user.UserModel.Instance.GetSpellById(id);
		SetSlotGrade();
		showButton.spellID = id;
		
		spellModel = models.content.SpellModel.GetById(id);
		ranks = new int[] { 0, spellModel.rank1, spellModel.rank2, spellModel.rank3 };
        prices = new int[] { 0, spellModel.rank1price, spellModel.rank2price, spellModel.rank3price };

        // spellModel.cooldown is an int, so cooldown / 30 truncates before the float is stored,
        // e.g. 75 gives 2, not 2.5.
        float durationValue = spellModel.targetRepetitions * spellModel.targetRepeatPeriod / 300;
        float cooldownValue = spellModel.cooldown / 30;
        float priceValue = spellModel.crystalPrice;

        duration.valueLabel.text = string.Format("{0} {1}.", durationValue, Localization.Get("SECONDS_MEDIUM"));
        cooldown.valueLabel.text = string.Format("{0} {1}.", cooldownValue, Localization.Get("SECONDS_MEDIUM"));
        price.valueLabel.text = string.Format("{0}", priceValue);

		spellSprite.spriteName		= ProjectSettingsDbSpells.spriteSquare[id];
		// Ids 1 to 4 select the heal (two bars), damage, shield and freeze bars; the duration row
		// is hidden for damage and the cooldown row for shield.
		heal1.gameObject.SetActive	(id == 1);
		heal2.gameObject.SetActive	(id == 1);
		damage.gameObject.SetActive	(id == 2);
		shield.gameObject.SetActive	(id == 3);
		freeze.gameObject.SetActive	(id == 4);

		duration.gameObject.SetActive	(id != 2);
		cooldown.gameObject.SetActive	(id != 3);
		Refresh(true);
	}

	/// <summary>
	/// A value of 0 means reload the grade from the slot, so grade 0 can't be forced through this
	/// parameter. Any other value overrides the slot's grade, e.g. the expected grade after an
	/// upgrade. Both paths copy the grade to showButton so its click handler checks the same grade.
	/// </summary>
	public void SetSlotGrade(int newGrade = 0) {
		if (newGrade == 0) {
			slotGrade = slot.grade;
			this.showButton.spellGrade = slotGrade;
		} else {
			slotGrade = newGrade;
			this.showButton.spellGrade = slotGrade;
		}
	}
	
	private void Awake() {
		// The listeners are added once, in Awake; each arrow click calls Set, which rebuilds the
		// whole window for the new id.
		upgradeButtonListener = upgradeSpellButton.gameObject.AddComponent<UIEventListener>();
		upgradeButtonListener.onClick	+= UpgradeSpell;

		scrollArrowRightListener = scrollArrowRight.gameObject.AddComponent<UIEventListener>();
		scrollArrowRightListener.onClick += ScrollRightClick;

		scrollArrowLeftListener = scrollArrowLeft.gameObject.AddComponent<UIEventListener>();
		scrollArrowLeftListener.onClick += ScrollLeftClick;

		var spellsTower = models.user.UserModel.Instance.GetBuildingWithId(6);
		scrollIds = spellsTower.GetAllSpells();

		upgradeThrobberLabel.enabled = false;
	}

	private void ScrollRightClick(GameObject owner)
	{
		Set(GetNextScrollId(this.slot.id));
		var spellTower = models.user.UserModel.Instance.GetBuildingWithId(6);
	}

	private void ScrollLeftClick(GameObject owner)
	{
		Set(GetPreviousScrollId(this.slot.id));
		var spellTower = models.user.UserModel.Instance.GetBuildingWithId(6);
	}

	/// <summary>
	/// Steps forward with wrap-around: for ids {1,2,3,4}, id 4 is at index 3, which becomes 4 ==
	/// Length and wraps to index 0, giving 1. An id not in the list has IndexOf -1, so this also
	/// gives the first id.
	/// </summary>
	public int GetNextScrollId(int id)
	{
		int result;
		var index = scrollIds.ToList().IndexOf(id);
		index += 1;
		if (index == scrollIds.Length)
		{
			index = 0;
		}
		result = scrollIds[index];
		return result;
	}

	/// <summary>
	/// Steps back with wrap-around: for ids {1,2,3,4}, id 1 at index 0 becomes 4, then 3, giving 4.
	/// </summary>
	public int GetPreviousScrollId(int id)
	{
		int result;
		var index = scrollIds.ToList().IndexOf(id);
		if (index == 0)
		{
			index = scrollIds.Length;
		}
		index -= 1;
		result = scrollIds[index];
		return result;
	}

 	private void OnEnable() {
 		OnLocalize();

		// The grids are re-sorted alphabetically on every enable and after every Refresh, because
		// Set toggles which rows are active.
		statsGrid.sorting = UIGrid.Sorting.Alphabetic;
		statsGrid.Reposition();

		textStatsGrid.sorting = UIGrid.Sorting.Alphabetic;
		textStatsGrid.Reposition();
 	}
	
	/// <summary>
	/// A star shows only if the spell is in the unlocked set; star i shows when grade &gt; i, so
	/// grade 2 shows stars 0 and 1.
	/// </summary>
	private void SetStars(int grade) {
        HashSet<int> tmpUnlocked = models.user.UserModel.Instance.GetUnlockedSpells();
        bool unlocked = tmpUnlocked.Contains(this.slot.id);

		for (int i = 0; i < stars.Length; ++i) {
            stars[i].gameObject.SetActive(unlocked && (grade > i));
		}
	}
	
	/// <summary>
	/// With force the method always redraws; without it the method returns until both upgrade flags
	/// are true. Every redraw clears both flags, so the later of the two Refresh(false) calls in
	/// one upgrade does the work and extra calls return at once.
	/// </summary>
	private void Refresh(bool force = false) {
        if (!force)
        {
            if (!serverUpgradeSuccess || !upgradeAnimationFinished)
                return;
        }

        serverUpgradeSuccess = false;
        upgradeAnimationFinished = false;

        // These reset the restriction widgets to hidden before the availability branches below
        // turn on the ones they need.
        descriptionLabel.gameObject.SetActive(true);
        redBackground.gameObject.SetActive(false);

        showButton.gameObject.SetActive(false);
		restrictUpgradeLabel.gameObject.SetActive(false);
		var spellTower = models.user.UserModel.Instance.GetBuildingWithId(6);
        // The spell is available only when the spell tower (building 6) is at or above the spell's
        // required grade; otherwise the tower-grade restriction is shown.
        isAvailable = spellTower.grade >= this.spellModel.RequiredSpellTowerGrade;

		SetStars(slotGrade);
		
		switch (slot.id) {
			case 1:
				Refresh_Heal();
				stripesSprite.fillAmount = 0.5f;
				break;
			
			case 2:
				Refresh_Damage();
				stripesSprite.fillAmount = 0.5f;
				break;
			
			case 3:
				Refresh_Shield();
				stripesSprite.fillAmount = 0.5f;
				break;
			
			case 4:
				Refresh_Freeze();
				stripesSprite.fillAmount = 0.5f;
				break;
		}

        if (isAvailable)
        {
            // CanBeUpgraded returns 0 when the next upgrade is allowed; 1 means the player level
            // is too low, and any other nonzero value sets the shown level to 0.
            int result = spellModel.CanBeUpgraded(slotGrade);
            bool canContinueUpgrading = (0 == result);

            if (!canContinueUpgrading)
            {
                if (1 == result) //NOT_HIGH_PLAYER_LEVEL
                {
                    requiredPlayerLevel = spellModel.requiredPlayerLevel;
                }
                else
                {
                    requiredPlayerLevel = 0;
                }
            }

            // Grade 3 is the top grade: the max label shows, the button hides, and
            // prices[slotGrade + 1] is read only below 3, since prices has four entries.
            maxLevelLabel.gameObject.SetActive(3 == slotGrade);
            if (canContinueUpgrading)
            {
                AvailableUpgradesChecker.thisStatic.MarkSpellRead(slot.id);   
            }
            upgradeSpellButton.gameObject.SetActive(3 != slotGrade);
            upgradeSpellButton.isEnabled = true;
            if (slotGrade != 3)
            {
                upgradeCrystalCostLabel.text = prices[slotGrade + 1].FormatNumber();
            }
                
            ToggleUpgradeButton(canContinueUpgrading);
            descriptionLabel.gameObject.SetActive(canContinueUpgrading);
            
            if (slotGrade != 3)
            {
                redBackground.gameObject.SetActive(!canContinueUpgrading);
                showButton.gameObject.SetActive(!canContinueUpgrading);
                restrictUpgradeLabel.gameObject.SetActive(!canContinueUpgrading);


            }
        }
        else
        {
            redBackground.gameObject.SetActive(true);
            showButton.gameObject.SetActive(true);
            restrictUpgradeLabel.gameObject.SetActive(true);
            upgradeSpellButton.gameObject.SetActive(false);
            descriptionLabel.gameObject.SetActive(false);



        }
		
		statsGrid.sorting = UIGrid.Sorting.Alphabetic;
		statsGrid.Reposition();
		
		textStatsGrid.sorting = UIGrid.Sorting.Alphabetic;
		textStatsGrid.Reposition();

		// Runs last so the restriction text uses the isAvailable and requiredPlayerLevel values
		// set above.
		OnLocalize();
	}
	
	private void Refresh_Heal() {
		// The three powers are summed. Total heal is sum times targetRepetitions, and the
		// heal-over-time total is sum times 30. Both are scaled by (100 + rank) percent, e.g. base
		// 50 with rank 20 gives 50 * 120 / 100 = 60.
		int deltaPower = (spellModel.magicalPower + spellModel.meleePower + spellModel.rangePower);
		int baseTotalHeal = deltaPower * spellModel.targetRepetitions;
		int baseTotalHot  = deltaPower * 30;
		
		int ratio = 100 + ranks[slotGrade];
		int totalHeal = baseTotalHeal * ratio / 100;
		int totalHot  = baseTotalHot  * ratio / 100;
		
		int maxRatio = 100 + ranks[3];
		int maxTotalHeal = baseTotalHeal * maxRatio / 100;
		int maxTotalHot  = baseTotalHot  * maxRatio / 100;

		// The slider is the logarithm of the scaled value in base the scaled grade-3 value, so it
		// reaches 1 at max grade. For example, totalHeal 1000 and maxTotalHeal 10000 give Log(10,
		// 100) = 0.5.
		heal1.slider.value = (float)System.Math.Log(totalHeal * 0.01, maxTotalHeal * 0.01);
		heal2.slider.value = (float)System.Math.Log(totalHot * 0.05, maxTotalHot * 0.05);

		// Any running animation is stopped before a new LerpSliderAnimation is added, and the mid
		// sprites are cleared so no earlier preview stays visible.
		var la1 = heal1.gameObject.GetComponent<LerpSliderAnimation>();
		if (la1 != null) {
			la1.StopAnimation();
		}
		var la2 = heal2.gameObject.GetComponent<LerpSliderAnimation>();
		if (la2 != null) {
			la2.StopAnimation();
		}
		
		heal1.midSprite.fillAmount = 0;
		heal2.midSprite.fillAmount = 0;

        // At max grade only the number is shown; below it, each bar animates from the current
        // grade's position and number to the next grade's.
        if (slotGrade == 3) // already upgraded
        {
			heal1.progressLabel.text = totalHeal.FormatNumber();
			heal2.progressLabel.text = totalHot.FormatNumber();
		} else {
			int nextRatio = 100 + ranks[slotGrade + 1];
			int nextTotalHeal = baseTotalHeal * nextRatio / 100;
			int nextTotalHot  = baseTotalHot  * nextRatio / 100;
			
			float startHealValue = (float)System.Math.Log(totalHeal * 0.01, maxTotalHeal * 0.01);
			float finalHealValue = (float)System.Math.Log(nextTotalHeal * 0.01, maxTotalHeal * 0.01);
							
			float startHealText = totalHeal;
			float finalHealText = nextTotalHeal;

			la1 = heal1.gameObject.AddComponent<LerpSliderAnimation>();
            la1.StartTownProgressBarAnimation(heal1, true, startHealValue, finalHealValue, startHealText, finalHealText);

            float startHotValue = (float)System.Math.Log(totalHot * 0.05, maxTotalHot * 0.05);
            float finalHotValue = (float)System.Math.Log(nextTotalHot * 0.05, maxTotalHot * 0.05);

			float startHotText = totalHot;
			float finalHotText = nextTotalHot;
			
			la2 = heal2.gameObject.AddComponent<LerpSliderAnimation>();
            la2.StartTownProgressBarAnimation(heal2, true, startHotValue, finalHotValue, startHotText, finalHotText);
		}
	}
	
	private void Refresh_Damage() {
        // The sign of the power sum is dropped before it is multiplied by aoeRepetitions, so the
        // damage shown is never negative.
        int baseDamage = spellModel.aoeRepetitions * Math.Abs(spellModel.magicalPower + spellModel.meleePower + spellModel.rangePower);
		
		int ratio = 100 + ranks[slotGrade];
		int damageInt = baseDamage * ratio / 100;
		
		int maxRatio = 100 + ranks[3];
		int maxDamage = baseDamage * maxRatio / 100;
		
		damage.slider.value = (float)System.Math.Log(damageInt * 0.1f, maxDamage * 0.1f);

		var la1 = damage.gameObject.GetComponent<LerpSliderAnimation>();
		if (la1 != null) {
			la1.StopAnimation();
		}

		damage.midSprite.fillAmount = 0;
        if (slotGrade == 3)
        {
			damage.progressLabel.text = damageInt.FormatNumber();
		} else {
			int nextRatio = 100 + ranks[slotGrade + 1];
			int nextDamageInt = baseDamage * nextRatio / 100;
			
			float startDmgValue = (float)System.Math.Log(damageInt * 0.1f, maxDamage * 0.1f);
			float finalDmgValue = (float)System.Math.Log(nextDamageInt * 0.1f, maxDamage * 0.1f);

			float startDmgText = damageInt;
			float finalDmgText = nextDamageInt;
			
			la1 = damage.gameObject.AddComponent<LerpSliderAnimation>();
            la1.StartTownProgressBarAnimation(damage, true, startDmgValue, finalDmgValue, startDmgText, finalDmgText);
		}
	}
	
	private void Refresh_Shield() {
		int baseCooldown = spellModel.cooldown;
        int ratio = 100 + ranks[slotGrade];
		// The cooldown is scaled by (100 + rank) percent, its sign is dropped, and it is divided
		// by 30 with integer truncation. For example, a base of 300 at rank 0 gives 10.
		int finalCooldownInt = Math.Abs(baseCooldown * ratio / 100) / 30;

		shield.slider.value = shieldCooldownValues[slotGrade];

		var la1 = shield.gameObject.GetComponent<LerpSliderAnimation>();
		if (la1 != null) {
			la1.StopAnimation();
		}
		
		shield.midSprite.fillAmount = 0;
        if (slotGrade == 3)
        {
            shield.progressLabel.text =  string.Format("{0} sec.", finalCooldownInt);
		} else {
			int nextRation = 100 + ranks[slotGrade + 1];
            int nextFinalCooldownInt = Math.Abs(baseCooldown * nextRation / 100) / 30;
            // Shown as the current value minus the gain at the next grade; with a next ratio of
            // 80, 300 gives 240 / 30 = 8, so the label reads "10 - 2 sec.".
            shield.progressLabel.text =  string.Format("{0} - {1} sec.", finalCooldownInt, finalCooldownInt - nextFinalCooldownInt);

			float startCdValue = (float)shieldCooldownValues[slotGrade];
			float finalCdValue = (float)shieldCooldownValues[slotGrade + 1];

			// The text values are 0 because the label was already set above and the animation only
			// needs to move the slider.
			float startCdText  = 0;
			float finalCdText  = 0;
			
			la1 = shield.gameObject.AddComponent<LerpSliderAnimation>();			
            la1.StartTownProgressBarAnimation(shield, true, startCdValue, finalCdValue, startCdText, finalCdText);
		}
	}
	
	private void Refresh_Freeze() {
        // The freeze strength is 100 minus the scaled remainder. For example, magicalPower 40
        // gives a remainder of 60; with rank 20 that is 60 * 120 / 100 = 72, so the percent is 28.
        int baseMagicPowerPercent = 100 - spellModel.magicalPower;
		
		int ratio = 100 + ranks[slotGrade];
        int percentInt = 100 - (baseMagicPowerPercent * ratio) / 100;

		int maxRatio = 100 + ranks[3];
        int maxPercentInt = 100 - (baseMagicPowerPercent * maxRatio) / 100;
		
		// 1.0f makes this float division, so the slider is the current percent as a fraction of
		// the grade-3 percent.
		freeze.slider.value = 1.0f * percentInt / maxPercentInt;

		var la1 = freeze.gameObject.GetComponent<LerpSliderAnimation>();
		if (la1 != null) {
			la1.StopAnimation();
		}

		freeze.midSprite.fillAmount = 0;
        if (slotGrade == 3)
        {
			freeze.progressLabel.text = string.Format("{0}%", percentInt);
		} else {
			int nextRatio = 100 + ranks[slotGrade + 1];
            int nextPercenttInt =  100 - (baseMagicPowerPercent * nextRatio) / 100;

            // The label shows the current percent plus the gain at the next grade.
            freeze.progressLabel.text = string.Format("{0} + {1}%", percentInt, nextPercenttInt - percentInt);

			float startFreezeValue = 1.0f * percentInt / maxPercentInt;
			float finalFreezeValue = 1.0f * nextPercenttInt / maxPercentInt;
			
			float startFreezeText = 0;
			float finalFreezeText = 0;
			
			la1 = freeze.gameObject.AddComponent<LerpSliderAnimation>();			
            la1.StartTownProgressBarAnimation(freeze, true, startFreezeValue, finalFreezeValue, startFreezeText, finalFreezeText);
		}
	}
	
	/// <summary>
	/// Drains the current spell's bars toward 0 and disables the upgrade button. The animation
	/// completion callback calls Refresh(false); for heal only the heal2 animation has one. Like
	/// the star tween's callback, it redraws only once serverUpgradeSuccess is also set.
	/// </summary>
	private void StartUpgradeAnimation() {
		upgradeSpellButton.isEnabled = false;
		
		float startProgressValue = 0.0f;
		float endProgressValue = 0.0f;
		
		float startProgressText = 0.0f;
		float endProgressText = 0.0f;

		switch (slot.id) {
			case 1:
			{
				startProgressValue = heal1.slider.value;
				startProgressText  = heal1.midSprite.fillAmount;
				
				var la1 = heal1.gameObject.GetComponent<LerpSliderAnimation>();
				if (la1 != null) {
					la1.StopAnimation();
				}
				la1 = heal1.gameObject.AddComponent<LerpSliderAnimation>();
                la1.StartTownProgressBarAnimation(heal1, false, startProgressValue, startProgressText, endProgressValue, endProgressText);
				
				startProgressValue = heal2.slider.value;
				startProgressText  = heal2.midSprite.fillAmount;
				endProgressValue = 0.0f;
				endProgressText = 0.0f;
				
                var la2 = heal2.gameObject.GetComponent<LerpSliderAnimation>();
				if (la2 != null) {
					la2.StopAnimation();
				}
				la2 = heal2.gameObject.AddComponent<LerpSliderAnimation>();
                la2.StartTownProgressBarAnimation(heal2, false, startProgressValue, startProgressText, endProgressValue, endProgressText,
                    () => {
                        Refresh(false);
                    }
                );
			}
			break;
			
			case 2:
			{
				startProgressValue = damage.slider.value;
				startProgressText  = damage.midSprite.fillAmount;
				
                var la1 = damage.gameObject.GetComponent<LerpSliderAnimation>();
				if (la1 != null) {
					la1.StopAnimation();
				}
				la1 = damage.gameObject.AddComponent<LerpSliderAnimation>();
                la1.StartTownProgressBarAnimation(damage, false, startProgressValue, startProgressText, endProgressValue, endProgressText,
                    () => {
                        Refresh(false);
                    }
                );
			}
			break;
			
			case 3:
			{
				startProgressValue = shield.slider.value;
				startProgressText  = shield.midSprite.fillAmount;
				
                var la1 = shield.gameObject.GetComponent<LerpSliderAnimation>();
				if (la1 != null) {
					la1.StopAnimation();
				}
				la1 = shield.gameObject.AddComponent<LerpSliderAnimation>();
                la1.StartTownProgressBarAnimation(shield, false, startProgressValue, startProgressText, endProgressValue, endProgressText,
                    () => {
                        Refresh(false);
                    }
                );
			}			
			break;
			
			case 4:
			{
				startProgressValue = freeze.slider.value;
				startProgressText  = freeze.midSprite.fillAmount;
				
                var la1 = freeze.gameObject.GetComponent<LerpSliderAnimation>();
				if (la1 != null) {
					la1.StopAnimation();
				}
				la1 = freeze.gameObject.AddComponent<LerpSliderAnimation>();
                la1.StartTownProgressBarAnimation(freeze, false, startProgressValue, startProgressText, endProgressValue, endProgressText,
                    () => {
                        Refresh(false);
                    }
                );
			}			
			break;
		}
	}

	#region Command Actions
	/// <summary>
	/// Nothing happens at max grade. The cost for the next grade is checked against the local
	/// crystal count before any command runs.
	/// </summary>
	private void UpgradeSpell(GameObject owner) {
		if (slotGrade >= 3) {
			return;
		}

		int costCrystals = prices [slotGrade + 1];
		int tempCrystals = models.user.UserModel.Instance.wallet.crystal - costCrystals;
		if(tempCrystals >=0)
		{
			SpellUpgradeCommand cmd = new SpellUpgradeCommand(slot.id, slotGrade + 1);
			// Inside the first callback passed to Run, the grade is raised locally first, so
			// stars[slotGrade - 1] is the new star: going from grade 1 to 2 pops stars[1].
			cmd.Run(() => {
				upgradeSpellButton.isEnabled = false;

				SetSlotGrade(slotGrade + 1);
				GameObject starObject = stars[slotGrade - 1].gameObject;
				starObject.transform.localScale = Vector3.zero;
				starObject.SetActive(true);
				var tween = TweenScale.Begin(starObject, 1, Vector3.one);
				// The curve overshoots to 1.15 halfway through, then settles at full scale.
				tween.animationCurve = new AnimationCurve(new Keyframe(0, 0), new Keyframe(0.5f, 1.15f), new Keyframe(0.95f, 1), new Keyframe(1, 1));
                EventDelegate.Add(tween.onFinished, () => {
					upgradeAnimationFinished = true;
					Refresh (false);
				}, true);

				StartUpgradeAnimation();
				return true;
			}, (result) => {
				// This is one of the two flags Refresh(false) waits for; the other is set when the
				// star tween finishes.
				serverUpgradeSuccess = true;
				PlayerTownStructure.thisStatic.ResourceCountUpdate (models.user.UserModel.Instance.wallet);
				Refresh();

				if (models.user.UserModel.Instance != null  &&  !PlayerTownStructure.IsTutorial  &&  !models.user.UserModel.Instance.tester)
                {
                    DevToDevSDK.InAppPurchase("upgrade", "spell", 1, costCrystals, "crystals");
                }
			}, (error) => {
                // On error the grade is reloaded from the slot and a forced Refresh redraws the
                // window, which also clears both upgrade flags.
                this.SetSlotGrade();
				Refresh(true);
				error.Show();
			});

		} else {
			// The shortfall is passed as a positive number, e.g. 30 crystals against a cost of 50
			// gives tempCrystals -20, so 20 is passed.
			PlayerTownStructure.thisStatic.showMeHow.SetBuyCrystals(-tempCrystals);
		}
	}
	
	#endregion
	
	private void ToggleUpgradeButton(bool on)
	{
		upgradeSpellButton.isEnabled = on;

        // When the button is disabled its child labels are dimmed to alpha 0.45.
        foreach (UILabel label in upgradeSpellButton.GetComponentsInChildren<UILabel>())
            label.alpha = on ? 1f : .45f;
	}
	
	private void OnLocalize()
	{
		// OnEnable can run before Set has chosen a spell, so there is nothing to localize yet.
		if (slot == null)
			return;

		// The localization keys come from the upper-cased SpellName enum name for the slot id, so
		// each id needs matching CAPTION and DESCRIPTION keys.
		string spellNameForCaption = ((models.content.SpellName) slot.id).ToString().ToUpper();

		string spellCaptionKey = string.Format("SPELL_CAPTION_{0}", spellNameForCaption);
		
		if (windowsPanel == null) {
			windowsPanel = GameObject.FindObjectOfType<WindowsPanel>();
		}
		windowsPanel.sharedGroup.headerLabel.text = Localization.Get(spellCaptionKey);

		string spellDescriptionKey = string.Format("SPELL_DESCRIPTION_{0}", spellNameForCaption);
		descriptionLabel.text = Localization.Get(spellDescriptionKey);

        // The restriction text names the player level when the tower grade is enough, and the
        // required tower grade when it is not.
        if (isAvailable)
        {
            restrictUpgradeLabel.text = string.Format(Localization.Get("REQUIRES_NTH_LEVEL"), requiredPlayerLevel);
        }
        else
        {
            restrictUpgradeLabel.text = string.Format(Localization.Get("REQUIRES_NTH_LEVEL_OF_SPELLTOWER"), spellModel.RequiredSpellTowerGrade);
        }
	}
}
