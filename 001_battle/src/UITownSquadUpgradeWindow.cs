/*
 * Shows one defense squad's morale grade as a progress bar, animates the gain the next grade would
 * bring, and buys that grade with gold. SetSquadIndex picks the squad and redraws the window. A
 * click checks the wallet; if gold is short, it opens the buy-resources dialog, whose callback
 * checks the crystals left before the upgrade command is sent. On success the bar animates away,
 * Refresh runs when that animation ends, town totals are updated, and the purchase is reported to
 * DevToDev using the gold and crystal amounts stored at click time.
 */
using DevToDev;
using models.content;
using models.user;
using models.user.defense;
using UnityEngine;

public class UITownSquadUpgradeWindow : MonoBehaviour
{
	public UITownProgressBar squadSizeBar;
	public UILabel maxGradeLabel;
	public UIButton upgradeButton;
	public UILabel goldLabel;

	private int squadIndex;
	private UIEventListener buttonEventListener;
	private int goldCost;
	private int spentGold;
	private int spentCrystals;
	private WindowsPanel windowsPanel;

	public void SetSquadIndex(int newSquadIndex)
	{
		squadIndex = newSquadIndex;
		Refresh();
	}

	public void Refresh()
	{
		var squads = UserModel.Instance.defense.waves;
		if (squads.Count <= squadIndex)
		{
			return;
		}

		var wm = WavesModel.Instance;
		var squadGrade = squads[squadIndex].moraleGrade;
		var moraleGrades = wm.moralePerGrade.Count;
		// Grades are 1-based indexes into moralePerGrade, and nextGrade is clamped so that at the
		// top grade it equals the current one. With 5 grades and grade 3, old size is
		// moralePerGrade[2], next is [3] and max is [4].
		var nextGrade = Mathf.Min(squadGrade + 1, moraleGrades);
		var squadOldSize = wm.moralePerGrade[squadGrade - 1];
		var squadMaxSize = wm.moralePerGrade[moraleGrades - 1];
		var nextSquadSize = wm.moralePerGrade[nextGrade - 1];

		// Sets the bar statically first, so the bar is correct even when the grade is already the
		// top one and no animation is started.
		squadSizeBar.slider.value = 1f * squadOldSize / squadMaxSize;
		var sbAnim = squadSizeBar.GetComponent<LerpSliderAnimation>();
		if (sbAnim != null)
		{
			sbAnim.StopAnimation();
		}
		squadSizeBar.midSprite.fillAmount = 0f;

		// The price is read at index squadGrade, one past the index used for the current size, so
		// grade 3 costs moraleGoldPerGrade[3].
		goldCost = wm.moraleGoldPerGrade[squadGrade];
		goldLabel.text = goldCost.FormatNumber();
		maxGradeLabel.gameObject.SetActive(squadGrade == moraleGrades);
		upgradeButton.isEnabled = true;
		upgradeButton.gameObject.SetActive(squadGrade != moraleGrades);

		if (squadGrade == moraleGrades)
		{
			squadSizeBar.progressLabel.text = squadOldSize.ToString();
		}
		else
		{
			float from = 1f * squadOldSize / squadMaxSize;
			float to = 1f * nextSquadSize / squadMaxSize;
			squadSizeBar.progressLabel.text = string.Format("{0} + {1}", squadOldSize, nextSquadSize - squadOldSize);

			{
				const float fromValue = 0;
				const float toValue = 0;

				// A fresh animation component is added on each refresh; the previous one was
				// stopped above.
				sbAnim = squadSizeBar.gameObject.AddComponent<LerpSliderAnimation>();
				sbAnim.StartTownProgressBarAnimation(squadSizeBar, true, from, to, fromValue, toValue, 0.7f);
			}
		}
	}

	private void Awake()
	{
		windowsPanel = FindObjectOfType<WindowsPanel>();
		buttonEventListener = upgradeButton.gameObject.GetOrAddComponent<UIEventListener>();
		buttonEventListener.onClick += UpgradeSquad;
	}

	private void UpgradeSquad(GameObject owner)
	{
		var wallet = UserModel.Instance.wallet;

		// check resources
		var needGold = goldCost - wallet.gold;

		// A positive value is the shortfall: cost 500 with 320 gold gives needGold 180, and all
		// 320 gold is counted as spent.
		if (needGold > 0)
		{
			// need only gold
			spentGold = wallet.gold;
			// The value SetBuyResources returns is stored as the crystals spent, for the analytics
			// report after success.
			spentCrystals=  PlayerTownStructure.thisStatic.showMeHow.SetBuyResources(needGold, 0, 0, 0,
			() => ConvertWindowCallback(needGold));
		}
		else
		{
			spentGold = goldCost;
			spentCrystals = 0;
			UpgradeSquadCommand();
		}
	}

	private void ConvertWindowCallback(int needGold)
	{
		// A negative remainder is the crystal shortfall, which is passed as a positive amount to
		// the crystal purchase dialog.
		var remainedCrystals = ProjectSettingsDbResources.GetRemainedCrystalsAfterExchange(needGold, 0, 0, 0);
		if (remainedCrystals >= 0)
		{
			UpgradeSquadCommand();
		}
		else
		{
			PlayerTownStructure.thisStatic.showMeHow.SetBuyCrystals(-remainedCrystals);
		}
	}

	private void UpgradeSquadCommand()
	{
		var squads = UserModel.Instance.defense.waves;
		// Index and grade are checked again here because this also runs from the exchange
		// callback; a squad already at the top grade sends nothing.
		if (squads.Count <= squadIndex || squads[squadIndex] == null)
		{
			return;
		}

		var squad = squads[squadIndex];
		if (squad.moraleGrade >= WavesModel.Instance.moralePerGrade.Count)
		{
			return;
		}

		// The command takes a 1-based squad number and the target grade.
		var command = new WaveUpgradeCommand(squadIndex + 1, squad.moraleGrade + 1);
		command.Run(() => true, result =>
		{
			upgradeButton.isEnabled = false;
			float sv = 0;
			float ss = 0;
			float sw = 0;
			float fv = 0;

			sv = squadSizeBar.slider.value;
			ss = squadSizeBar.midSprite.fillAmount;

			var sbAnim = squadSizeBar.GetComponent<LerpSliderAnimation>();
			if (sbAnim != null)
			{
				sbAnim.StopAnimation();
			}

			sbAnim = squadSizeBar.gameObject.AddComponent<LerpSliderAnimation>();
			// Animates from the bar's current values, then calls Refresh so the window redraws for
			// the new grade.
			sbAnim.StartTownProgressBarAnimation(squadSizeBar, false, sv, ss, sw, fv, 0.7f, Refresh);

			PlayerTownStructure.thisStatic.garrisonUnits.RefreshTotalMorale();
			PlayerTownStructure.thisStatic.ResourceCountUpdate(UserModel.Instance.wallet);

			// Внутриигровая покупка
			DevToDevSDK.InGamePurchase("upgrade", "troops", 1, spentGold, "gold");
			// Crystals are reported only when the exchange used some.
			if (spentCrystals > 0)
			{
				// Внутриигровая покупка (за реальные)
				DevToDevSDK.InGamePurchase("upgrade", "troops", 0, spentCrystals, "crystals");
			}
		}, error => error.Show());
	}

	private void OnEnable()
	{
		OnLocalize();
	}

	private void OnLocalize()
	{
		// Does nothing until Awake has found a WindowsPanel.
		if ( windowsPanel == null )
			return;
		var squads = UserModel.Instance.defense.waves;
		var squadGrade = squads[squadIndex].moraleGrade;
		var moraleGrades = WavesModel.Instance.moralePerGrade.Count;
		// The caption shows the grade plus one, capped so that at the top grade of 5 it shows 6.
		windowsPanel.sharedGroup.headerLabel.text = string.Format(Localization.Get("WINDOW_CAPTION_SQUAD_UPGRADE"), Mathf.Min(squadGrade, moraleGrades) + 1);
	}
}
