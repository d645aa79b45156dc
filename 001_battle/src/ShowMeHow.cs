/*
 * Runs one modal mentor popup that is reused for tutorial text and for confirm, buy and reward
 * dialogs. Each public Set… method follows the same path: DisableAll hides every sub-panel, the
 * method turns on one sub-panel, TweenAppear fades the whole object in, then labels and callbacks
 * are filled, the block widget and mentor sprite are shown, and the object is activated.
 * Activating the object runs OnEnable, which turns off input on the first town, defense or battle
 * camera it finds. Deactivating it runs OnDisable, which turns that input back on and fires, once,
 * the callback stored by SetPlainText. The static UpdateResourcesDepth moves chosen HUD resource
 * counters into or out of the HUD's resources panel and sets that panel's depth.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

// All Tutorial/ShowMeHow messages
public class ShowMeHow : MonoBehaviour
{
// constants
	const string mentorMaleSpriteName = "mentor_telaydah";
	const string mentorFemaleSpriteName = "mentor_adriana";
	const int tooltipLabelTopPadding = 20;
	const int tooltipLabelBottomPadding = 24;
	const int tooltipLabelLeftPadding = 45;
	const int tooltipLabelRightPadding = 25;
// constants

// fields
	public UIWidget block;
	/// <summary>
	/// SetMentorSprite rebuilds its anchors on each call. It is also the anchor target of the text
	/// label in SetPlainText_Size.
	/// </summary>
	public UISprite mentor;
	public UILabel mentorName;
	/// <summary>
	/// Its parent object is the plain-text bubble. DisableAll hides it, and only SetPlainText shows
	/// it again. Its anchors follow the text label.
	/// </summary>
	public UISprite background;
	public UILabel text;
	
	/// <summary>
	/// DisableAll skips any of these that is null. Each Set… method uses its own panel without a
	/// null check, so a popup kind must only be requested when its panel is assigned.
	/// </summary>
	public ShowMeHow_BuyResources buyResources;
	public ShowMeHow_BuyCrystals buyCrystals;
	public ShowMeHow_YesNo yesNo;
	public ShowMeHow_ConfirmTowerSell confirmTowerSell;
	public ShowMeHow_SocialReward socialReward;
	public ShowMeHow_SocialLike socialLike;
	public ShowMeHow_FinishUpgrade finish;
	public ShowMeHow_BuyShield buyShield;
	public ShowMeHow_DestroyShield destroyShield;
	public ShowMeHow_ConfirmUpgrade confirmUpgrade;
	public ShowMeHow_ConfirmBuy confirmBuy;
	public ShowMeHow_UpgradeRestricted upgradeRestricted;
	
	/// <summary>
	/// Only SetPlainText writes this, storing null when no callback is given. OnDisable invokes it
	/// once and then clears it. The other Set… methods leave it unchanged, so a pending callback
	/// survives a switch to another panel while the popup stays open.
	/// </summary>
	Action callbackOnDisable;
// fields

// helper
	public static void UpdateResourcesDepth(int gold, int food, int wood, int stone, int crystal, int depth)
	{
		if (null != PlayerTownStructure.thisStatic)
		{
			var cte_gold = PlayerTownStructure.thisStatic.gold.GetComponentInChildren<UIButton>();
			cte_gold.collider.enabled = (gold <= 0);
			var cte_iron = PlayerTownStructure.thisStatic.iron.GetComponentInChildren<UIButton>();
			cte_iron.collider.enabled = (food <= 0);
			var cte_wood = PlayerTownStructure.thisStatic.wood.GetComponentInChildren<UIButton>();
			cte_wood.collider.enabled = (wood <= 0);
			var cte_stone = PlayerTownStructure.thisStatic.stone.GetComponentInChildren<UIButton>();
			cte_stone.collider.enabled = (stone <= 0);
			var cte_crystals = PlayerTownStructure.thisStatic.crystals.GetComponentInChildren<UIButton>();
			cte_crystals.collider.enabled = (crystal <= 0);
			
			// The counters are switched off before reparenting and the depth change, then switched
			// back on, so each one runs OnEnable again under its new parent.
			PlayerTownStructure.thisStatic.gold.gameObject.SetActive(false);
			PlayerTownStructure.thisStatic.iron.gameObject.SetActive(false);
			PlayerTownStructure.thisStatic.wood.gameObject.SetActive(false);
			PlayerTownStructure.thisStatic.stone.gameObject.SetActive(false);
			PlayerTownStructure.thisStatic.crystals.gameObject.SetActive(false);
			
			if (gold > 0)
				PlayerTownStructure.thisStatic.gold.transform.parent = PlayerTownStructure.thisStatic.resourcesPanel.transform;
			else
				PlayerTownStructure.thisStatic.gold.transform.parent = PlayerTownStructure.thisStatic.resourcesPanel.transform.parent;
			if (food > 0)
				PlayerTownStructure.thisStatic.iron.transform.parent = PlayerTownStructure.thisStatic.resourcesPanel.transform;
			else
				PlayerTownStructure.thisStatic.iron.transform.parent = PlayerTownStructure.thisStatic.resourcesPanel.transform.parent;
			if (wood > 0)
				PlayerTownStructure.thisStatic.wood.transform.parent = PlayerTownStructure.thisStatic.resourcesPanel.transform;
			else
				PlayerTownStructure.thisStatic.wood.transform.parent = PlayerTownStructure.thisStatic.resourcesPanel.transform.parent;
			if (stone > 0)
				PlayerTownStructure.thisStatic.stone.transform.parent = PlayerTownStructure.thisStatic.resourcesPanel.transform;
			else
				PlayerTownStructure.thisStatic.stone.transform.parent = PlayerTownStructure.thisStatic.resourcesPanel.transform.parent;
			if (crystal > 0)
				PlayerTownStructure.thisStatic.crystals.transform.parent = PlayerTownStructure.thisStatic.resourcesPanel.transform;
			else
				PlayerTownStructure.thisStatic.crystals.transform.parent = PlayerTownStructure.thisStatic.resourcesPanel.transform.parent;
			
			PlayerTownStructure.thisStatic.resourcesPanel.depth = depth;
			
			PlayerTownStructure.thisStatic.gold.gameObject.SetActive(true);
			PlayerTownStructure.thisStatic.iron.gameObject.SetActive(true);
			PlayerTownStructure.thisStatic.wood.gameObject.SetActive(true);
			PlayerTownStructure.thisStatic.stone.gameObject.SetActive(true);
			PlayerTownStructure.thisStatic.crystals.gameObject.SetActive(true);
		}
		else
		{
			// Without a town structure, only the defense HUD outside battle is touched. Here only
			// the crystal amount matters, nothing is reparented, and the panel simply takes the
			// new depth.
			if (null != DefenseConstructorHUD.instance && !DefenseSceneReferences.is_battle)
			{				
				var cte_crystals = DefenseConstructorHUD.instance.crystal.GetComponentInChildren<UIButton>();
				cte_crystals.collider.enabled = (crystal <= 0);
				
				DefenseConstructorHUD.instance.wood.gameObject.SetActive(false);
				DefenseConstructorHUD.instance.stone.gameObject.SetActive(false);
				DefenseConstructorHUD.instance.crystal.gameObject.SetActive(false);
				
				DefenseConstructorHUD.instance.resourcesPanel.depth = depth;
				
				DefenseConstructorHUD.instance.wood.gameObject.SetActive(true);
				DefenseConstructorHUD.instance.stone.gameObject.SetActive(true);
				DefenseConstructorHUD.instance.crystal.gameObject.SetActive(true);
			}
		}
	}
// helper

// methods
	void DisableAll()
	{
		// Hides the plain-text bubble and every assigned sub-panel so the caller can then show
		// just one. It leaves block, the mentor sprite and this object itself as they are.
		background.cachedTransform.parent.gameObject.SetActive(false);
		if (buyResources != null)
			buyResources.gameObject.SetActive(false);
		if (buyCrystals != null)
			buyCrystals.gameObject.SetActive(false);
		if (yesNo != null)
			yesNo.gameObject.SetActive(false);
		if (confirmTowerSell != null)
			confirmTowerSell.gameObject.SetActive(false);
		if (socialReward != null)
			socialReward.gameObject.SetActive(false);
		if (socialLike != null)
			socialLike.gameObject.SetActive(false);
		if (finish != null)
			finish.gameObject.SetActive(false);
		if (buyShield != null)
			buyShield.gameObject.SetActive(false);
		if (destroyShield != null)
			destroyShield.gameObject.SetActive(false);
		if (confirmUpgrade != null)
			confirmUpgrade.gameObject.SetActive(false);
		if (confirmBuy != null)
			confirmBuy.gameObject.SetActive(false);
		if (upgradeRestricted!=null)
			upgradeRestricted.gameObject.SetActive(false);
	}

	void TweenAppear()
	{
		// Fades this object's alpha from 0 to 1 over 0.3 seconds. ignoreTimeScale keeps the fade
		// running when Time.timeScale is 0. Clearing onFinished drops handlers left on the reused
		// tween by earlier runs.
		TweenAlpha tween_alpha = TweenAlpha.Begin(gameObject, 0.3f, 1);
		tween_alpha.from = 0;
		tween_alpha.ignoreTimeScale = true;
		tween_alpha.style = UITweener.Style.Once;
		tween_alpha.onFinished.Clear();
	}
// methods

// !
	public void SetPlainText(Tutorial.TooltipMentor tooltip_mentor, Tutorial.TooltipMentorPosition tooltip_mentor_position, float textShiftY, Action callback = null)
	{
		// Shows whatever string the text label already holds, so the caller must set text.text
		// before calling; this method only lays it out and colours it.
		DisableAll();
		background.cachedTransform.parent.gameObject.SetActive(true);
		TweenAppear();

		var hide_on_click = block.GetOrAddComponent<ShowMeHow_HideOnClick>();
		hide_on_click.removeOnClick = true;
		block.cachedGameObject.SetActive(true);
		SetMentorSprite(tooltip_mentor, tooltip_mentor_position);
		// Sizing runs before the colour tags are added, so printedSize is measured on the text as
		// the caller set it.
		SetPlainText_Size(tooltip_mentor, tooltip_mentor_position, textShiftY);
		text.text = "[373737]" + text.text;
		// Any {COLOUR1} placeholder in the text becomes a second colour tag, so that part prints
		// in a different colour from the rest.
		text.text = text.text.Replace("{COLOUR1}", "[1C5490]");
		gameObject.SetActive(true);
		// Stored last. It runs from OnDisable when the popup is hidden.
		callbackOnDisable = callback;
	}

	/// <summary>
	/// Here text is a localization key resolved through Localization.Get, whereas
	/// SetUpgradeRestricted shows its text exactly as given. The back-reference lets the panel
	/// reach this popup.
	/// </summary>
	public void SetYesNo(string text, Action callback)
	{
		DisableAll();
		yesNo.gameObject.SetActive(true);
		yesNo.showMeHow = this;
		TweenAppear();

		yesNo.label.text = Localization.Get(text);
		yesNo.callback = callback;
		
		block.cachedGameObject.SetActive(true);
		SetMentorSprite(Tutorial.TooltipMentor.female, Tutorial.TooltipMentorPosition.left);
		gameObject.SetActive(true);
	}

	/// <summary>
	/// Passes the refund amounts to the panel and stores the callback for the panel to invoke.
	/// </summary>
	public void ConfirmTowerSell(int stone, int wood, Action callback)
	{
		DisableAll();
		confirmTowerSell.gameObject.SetActive(true);
		confirmTowerSell.showMeHow = this;
		TweenAppear();

		confirmTowerSell.SetResources(stone, wood);
		confirmTowerSell.callback = callback;
		
		block.cachedGameObject.SetActive(true);
		SetMentorSprite(Tutorial.TooltipMentor.female, Tutorial.TooltipMentorPosition.left);
		gameObject.SetActive(true);
	}

	// returns ceil
	public int SetBuyResources(int gold, int food, int wood, int stone, Action callback)
	{
		DisableAll();
		var pause = buyResources.GetOrAddComponent<PauseOnEnableRestoreOnDisable>();
		buyResources.gameObject.SetActive(true);
		buyResources.showMeHow = this;

		// The crystal amount of 1 keeps the crystal button disabled and its counter under the
		// panel alongside the positive resources. The panel depth becomes 15.
		UpdateResourcesDepth(gold, food, wood, stone, 1, 15);

		TweenAppear();

		var ceil = ProjectSettingsDbResources.GetCrystalsPrice(gold, food, wood, stone);
		buyResources.crystalsValue.text = ceil.ToString();
		buyResources.callback = callback;

		// Index 0 to 3 means gold, food, wood, stone. The index selects both the bigIcons entry
		// and the anchor case below.
		var values = new int[] { gold, food, wood, stone };
		// Only the first two positive amounts in that order are kept, and the list is then
		// reversed. Example: gold 0, food 50, wood 20, stone 10 keeps [1,2], which reverses to
		// [2,1], so wood goes in slot 1, food in slot 2, and stone is not shown.
		var non_zero_indRevOrd = new List<int>();
		for (int i = 0; i < values.Length; ++i)
		{
			if (values[i] > 0 && non_zero_indRevOrd.Count < 2)
				non_zero_indRevOrd.Add(i);
		}
		non_zero_indRevOrd.Reverse();
		
		// Slot 2 starts hidden and is shown only when a second amount exists. With no positive
		// amount, slot 1 keeps whatever icon and text it had before.
		buyResources.resource2Value.gameObject.SetActive(false);

		if (non_zero_indRevOrd.Count > 0)
		{
			buyResources.resource1Sprite.spriteName = ProjectSettingsDbResources.bigIcons[non_zero_indRevOrd[0]];
			buyResources.resource1Value.text = values[non_zero_indRevOrd[0]].FormatNumber();
		}
		if (non_zero_indRevOrd.Count > 1)
		{
			buyResources.resource2Value.gameObject.SetActive(true);
			buyResources.resource2Sprite.spriteName = ProjectSettingsDbResources.bigIcons[non_zero_indRevOrd[1]];
			buyResources.resource2Value.text = values[non_zero_indRevOrd[1]].FormatNumber();
		}
		
		// Each resource index gets its own anchor offsets for the icon in whichever slot it
		// occupies.
		for (int i = 0; i < non_zero_indRevOrd.Count; ++i)
		{
			var current_sprite = i == 0 ? buyResources.resource1Sprite : buyResources.resource2Sprite;
			switch (non_zero_indRevOrd[i])
			{
				case 0: // gold
					current_sprite.leftAnchor.Set(0f, -40f);
					current_sprite.rightAnchor.Set(0f, -6f);
					current_sprite.bottomAnchor.Set(0f, 0f);
					current_sprite.topAnchor.Set(1f, 7f);
					break;
					
				case 1: // food
					current_sprite.leftAnchor.Set(0f, -45f);
					current_sprite.rightAnchor.Set(0f, -4f);
					current_sprite.bottomAnchor.Set(0f, -7f);
					current_sprite.topAnchor.Set(1f, 5f);
					break;
					
				case 2: // wood
					current_sprite.leftAnchor.Set(0f, -52f);
					current_sprite.rightAnchor.Set(0f, -4f);
					current_sprite.bottomAnchor.Set(0f, -2f);
					current_sprite.topAnchor.Set(1f, 4f);
					break;

				case 3: // stone
					current_sprite.leftAnchor.Set(0f, -52f);
					current_sprite.rightAnchor.Set(0f, -4f);
					current_sprite.bottomAnchor.Set(0f, -5f);
					current_sprite.topAnchor.Set(1f, 7f);
					break;
			}
		}
	
		// With two slots, the total width is w1 + w2 + 65. Slot 2 is placed 65 past the end of
		// slot 1, and the grid is moved left from x=92 by half the total to centre it. Example: w1
		// 40 and w2 30 give width 135, slot 2 at slot 1's x plus 105, and the grid at 24.5. A
		// hidden or zero-width slot 2 counts as absent.
		float width1 = buyResources.resource1Value.printedSize.x;
		float width2 = buyResources.resource2Value.gameObject.activeSelf ? buyResources.resource2Value.printedSize.x : 0;
		float width = width2 == 0 ? width1 : width1 + width2 + 65 /* between icons */;
		buyResources.resource2Value.gameObject.transform.localPosition = new Vector3(buyResources.resource1Value.gameObject.transform.localPosition.x + width1 + 65, buyResources.resource2Value.gameObject.transform.localPosition.y, buyResources.resource2Value.gameObject.transform.localPosition.z);
		buyResources.resourceGrid.transform.localPosition = new Vector3(92f - width / 2f, 2, 0);

		block.cachedGameObject.SetActive(true);
		SetMentorSprite(Tutorial.TooltipMentor.female, Tutorial.TooltipMentorPosition.left);
		gameObject.SetActive(true);
		
		return ceil;
	}

	/// <summary>
	/// amount is the shortfall shown in lackValue. No callback is stored.
	/// </summary>
	public void SetBuyCrystals(int amount)
	{
		DisableAll();
		var pause = buyCrystals.gameObject.GetOrAddComponent<PauseOnEnableRestoreOnDisable>();
		buyCrystals.gameObject.SetActive(true);
		TweenAppear();

		buyCrystals.lackValue.text = amount.FormatNumber();
		
		block.cachedGameObject.SetActive(true);
		SetMentorSprite(Tutorial.TooltipMentor.female, Tutorial.TooltipMentorPosition.left);
		gameObject.SetActive(true);
	}

	public void SetBuyShield(int amount)
	{
		DisableAll();
		buyShield.gameObject.SetActive(true);
		// The same fade as TweenAppear, written out here. amount is shown as the shield price.
		TweenAlpha tween_alpha = TweenAlpha.Begin(gameObject, 0.3f, 1);
		tween_alpha.from = 0;
		tween_alpha.ignoreTimeScale = true;
		tween_alpha.style = UITweener.Style.Once;
		tween_alpha.onFinished.Clear();

		buyShield.crystalsLabel.text = amount.FormatNumber();
		
		block.cachedGameObject.SetActive(true);
		SetMentorSprite(Tutorial.TooltipMentor.female, Tutorial.TooltipMentorPosition.left);
		gameObject.SetActive(true);
	}

	public void SetDestroyShield(Action callback)
	{
		DisableAll();
		destroyShield.gameObject.SetActive(true);
		TweenAppear();

		// The panel invokes the stored callback.
		destroyShield.callback = callback;
		
		block.cachedGameObject.SetActive(true);
		SetMentorSprite(Tutorial.TooltipMentor.female, Tutorial.TooltipMentorPosition.left);
		gameObject.SetActive(true);
	}

	public void SetConfirmUpgrade(int stoneValue, int woodValue, int goldValue, Action callback)
	{
		DisableAll();
		confirmUpgrade.gameObject.SetActive(true);
		TweenAppear();

		// Only the gold, wood and stone counters are lifted. Food and crystal pass 0, so those
		// buttons stay clickable and those counters sit outside the panel.
		UpdateResourcesDepth(goldValue, 0, woodValue, stoneValue, 0, 15);
		
		confirmUpgrade.SetResources(stoneValue, woodValue, goldValue);
		confirmUpgrade.callback = callback;

		block.cachedGameObject.SetActive(true);
		SetMentorSprite(Tutorial.TooltipMentor.female, Tutorial.TooltipMentorPosition.left);
		gameObject.SetActive(true);
	}

	public void SetConfirmBuy(int stoneValue, int woodValue, int foodValue, int goldValue, int shieldValue, int crystalValue, Action callback)
	{
		DisableAll();
		confirmBuy.gameObject.SetActive(true);
		TweenAppear();

		// shieldValue goes only to the panel. UpdateResourcesDepth receives just the five resource
		// amounts.
		UpdateResourcesDepth(goldValue, foodValue, woodValue, stoneValue, crystalValue, 15);
		
		confirmBuy.SetResources(stoneValue, woodValue, foodValue, goldValue, shieldValue, crystalValue);
		confirmBuy.callback = callback;
		
		block.cachedGameObject.SetActive(true);
		SetMentorSprite(Tutorial.TooltipMentor.female, Tutorial.TooltipMentorPosition.left);
		gameObject.SetActive(true);
	}
	
	public void SetSocialReward(string text_caption, int amount)
	{
		DisableAll();
		socialReward.gameObject.SetActive(true);
		TweenAppear();

		socialReward.captionLabel.text = text_caption;
		// The amount is shown with plain ToString, while the buy panels format theirs with
		// FormatNumber.
		socialReward.valueLabel.text = amount.ToString();

		block.cachedGameObject.SetActive(true);
		SetMentorSprite(Tutorial.TooltipMentor.female, Tutorial.TooltipMentorPosition.left);
		gameObject.SetActive(true);
	}

	public void SetSocialLike(int amount)
	{
		// The current server time is written as a string to PlayerPrefs and saved at once, before
		// any UI is built.
		long curTime = Server.Now;
		PlayerPrefs.SetString("Facebook like time", curTime.ToString());
		PlayerPrefs.Save();
		
		DisableAll();
		socialLike.gameObject.SetActive(true);
		TweenAppear();
		
		// The reward amount is always written, but the label is visible only while
		// ContentModel.fbLikeShow is true.
		socialLike.valueLabel.gameObject.SetActive(models.user.ContentModel.fbLikeShow);
		socialLike.valueLabel.text = amount.ToString();

		block.cachedGameObject.SetActive(true);
		SetMentorSprite(Tutorial.TooltipMentor.female, Tutorial.TooltipMentorPosition.left);
		gameObject.SetActive(true);
	}

	public void SetUpgradeRestricted(string text, Action callback)
	{
		DisableAll();
		upgradeRestricted.gameObject.SetActive(true);
		TweenAppear();

		// This panel is shared with SetYouHaveAGift, which turns the overlay and close button off.
		// Both must be turned back on here. The text is shown as given, without localization.
		upgradeRestricted.overlaySprite.enabled = true;
		upgradeRestricted.closeButton.gameObject.SetActive (true);
		upgradeRestricted.mainTextLabel.text = text;
		upgradeRestricted.callback = callback;

		block.cachedGameObject.SetActive(true);
		SetMentorSprite(Tutorial.TooltipMentor.female, Tutorial.TooltipMentorPosition.left);
		gameObject.SetActive(true);
	}
	
	public void SetYouHaveAGift(Action callback)
	{
		DisableAll();
		upgradeRestricted.gameObject.SetActive(true);
		TweenAppear();

		// The gift message reuses the upgrade-restricted panel, with no overlay and no close
		// button, and shows a fixed localized message.
		upgradeRestricted.overlaySprite.enabled = false;
		upgradeRestricted.closeButton.gameObject.SetActive (false);
		upgradeRestricted.mainTextLabel.text = Localization.Get("SMH_YOU_HAVE_A_GIFT");
		upgradeRestricted.callback = callback;
		
		block.cachedGameObject.SetActive(true);
		SetMentorSprite(Tutorial.TooltipMentor.female, Tutorial.TooltipMentorPosition.left);
		gameObject.SetActive(true);	
	}
		
	public void SetFinishUpgrade(string text_caption, int amount, Action callback)
	{
		DisableAll();
		finish.gameObject.SetActive(true);
		TweenAppear();

		finish.captionLabel.text = text_caption;
		finish.valueLabel.text = amount.ToString();
		finish.callback = callback;
		
		block.cachedGameObject.SetActive(true);
		SetMentorSprite(Tutorial.TooltipMentor.female, Tutorial.TooltipMentorPosition.left);
		// The caption gets the same dark colour tag that SetPlainText adds to its text. The value
		// label gets none.
		finish.captionLabel.text = "[373737]" + finish.captionLabel.text;
		gameObject.SetActive(true);
	}
	
// !

	void SetPlainText_Size(Tutorial.TooltipMentor tooltip_mentor, Tutorial.TooltipMentorPosition tooltip_mentor_position, float textShiftY)
	{
		// The bottom anchor is cleared before the label is re-measured. It is set again below from
		// the measured height.
		text.bottomAnchor.target = null;
		
		text.alignment = NGUIText.Alignment.Left;
		text.overflowMethod = UILabel.Overflow.ResizeHeight;
		text.keepAspectRatio = UIWidget.AspectRatioSource.Free;
		text.multiLine = true;
		// The label is fixed at 540 wide and grows in height to fit, so printedSize gives the
		// bubble's real size.
		text.width = 540;
		int width = Mathf.RoundToInt(text.printedSize.x);
		int height = Mathf.RoundToInt(text.printedSize.y);
		// The female mentor pulls the text 70 units toward the sprite. Example, left side, width
		// 400: male text spans from the mentor's right edge plus 45 to plus 445, and female from
		// minus 25 to plus 375.
		int offs = tooltip_mentor == Tutorial.TooltipMentor.male ? 0 : -70;
		int fiveInts;
		if (tooltip_mentor_position == Tutorial.TooltipMentorPosition.left)
		{
			text.pivot = UIWidget.Pivot.TopLeft;
			text.leftAnchor.target = mentor.cachedTransform;
			text.leftAnchor.Set(1, tooltipLabelLeftPadding + offs);
			text.rightAnchor.target = mentor.cachedTransform;
			text.rightAnchor.Set(1, tooltipLabelLeftPadding + offs + width);
			
			background.transform.localRotation = Quaternion.Euler(0, 0, 0);
			// fiveInts is the background's extra margin to the left of the label: 45 in this
			// branch, 25 in the mirrored one.
			fiveInts = 45;
			background.leftAnchor.target = text.cachedTransform;
			background.leftAnchor.Set(0, -fiveInts);
			background.rightAnchor.target = text.cachedTransform;
			background.rightAnchor.Set(1, +tooltipLabelRightPadding);
		}
		else
		{
			// Mirror case: the label sits left of the mentor's right edge. A male mentor with
			// width 400 spans minus 425 to minus 25. The background is turned 180 degrees around
			// Y, and its left and right paddings are swapped relative to the left branch.
			text.pivot = UIWidget.Pivot.TopRight;
			text.leftAnchor.target = mentor.cachedTransform;
			text.leftAnchor.Set(1, -tooltipLabelRightPadding - offs - width);
			text.rightAnchor.target = mentor.cachedTransform;
			text.rightAnchor.Set(1, -tooltipLabelRightPadding - offs);
			
			background.transform.localRotation = Quaternion.Euler(0, -180, 0);
			fiveInts = 25;
			background.leftAnchor.target = text.cachedTransform;
			background.leftAnchor.Set(0, -fiveInts);
			background.rightAnchor.target = text.cachedTransform;
			background.rightAnchor.Set(1, +tooltipLabelLeftPadding);
		}
		
		// Vertically, the label hangs from the mentor's top edge plus textShiftY, down by the
		// measured height. For example, textShiftY 0 and height 120 span from top minus 120 to
		// top. The background then extends 24 below and 20 above the label.
		text.bottomAnchor.target = mentor.cachedTransform;
		text.bottomAnchor.Set(1, textShiftY - height);
		text.topAnchor.target = mentor.cachedTransform;
		text.topAnchor.Set(1, textShiftY);

		background.bottomAnchor.target = text.cachedTransform;
		background.bottomAnchor.Set(0, -tooltipLabelBottomPadding);
		background.topAnchor.target = text.cachedTransform;
		background.topAnchor.Set(1, tooltipLabelTopPadding);
		
	}

	void SetMentorSprite(Tutorial.TooltipMentor tooltip_mentor, Tutorial.TooltipMentorPosition tooltip_mentor_position)
	{
		// none hides only the sprite and returns without touching mentorName, so a name shown by
		// an earlier call stays active.
		if (tooltip_mentor == Tutorial.TooltipMentor.none)
		{
			mentor.gameObject.SetActive(false);
			return;
		}
		
		mentor.spriteName = tooltip_mentor == Tutorial.TooltipMentor.male ? mentorMaleSpriteName : mentorFemaleSpriteName;
		mentorName.gameObject.SetActive(true);
		mentorName.GetComponent<UILocalize>().key = tooltip_mentor == Tutorial.TooltipMentor.male ? "MALE_MENTOR_NAME" : "FEMALE_MENTOR_NAME";
		// Each mentor has its own fixed name position under the sprite.
		mentorName.cachedTransform.localPosition = tooltip_mentor == Tutorial.TooltipMentor.male ? new Vector3(8f, -201f, 0f) : new Vector3(-9f, -207f, 0f);

		UISpriteData sprite_data = mentor.GetAtlasSprite();
		// The anchored size is the atlas sprite size times the atlas pixel size. For example, a
		// 300 by 400 sprite at pixelSize 1 gives a 300 by 400 widget.
		int width = Mathf.RoundToInt(sprite_data.width * mentor.atlas.pixelSize);
		int height = Mathf.RoundToInt(sprite_data.height * mentor.atlas.pixelSize);
		int xShift = -50;
		int yShift = 0;
		
		mentor.pivot = UIWidget.Pivot.Center;
		mentor.bottomAnchor.target = mentor.cachedTransform.parent;
		mentor.bottomAnchor.Set(0, -yShift);
		mentor.topAnchor.target = mentor.cachedTransform.parent;
		mentor.topAnchor.Set(0, height - yShift);
		
		
		// The sprite is anchored 50 units in from the parent's bottom-left corner. The other
		// branch anchors it 50 units in from the bottom-right corner and mirrors both the sprite
		// and the name 180 degrees around Y.
		if (tooltip_mentor_position == Tutorial.TooltipMentorPosition.left)	// static == left bottom corner
		{
			mentor.leftAnchor.target = mentor.cachedTransform.parent;
			mentor.leftAnchor.Set(0, -xShift);
			mentor.rightAnchor.target = mentor.cachedTransform.parent;
			mentor.rightAnchor.Set(0, width - xShift);
			mentor.cachedTransform.localRotation = Quaternion.identity;
			
			mentorName.cachedTransform.localRotation = Quaternion.identity;
		}
		else
		{
			mentor.leftAnchor.target = mentor.cachedTransform.parent;
			mentor.leftAnchor.Set(1, xShift - width);
			mentor.rightAnchor.target = mentor.cachedTransform.parent;
			mentor.rightAnchor.Set(1, xShift);
			
			mentor.cachedTransform.localRotation = Quaternion.Euler(0, 180, 0);
			mentorName.cachedTransform.localRotation = Quaternion.Euler(0, 180, 0);
		}
		
		mentor.gameObject.SetActive(true);
	}
	
	void OnEnable()
	{
		// Only the first camera found is locked, checked in the order town, defense, battle. The
		// defense and battle cameras count only while active in the hierarchy.
		if (null != UITownCamera.thisStatic)
		{
			UITownCamera.thisStatic.inputEnabled = false;
		}
		else if (null != DefenseContructor.DefenseCamera.thisStatic && DefenseContructor.DefenseCamera.thisStatic.gameObject.activeInHierarchy)
		{
			DefenseContructor.DefenseCamera.thisStatic.input_enabled = false;
		}
		else if (null != UIBattleCamera.thisStatic && UIBattleCamera.thisStatic.gameObject.activeInHierarchy)
		{
			UIBattleCamera.thisStatic.inputEnabled = false;
		}
	}
	
	void OnDisable()
	{
		// Input is restored along the same chain as in OnEnable, except that the town branch tests
		// PlayerTownStructure.
		if (null != PlayerTownStructure.thisStatic)
		{
			UITownCamera.thisStatic.inputEnabled = true;
		}
		else if (null != DefenseContructor.DefenseCamera.thisStatic && DefenseContructor.DefenseCamera.thisStatic.gameObject.activeInHierarchy)
		{
			DefenseContructor.DefenseCamera.thisStatic.input_enabled = true;
		}
		else if (null != UIBattleCamera.thisStatic && UIBattleCamera.thisStatic.gameObject.activeInHierarchy)
		{
			UIBattleCamera.thisStatic.inputEnabled = true;
		}
		// The callback is cleared after it runs, so a later close does not fire it again.
		if (callbackOnDisable != null)
		{
			callbackOnDisable.Invoke ();
			callbackOnDisable = null;
		}
	}
}
