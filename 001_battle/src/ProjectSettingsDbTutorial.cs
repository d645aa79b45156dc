/*
 * Builds a static table mapping each tutorial step and each end-of-battle dialogue line to a
 * TooltipEntry, which describes how the step is shown and what runs around it. The static
 * constructor registers every entry through AddTooltip. AddTooltip stamps each entry with a word
 * index and a bit mask taken from the enum value, so the enum's member order fixes those bits.
 * Entries link into sequences through nextPart. Their callbacks pause and resume game time, move
 * cameras, start tracking coroutines, load the town scene or send tutorial-completion analytics.
 * tooltipDict and do_not_overlay are public and static, and the code here only fills them.
 */
using DevToDev;
/// <summary>
/// Being a static class, its static constructor runs once, before any member is first used. The
/// initializers of do_not_overlay and tooltipDict run before that constructor body, so tooltipDict
/// already exists when the first AddTooltip call adds to it.
/// </summary>
public static class ProjectSettingsDbTutorial {
	/// <summary>
	/// Holds only the two campaign-map battle-selection steps, town_0_wait_click_map_battle_1 and
	/// town_1_wait_click_map_battle_2. The field is readonly as a reference, but the set's contents
	/// can still change through Add or Remove.
	/// </summary>
	public static readonly System.Collections.Generic.HashSet<TooltipType> do_not_overlay = new System.Collections.Generic.HashSet<TooltipType> {
		TooltipType.town_0_wait_click_map_battle_1,
		TooltipType.town_1_wait_click_map_battle_2
	};

	/// <summary>
	/// Registry keyed by step, filled here only through AddTooltip, so each step appears at most
	/// once. Registering the same step twice would make Dictionary.Add throw inside the static
	/// constructor, and the whole type would then fail to initialize.
	/// </summary>
	public static System.Collections.Generic.Dictionary<TooltipType, TooltipEntry> tooltipDict = new System.Collections.Generic.Dictionary<TooltipType, TooltipEntry>();
	/// <summary>
	/// Splits the enum value into a 64-bit word index and one bit inside that word, so every step
	/// from 0 to 148 maps to a single bit across three ulong words. For example,
	/// pvp_wait_click_garrison_1 is value 63 and gets pack_index 0 with flag 1ul &lt;&lt; 63. The
	/// next member, pvp_wait_click_garrison_menu_build, is 64 and gets pack_index 1 with flag 1.
	/// </summary>
	private static void AddTooltip(TooltipType type, TooltipEntry tooltip) {
		// Overwrites any pack_index the caller set, so the value computed from the enum always
		// wins over an object initializer.
		tooltip.pack_index = ((ulong)type) / 64;
		// The remainder is always 0 to 63, so the byte cast below never truncates. For
		// TOOLTIPS_LAST_ELEMENT (148), pack_index is 2 and the shift is 20.
		var shift = ((ulong)type) % 64;
		// The ul suffix keeps the shift in 64 bits. An int 1 would have its shift count masked to
		// five bits, so 1 << 40 would give 256 instead of bit 40.
		tooltip.flag = 1ul << ((byte)shift);
		// Stores the same instance the caller built. A duplicate key throws ArgumentException at
		// this point.
		tooltipDict.Add(type, tooltip);
	}
	/// <summary>
	/// Member order is significant because it sets each value's number, and through AddTooltip its
	/// pack_index and flag. Inserting, removing or reordering a member shifts the bits of every
	/// later step. Values 0 to 102 are tutorial steps, grouped by scene and chapter prefix.
	/// </summary>
	public enum TooltipType {
		/// <summary>
		/// Value 0, which gets pack_index 0 and flag 1. The battle_0 steps occupy 0 to 4.
		/// </summary>
		battle_0_hello_mentor_battle,
		battle_0_show_our_camp,
		battle_0_show_morale_elapsed,
		battle_0_wait_click_spawn_warrior_3,
		battle_0_show_enemy_base_health,

		/// <summary>
		/// The town_0 steps occupy values 5 to 26.
		/// </summary>
		town_0_bye_mentor_battle,
		town_0_hello_mentor_town,
		town_0_wait_click_farm,
		town_0_wait_click_farm_menu_build,
		town_0_wait_click_farm_build,
		town_0_wait_click_farm_finish,
		town_0_wait_click_mages,
		town_0_wait_click_mages_menu_build,
		town_0_wait_click_mages_build,
		town_0_wait_click_mages_finish,
		town_0_wait_click_spelltower,
		town_0_wait_click_spelltower_menu_build,
		town_0_wait_click_spelltower_build,
		town_0_wait_click_spelltower_finish,
		town_0_show_spelltower_healing,
		town_0_wait_spelltower_healing_close,
		town_0_wait_click_square,
		town_0_wait_click_hire_warrior,
		town_0_wait_click_hire_mage,
		town_0_wait_click_campaign,
		town_0_wait_click_map_battle_1,
		town_0_wait_click_map_battle_1_go,

		/// <summary>
		/// The battle_1 steps occupy values 27 to 32.
		/// </summary>
		battle_1_say_about_spell_cannon,
		battle_1_wait_drag_spell_cannon,
		battle_1_wait_cannon_front,
		battle_1_say_about_spell_heal,
		battle_1_wait_drag_spell_heal,
		battle_1_wait_heal_front,

		/// <summary>
		/// The town_1 steps occupy values 33 to 52.
		/// </summary>
		town_1_say_collect,
		town_1_wait_click_collect_farm,
		town_1_wait_click_collect_sawmill,
		town_1_wait_click_collect_quarry,
		town_1_wait_click_collect_goldmine,
		town_1_wait_click_farm,
		town_1_wait_click_farm_menu_upgrade,
		town_1_wait_click_farm_upgrade,
		town_1_wait_click_farm_finish,
		town_1_wait_click_archers,
		town_1_wait_click_archers_menu_build,
		town_1_wait_click_archers_build,
		town_1_wait_click_archers_finish,
		town_1_wait_click_square,
		town_1_wait_click_hire_warrior,
		town_1_wait_click_hire_archer,
		town_1_wait_click_hire_mage,
		town_1_wait_click_campaign,
		town_1_wait_click_map_battle_2,
		town_1_wait_click_map_battle_2_go,

		/// <summary>
		/// The town_2 achievement steps occupy values 53 to 57.
		/// </summary>
		town_2_wait_click_achievement,
		town_2_wait_click_achievement_claim1,
		town_2_wait_click_achievement_tab,
		town_2_wait_click_achievement_claim2,
		town_2_wait_click_achievement_close,

		/// <summary>
		/// The pvp steps occupy values 58 to 94, so this group crosses from pack 0 into pack 1.
		/// </summary>
		pvp_intro,
		pvp_wait_click_workshop,
		pvp_wait_click_workshop_menu_build,
		pvp_wait_click_workshop_build,
		pvp_wait_click_workshop_finish,
		/// <summary>
		/// Value 63 is the highest bit of pack 0, so the member after it starts pack 1 at flag 1.
		/// </summary>
		pvp_wait_click_garrison_1,
		pvp_wait_click_garrison_menu_build,
		pvp_wait_click_garrison_build,
		pvp_wait_click_garrison_finish,
		pvp_wait_click_garrison_2,
		pvp_wait_click_garrison_towers,
		pvp_wait_click_garrison_towers_intro,
		pvp_wait_click_garrison_towers_slot1,
		pvp_wait_click_garrison_towers_slot2,
		pvp_wait_click_garrison_towers_slot3,
		pvp_wait_click_garrison_towers_pre_select,
		pvp_wait_click_garrison_towers_select1,
		pvp_wait_click_garrison_towers_select2,
		pvp_wait_click_garrison_towers_select3,
		pvp_wait_click_garrison_towers_build1,
		pvp_wait_click_garrison_towers_build2,
		pvp_wait_click_garrison_towers_build3,
		pvp_wait_click_garrison_towers_close,
		pvp_wait_click_garrison_towers_done,
		pvp_wait_click_garrison_units,
		pvp_wait_click_garrison_units_intro,
		pvp_wait_click_garrison_units_slot1,
		pvp_wait_click_garrison_units_select_warrior,
		pvp_wait_click_garrison_units_slot2,
		pvp_wait_click_garrison_units_select_mage,
		pvp_wait_click_garrison_units_slot3,
		pvp_wait_click_garrison_units_select_archer,
		pvp_wait_click_garrison_units_second_wave,
		pvp_say_about_garrison_units_second_wave,
		pvp_wait_click_garrison_units_done,
		pvp_wait_click_seige2,
		pvp_wait_click_seige_go,

		/// <summary>
		/// Value 95, the only battle_pvp step.
		/// </summary>
		battle_pvp_say_tower_was_destroed,

		/// <summary>
		/// The town_3 steps occupy values 96 to 102. The last of them,
		/// town_3_wait_click_warriors_warrior_upgrade, is the final tutorial step and sits just
		/// before TUTORIAL_LAST_ELEMENT (103, pack 1, bit 39).
		/// </summary>
		town_3_say_you_gain_rating_in_pvp,
		town_3_say_you_did_well_setting_wave,
		town_3_say_you_should_set_second_wave,
		town_3_say_you_can_upgrade_warriors,
		town_3_wait_click_warriors,
		town_3_wait_click_building_menu_train,
		town_3_wait_click_warriors_warrior_upgrade,

		// Last element of last tutorial
		TUTORIAL_LAST_ELEMENT,

		/// <summary>
		/// End-of-battle dialogue lines occupy values 104 to 147, grouped by the number in their
		/// names. Each group is a chain through nextPart whose last line loads the town scene.
		/// </summary>
		end_battle_dialogue_7_1,
		end_battle_dialogue_7_2,
		end_battle_dialogue_7_3,
		end_battle_dialogue_7_4,
		end_battle_dialogue_7_5,

		end_battle_dialogue_12_1,
		end_battle_dialogue_12_2,
		end_battle_dialogue_12_3,
		end_battle_dialogue_12_4,
		
		end_battle_dialogue_17_1,	
		end_battle_dialogue_17_2,	
		end_battle_dialogue_17_3,	
		end_battle_dialogue_17_4,	
		end_battle_dialogue_17_5,	
		
		end_battle_dialogue_22_1,	
		end_battle_dialogue_22_2,	
		end_battle_dialogue_22_3,	
		end_battle_dialogue_22_4,	
		end_battle_dialogue_22_5,	
		
		end_battle_dialogue_27_1,	
		end_battle_dialogue_27_2,	
		end_battle_dialogue_27_3,	
		end_battle_dialogue_27_4,	

		end_battle_dialogue_32_1,
		end_battle_dialogue_32_2,
		end_battle_dialogue_32_3,
		end_battle_dialogue_32_4,
		end_battle_dialogue_32_5,
		end_battle_dialogue_32_6,
		end_battle_dialogue_32_7,
		end_battle_dialogue_32_8,
		
		end_battle_dialogue_37_1,	
		end_battle_dialogue_37_2,	
		end_battle_dialogue_37_3,	
		end_battle_dialogue_37_4,	
		end_battle_dialogue_37_5,	
		
		end_battle_dialogue_42_1,	
		end_battle_dialogue_42_2,	
		end_battle_dialogue_42_3,	
			
		end_battle_dialogue_47_1,	
		end_battle_dialogue_47_2,	
		end_battle_dialogue_47_3,	
		end_battle_dialogue_47_4,	
		end_battle_dialogue_47_5,	

		/// <summary>
		/// Value 148, pack 2 bit 20. Like TUTORIAL_LAST_ELEMENT, it is registered with a default
		/// entry, so a lookup on it succeeds.
		/// </summary>
		TOOLTIPS_LAST_ELEMENT
	}

	/// <summary>
	/// Input that ends a step, stored in TooltipEntry.actionToFinish. Entries default to tap, the
	/// two spell-drag steps use dragStart, and the two wait_*_front battle steps use none.
	/// </summary>
	public enum ActionToFinish {
		none,
		tap,
		dragStart,
		dragOut
	}

	/// <summary>
	/// Which mentor figure a step uses. Entries that do not set mentor keep none from the
	/// constructor, as most pointer-only steps do.
	/// </summary>
	public enum TooltipMentor {
		none,
		male,
		female
	}

	/// <summary>
	/// Side for the mentor. left is the constructor default, so only right is ever written
	/// explicitly.
	/// </summary>
	public enum TooltipMentorPosition {
		left,
		right
	}

	/// <summary>
	/// Arrow direction paired with pointObject. Each entry here that sets a pointObject also sets a
	/// direction, except the two spell-drag steps, which keep none.
	/// </summary>
	public enum TooltipArrowDirection {
		none,
		up,
		down,
		right,
		left,
	}

	/// <summary>
	/// Mutable settings for one step. The constructor fills the defaults, and the object
	/// initializers in the static constructor run afterwards, overriding only the properties they
	/// name. AddTooltip then replaces pack_index and flag.
	/// </summary>
	public class TooltipEntry {
		public TooltipEntry() {
			// Placeholders that AddTooltip always replaces for registered entries.
			pack_index = 0;
			flag = 0;
			// By default a step ends on a tap and hides when it ends. Many town steps clear
			// hideOnFinish.
			actionToFinish = ActionToFinish.tap;
			hideOnFinish = true;

			// No hooks and no successor by default. A null nextPart ends a chain at this step.
			preStartAction = null;
			postStartAction = null;
			nextPart = null;
			preFinishAction = null;
			postFinishAction = null;

			// Defaults are no mentor, placed left, with no text shift, no pointer and no overlay.
			mentor = TooltipMentor.none;
			mentorPosition = TooltipMentorPosition.left;
			textShiftY = 0;
			pointObject = null;
			pointDirection = TooltipArrowDirection.none;
			overlayObject = null;
			// Vector2.one leaves the overlay size unscaled, while show_enemy_base_health stretches
			// it to 1.1 by 1.3. Both colours start white, so an entry that sets only colourEnd to
			// orange (1, 0.5, 0) still has white as colourStart.
			overlayObjectSizeMod = UnityEngine.Vector2.one;
			colourObjects = null;
			colourStart = UnityEngine.Color.white;
			colourEnd = UnityEngine.Color.white;
		}

		/// <summary>
		/// Index of the 64-bit word holding this step's bit, set by AddTooltip as the enum value
		/// divided by 64.
		/// </summary>
		public ulong pack_index { get; set; }
		/// <summary>
		/// Single-bit mask inside that word, 1ul &lt;&lt; (enum value % 64). Together with
		/// pack_index it picks out exactly one bit per step.
		/// </summary>
		public ulong flag { get; set; }
		/// <summary>
		/// Defaults to tap through the constructor.
		/// </summary>
		public ActionToFinish actionToFinish { get; set; }
		public bool hideOnFinish { get; set; }

		/// <summary>
		/// Optional callbacks, null unless an entry assigns them. Among the start and finish hooks,
		/// the battle steps use preStart and preFinish to pause and resume time, and use the post
		/// hooks for cameras, tweens and coroutines.
		/// </summary>
		public System.Action postStartAction { get; set; }
		public System.Action preStartAction { get; set; }
		/// <summary>
		/// Nullable so that "no successor" is distinct from step 0. The end-of-battle dialogues are
		/// chained entirely through this property.
		/// </summary>
		public TooltipType? nextPart { get; set; }
		public System.Action preFinishAction { get; set; }
		public System.Action postFinishAction { get; set; }
		public TooltipMentor mentor { get; set; }
		public TooltipMentorPosition mentorPosition { get; set; }
		/// <summary>
		/// Every entry that sets this property uses a negative value, from -300 to -50. Entries
		/// that leave it out keep 0.
		/// </summary>
		public float textShiftY { get; set; }
		/// <summary>
		/// Given in three forms: a slash-separated scene path, a single object name such as "Finish
		/// upgrade button", or a name returned by ProjectSettingsDbBuildings.GetMapName.
		/// </summary>
		public string pointObject { get; set; }
		public TooltipArrowDirection pointDirection { get; set; }
		/// <summary>
		/// Set by three entries here: the enemy nexus health bar, the spell tower grid entry and
		/// "Glory".
		/// </summary>
		public string overlayObject { get; set; }
		public UnityEngine.Vector2 overlayObjectSizeMod { get; set; }
		public string[] colourObjects { get; set; }
		public UnityEngine.Color colourStart { get; set; }
		public UnityEngine.Color colourEnd { get; set; }
	}

	
	
	/// <summary>
	/// Registers all entries once. Property values are evaluated now, including every GetMapName
	/// call. The lambdas only capture code, so the thisStatic singletons they reach are looked up
	/// when a hook runs. Those objects must exist at that moment rather than at registration.
	/// </summary>
	static ProjectSettingsDbTutorial() {

		// The two marker values get plain default entries, so lookups on them do not fail.
		AddTooltip(TooltipType.TUTORIAL_LAST_ELEMENT, new TooltipEntry() { } );

		AddTooltip(TooltipType.TOOLTIPS_LAST_ELEMENT, new TooltipEntry { } );

		// Opening battle step. It pauses the game, resets UIBattleCamera's speedMultiplier to 1
		// after starting, moves the camera close to the player's base when finishing, and chains
		// to show_our_camp.
		AddTooltip(TooltipType.battle_0_hello_mentor_battle, new TooltipEntry() {
			preStartAction = () => {
				// A timeScale of 0 stops Unity's scaled time while the text is up, and the
				// matching preFinishAction restores 1. Every pausing entry here pairs the two, and
				// dropping the restore would leave the game frozen after the step.
				UnityEngine.Time.timeScale = 0;
			},
			preFinishAction = () => {
				UnityEngine.Time.timeScale = 1;
			},
			postStartAction = () => {
				// Set to 1 here, then raised to 4 when show_our_camp finishes.
				UIBattleCamera.thisStatic.speedMultiplier = 1;
			},
			postFinishAction = () => {
				ProjectSettingsDbTutorialActions.MoveCamera_OurBaseClose();
			},
			nextPart = TooltipType.battle_0_show_our_camp,
			mentor = TooltipMentor.male,
			mentorPosition = TooltipMentorPosition.right,
			textShiftY = -70 }

		);

		// Points down at "Unit slot 1" and has no nextPart. No entry here names
		// show_morale_elapsed as a successor, so the chain ends with this step and the coroutine
		// started below.
		AddTooltip(TooltipType.battle_0_show_our_camp, new TooltipEntry
		{
			preStartAction = () => {
				UnityEngine.Time.timeScale = 0;
			},
			preFinishAction = () => {
				UnityEngine.Time.timeScale = 1;
			},
			postFinishAction = () => {
				// Steps the battle engine once before and once after the camera move. The three
				// calls stay together in this order.
				Rendering.CuteTowers.thisStatic.battleEngine.Update();
				ProjectSettingsDbTutorialActions.MoveCamera_OurBase();
				Rendering.CuteTowers.thisStatic.battleEngine.Update();

				// Starts the morale-tracking coroutine through CoroutineHandler, so it runs
				// independently of this tooltip.
				CoroutineHandler.StartCoroutine_Static(ProjectSettingsDbTutorialActions.Track_BattleTutorial_0_EnoughMorale());


				// Raises the multiplier from the 1 set by battle_0_hello_mentor_battle.
				UIBattleCamera.thisStatic.speedMultiplier = 4;
			},
			mentor = TooltipMentor.male,
			mentorPosition = TooltipMentorPosition.right,
			textShiftY = -70,
			pointObject = "Unit slot 1",
			pointDirection = TooltipArrowDirection.down
		} );


		// Paused text step that chains straight to the spawn-warrior click.
		AddTooltip(TooltipType.battle_0_show_morale_elapsed, new TooltipEntry() {
			preStartAction = () => {
				UnityEngine.Time.timeScale = 0;
			},
			preFinishAction = () => {
				UnityEngine.Time.timeScale = 1;
			},
			nextPart = TooltipType.battle_0_wait_click_spawn_warrior_3,
			mentor = TooltipMentor.male,
			mentorPosition = TooltipMentorPosition.right,
			textShiftY = -70
		} );

		// Points at "Unit slot 1" like show_our_camp, and makes the economics blink visible while
		// it waits.
		AddTooltip(TooltipType.battle_0_wait_click_spawn_warrior_3, new TooltipEntry() {
			preStartAction = () => {
				UnityEngine.Time.timeScale = 0;
			},
			preFinishAction = () => {
				UnityEngine.Time.timeScale = 1;
			},
			postStartAction = () => {
				// Sizes the blink sprite to 233 before enabling its tween, so the blink starts at
				// that width.
				UI.Battle.UIBattleEconomicsShower.thisStatic.blinkAnimationTween.GetComponent<UISprite>().width = 233;
				UI.Battle.UIBattleEconomicsShower.thisStatic.blinkAnimationTween.enabled = true;
			},
			postFinishAction = () => {
				// Starts two coroutines on finish, one for the scroll hand and one that tracks
				// damage to the enemy base.
				CoroutineHandler.StartCoroutine_Static(ProjectSettingsDbTutorialActions.Track_BattleTutorial_0_ScrollHand());
				CoroutineHandler.StartCoroutine_Static(ProjectSettingsDbTutorialActions.Track_BattleTutorial_0_EnemyBaseDamaged());
				// Disabling the tween stops it wherever it is, so the alpha is forced to 0 next to
				// hide the sprite instead of leaving it partly faded.
				UI.Battle.UIBattleEconomicsShower.thisStatic.blinkAnimationTween.enabled = false;
				UI.Battle.UIBattleEconomicsShower.thisStatic.blinkAnimationTween.GetComponent<UISprite>().alpha = 0 ;
			},
			mentor = TooltipMentor.male,
			mentorPosition = TooltipMentorPosition.right,
			textShiftY = -70,
			pointObject = "Unit slot 1",
			pointDirection = TooltipArrowDirection.down
		} );

		// Highlights the enemy nexus health bar with an overlay scaled 1.1 by 1.3, faded toward
		// orange, while the nexus blink tween runs.
		AddTooltip(TooltipType.battle_0_show_enemy_base_health, new TooltipEntry() {
			preStartAction = () => {
				UnityEngine.Time.timeScale = 0;
			},
			preFinishAction = () => {
				UnityEngine.Time.timeScale = 1;
			},
			postStartAction = () => {
				UIBattlePlayer.thisStatic.enemyNexusBlinkAnimationTween.enabled = true;
			},
			postFinishAction = () => {
				// Same stop-then-zero-alpha pattern as the economics blink.
				UIBattlePlayer.thisStatic.enemyNexusBlinkAnimationTween.enabled = false;
				UIBattlePlayer.thisStatic.enemyNexusBlinkAnimationTween.GetComponent<UISprite>().alpha = 0;
			},
			mentor = TooltipMentor.male,
			textShiftY = -70,
			overlayObject = "Enemy nexus health",
			overlayObjectSizeMod = new UnityEngine.Vector2(1.1f, 1.3f),
			colourEnd = new UnityEngine.Color(1f, 0.5f, 0f)
		} );

		// Mentor-only text with hideOnFinish cleared, like town_0_hello_mentor_town below.
		AddTooltip(TooltipType.town_0_bye_mentor_battle, new TooltipEntry {
			hideOnFinish = false,
			mentor = TooltipMentor.male,
			mentorPosition = TooltipMentorPosition.right,
			textShiftY = -70
		} );

		AddTooltip(TooltipType.town_0_hello_mentor_town, new TooltipEntry {
			hideOnFinish = false,
			mentor = TooltipMentor.male,
			mentorPosition = TooltipMentorPosition.right,
			textShiftY = -70
		} );

		// GetMapName runs now, during registration, so the building name is fixed when this type
		// initializes.
		AddTooltip(TooltipType.town_0_wait_click_farm, new TooltipEntry {
			mentor = TooltipMentor.female,
			textShiftY = -120,
			pointObject = ProjectSettingsDbBuildings.GetMapName(models.content.building.BuildingName.Farm),
			pointDirection = TooltipArrowDirection.down
		} );

		// Chains directly to the build step. This HUD path, Building menu/Grid/Entry 2/Upgrade
		// button, is shared by every *_menu_build and *_menu_upgrade step, so moving that button
		// means updating all of them.
		AddTooltip(TooltipType.town_0_wait_click_farm_menu_build, new TooltipEntry {
			nextPart = TooltipType.town_0_wait_click_farm_build,
			pointObject = "UI town scene/GUI/GUI camera/HUD panel/HUD bottom central anchor/Building menu/Grid/Entry 2/Upgrade button",
			pointDirection = TooltipArrowDirection.down
		} );

		// The Building info window upgrade path is shared by every *_build and *_upgrade step that
		// follows a menu step.
		AddTooltip(TooltipType.town_0_wait_click_farm_build, new TooltipEntry {
			hideOnFinish = false,
			pointObject = "UI town scene/GUI/GUI camera/Windows panel/Building info window/Info area/Upgrade button",
			pointDirection = TooltipArrowDirection.right
		} );

		// The farm and mages finish steps carry a mentor, while the spell tower finish step below
		// has none.
		AddTooltip(TooltipType.town_0_wait_click_farm_finish, new TooltipEntry {
			hideOnFinish = false,
			mentor = TooltipMentor.female,
			textShiftY = -90,
			pointObject = "Finish upgrade button",
			pointDirection = TooltipArrowDirection.down
		} );

		// Same four-step build sequence as the farm, for the mages building, with the mentor on
		// the right.
		AddTooltip(TooltipType.town_0_wait_click_mages, new TooltipEntry {
			mentor = TooltipMentor.female,
			mentorPosition = TooltipMentorPosition.right,
			textShiftY = -200,
			pointObject = ProjectSettingsDbBuildings.GetMapName(models.content.building.BuildingName.Mages),
			pointDirection = TooltipArrowDirection.down
		} );

		AddTooltip(TooltipType.town_0_wait_click_mages_menu_build, new TooltipEntry {
			nextPart = TooltipType.town_0_wait_click_mages_build,
			pointObject = "UI town scene/GUI/GUI camera/HUD panel/HUD bottom central anchor/Building menu/Grid/Entry 2/Upgrade button",
			pointDirection = TooltipArrowDirection.down
		} );

		AddTooltip(TooltipType.town_0_wait_click_mages_build, new TooltipEntry {
			hideOnFinish = false,
			pointObject = "UI town scene/GUI/GUI camera/Windows panel/Building info window/Info area/Upgrade button",
			pointDirection = TooltipArrowDirection.right
		} );

		AddTooltip(TooltipType.town_0_wait_click_mages_finish, new TooltipEntry {
			hideOnFinish = false,
			mentor = TooltipMentor.female,
			mentorPosition = TooltipMentorPosition.right,
			textShiftY = -120,
			pointObject = "Finish upgrade button",
			pointDirection = TooltipArrowDirection.down
		} );

		// Third repeat of the build sequence, for the spell tower.
		AddTooltip(TooltipType.town_0_wait_click_spelltower, new TooltipEntry {
			mentor = TooltipMentor.female,
			textShiftY = -150,
			pointObject = ProjectSettingsDbBuildings.GetMapName(models.content.building.BuildingName.SpellTower),
			pointDirection = TooltipArrowDirection.down
		} );

		AddTooltip(TooltipType.town_0_wait_click_spelltower_menu_build, new TooltipEntry {
			nextPart = TooltipType.town_0_wait_click_spelltower_build,
			pointObject = "UI town scene/GUI/GUI camera/HUD panel/HUD bottom central anchor/Building menu/Grid/Entry 2/Upgrade button",
			pointDirection = TooltipArrowDirection.down
		} );

		AddTooltip(TooltipType.town_0_wait_click_spelltower_build, new TooltipEntry {
			hideOnFinish = false,
			pointObject = "UI town scene/GUI/GUI camera/Windows panel/Building info window/Info area/Upgrade button",
			pointDirection = TooltipArrowDirection.right
		} );

		// Pointer only: no mentor and no text shift.
		AddTooltip(TooltipType.town_0_wait_click_spelltower_finish, new TooltipEntry {
			hideOnFinish = false,
			pointObject = "Finish upgrade button",
			pointDirection = TooltipArrowDirection.down
		} );

		// Overlays the first spell grid entry in the spell tower window, scaled to 0.96 of its
		// height, faded toward orange.
		AddTooltip(TooltipType.town_0_show_spelltower_healing, new TooltipEntry {
			mentor = TooltipMentor.female,
			mentorPosition = TooltipMentorPosition.right,
			textShiftY = -190,
			overlayObject = "UI town scene/GUI/GUI camera/Windows panel/Spell tower window/Spell Grid/Entry 1",
			overlayObjectSizeMod = new UnityEngine.Vector2(1.0f, 0.96f),
			colourEnd = new UnityEngine.Color(1f, 0.5f, 0f)
		} );


		// This shared Close button path is also used by the achievements close step and the
		// garrison towers close step.
		AddTooltip(TooltipType.town_0_wait_spelltower_healing_close, new TooltipEntry {
			pointObject = "UI town scene/GUI/GUI camera/Windows panel/Windows shared group/Close button",
			pointDirection = TooltipArrowDirection.left
		} );


		// Focuses the town camera on the square as the step starts, then points left at "Town
		// Square". town_1_wait_click_square repeats this exactly.
		AddTooltip(TooltipType.town_0_wait_click_square, new TooltipEntry {
			postStartAction = () => {
				// Calls Focus with 0.3f, the square's local position and the far zoom computed at
				// the moment the hook runs.
				UITownCamera.thisStatic.Focus(0.3f, PlayerTownStructure.thisStatic.townSquare.transform.localPosition, UITownCamera.thisStatic.CalculateFarZoom());
			},
			hideOnFinish = false,
			mentor = TooltipMentor.female,
			textShiftY = -250,
			pointObject = "Town Square",
			pointDirection = TooltipArrowDirection.left
		} );

		// Entry 00, id = 1 is also the target of town_1_wait_click_hire_warrior and
		// pvp_wait_click_garrison_units_select_warrior.
		AddTooltip(TooltipType.town_0_wait_click_hire_warrior, new TooltipEntry {
			hideOnFinish = false,
			mentor = TooltipMentor.female,
			mentorPosition = TooltipMentorPosition.right,
			textShiftY = -120,
			pointObject = "UI town scene/GUI/GUI camera/Unit Square menu/Units/Unit Grid/Entry 00, id = 1",
			pointDirection = TooltipArrowDirection.down
		} );

		// Entry 02, id = 7 is shared with town_1_wait_click_hire_mage and
		// pvp_wait_click_garrison_units_select_mage.
		AddTooltip(TooltipType.town_0_wait_click_hire_mage, new TooltipEntry {
			hideOnFinish = false,
			mentor = TooltipMentor.female,
			mentorPosition = TooltipMentorPosition.right,
			textShiftY = -120,
			pointObject = "UI town scene/GUI/GUI camera/Unit Square menu/Units/Unit Grid/Entry 02, id = 7",
			pointDirection = TooltipArrowDirection.down
		} );

		// First link of a three-step chain: campaign button, then map node "1 - 1", then the Go
		// button.
		AddTooltip(TooltipType.town_0_wait_click_campaign, new TooltipEntry {
			nextPart = TooltipType.town_0_wait_click_map_battle_1,
			mentor = TooltipMentor.female,
			mentorPosition = TooltipMentorPosition.right,
			textShiftY = -120,
			pointObject = "Campaign button",
			pointDirection = TooltipArrowDirection.left
		} );

		// One of the two members of do_not_overlay.
		AddTooltip(TooltipType.town_0_wait_click_map_battle_1, new TooltipEntry {
			nextPart = TooltipType.town_0_wait_click_map_battle_1_go,
			mentor = TooltipMentor.female,
			mentorPosition = TooltipMentorPosition.right,
			textShiftY = -120,
			pointObject = "UI town scene/GUI/GUI camera/Windows panel/Map/Map Scroll View/Map background/Campaign/1 - 1",
			pointDirection = TooltipArrowDirection.left
		} );

		// Last link of the chain. It has no mentor and no nextPart.
		AddTooltip(TooltipType.town_0_wait_click_map_battle_1_go, new TooltipEntry {
			mentorPosition = TooltipMentorPosition.right,
			pointObject = "UI town scene/GUI/GUI camera/Windows panel/Map/Quest info window/Go button",
			pointDirection = TooltipArrowDirection.right
		} );

		// Paused explanation of the cannon spell. On finish it starts the drag-hand hint coroutine
		// on "Free Spell", then chains to the drag step.
		AddTooltip(TooltipType.battle_1_say_about_spell_cannon, new TooltipEntry {
			preStartAction = () => {
				UnityEngine.Time.timeScale = 0;
			},
			preFinishAction = () => {
				UnityEngine.Time.timeScale = 1;
			},
			postFinishAction = () => {
				CoroutineHandler.StartCoroutine_Static(ProjectSettingsDbTutorialActions.Show_BattleTutorial_1_DragSpellHand("Free Spell"));
			},
			nextPart = TooltipType.battle_1_wait_drag_spell_cannon,
			mentor = TooltipMentor.male,
			textShiftY = -150
		} );

		// Ends when a drag starts on "Free Spell" and has no arrow direction. It then chains to
		// wait_cannon_front.
		AddTooltip(TooltipType.battle_1_wait_drag_spell_cannon, new TooltipEntry {
			preStartAction = () => {
				UnityEngine.Time.timeScale = 0;
			},
			preFinishAction = () => {
				UnityEngine.Time.timeScale = 1;
			},
			postStartAction = () => {
				// Sets the shared spell_tutorial flag, moves the camera to the enemy front, and
				// stores that node's logical position as spellTargetGridPosition for the tracking
				// code.
				ProjectSettingsDbTutorialActions.spell_tutorial = true;
				var enemyFrontNode = ProjectSettingsDbTutorialActions.MoveCamera_EnemyFront();
				ProjectSettingsDbTutorialActions.spellTargetGridPosition = enemyFrontNode.positionLogical;
				// Requires a TargetProxy in the loaded scene. Unity's FindObjectOfType returns
				// null when none exists, and the next line would then throw.
				var targetProxy = UnityEngine.Object.FindObjectOfType<TargetProxy>();
				// Leaves only the drag flag on and turns off press, select, click and double-click
				// on the proxy.
				targetProxy.onDrag = true;
				targetProxy.onPress = false;
				targetProxy.onSelect = false;
				targetProxy.onClick = false;
				targetProxy.onDoubleClick = false;
			},
			postFinishAction = () => {
				// Passes 5 together with this step's own type, so the tracker knows which step it
				// belongs to.
				var BattleTutorial_1_CannonTimes = 5;
				CoroutineHandler.StartCoroutine_Static(ProjectSettingsDbTutorialActions.Track_BattleTutorial_1_UseSpell(BattleTutorial_1_CannonTimes, TooltipType.battle_1_wait_drag_spell_cannon));
			},
			actionToFinish = ActionToFinish.dragStart,
			nextPart = TooltipType.battle_1_wait_cannon_front,
			pointObject = "Free Spell"
		} );

		// actionToFinish none means no tap or drag ends this step through this setting. It only
		// pauses and resumes time.
		AddTooltip(TooltipType.battle_1_wait_cannon_front, new TooltipEntry {
			preStartAction = () => {
				UnityEngine.Time.timeScale = 0;
			},
			preFinishAction = () => {
				UnityEngine.Time.timeScale = 1;
			},
			actionToFinish = ActionToFinish.none
		} );

		// Same shape as the cannon explanation, with the hint aimed at "1st Spell".
		AddTooltip(TooltipType.battle_1_say_about_spell_heal, new TooltipEntry {
			preStartAction = () => {
				UnityEngine.Time.timeScale = 0;
			},
			preFinishAction = () => {
				UnityEngine.Time.timeScale = 1;
			},
			postFinishAction = () => {
				CoroutineHandler.StartCoroutine_Static(ProjectSettingsDbTutorialActions.Show_BattleTutorial_1_DragSpellHand("1st Spell"));
			},
			nextPart = TooltipType.battle_1_wait_drag_spell_heal,
			mentor = TooltipMentor.male,
			textShiftY = -150
		} );

		AddTooltip(TooltipType.battle_1_wait_drag_spell_heal, new TooltipEntry {
			preStartAction = () => {
				UnityEngine.Time.timeScale = 0;
			},
			preFinishAction = () => {
				UnityEngine.Time.timeScale = 1;
			},
			postStartAction = () => {
				// Unlike the cannon step, this one uses MoveCamera_Front and leaves
				// spellTargetGridPosition unchanged.
				ProjectSettingsDbTutorialActions.spell_tutorial = true;
				ProjectSettingsDbTutorialActions.MoveCamera_Front();
				var targetProxy = UnityEngine.Object.FindObjectOfType<TargetProxy>();
				targetProxy.onDrag = true;
				targetProxy.onPress = false;
				targetProxy.onSelect = false;
				targetProxy.onClick = false;
				targetProxy.onDoubleClick = false;
			},
			postFinishAction = () => {
				// Passes 1 with this step's own type to the same tracker the cannon step uses with
				// 5.
				var BattleTutorial_1_HealTimes = 1;
				CoroutineHandler.StartCoroutine_Static(ProjectSettingsDbTutorialActions.Track_BattleTutorial_1_UseSpell(BattleTutorial_1_HealTimes, TooltipType.battle_1_wait_drag_spell_heal));
			},
			actionToFinish = ActionToFinish.dragStart,
			nextPart = TooltipType.battle_1_wait_heal_front,
			pointObject = "1st Spell"
		} );

		// Mirror of wait_cannon_front for the heal spell.
		AddTooltip(TooltipType.battle_1_wait_heal_front, new TooltipEntry {
			preStartAction = () => {
				UnityEngine.Time.timeScale = 0;
			},
			preFinishAction = () => {
				UnityEngine.Time.timeScale = 1;
			},
			actionToFinish = ActionToFinish.none
		} );

		// Text-only opener for the four resource-collection clicks.
		AddTooltip(TooltipType.town_1_say_collect, new TooltipEntry {
			mentor = TooltipMentor.female,
			textShiftY = -50,
		} );

		// The four collect steps point at Resource Icon objects under Town map panel/Buildings.
		// Names such as 3Farm must match the scene exactly, and hideOnFinish stays cleared
		// throughout.
		AddTooltip(TooltipType.town_1_wait_click_collect_farm, new TooltipEntry {
			hideOnFinish = false,
			pointObject = "UI town scene/GUI/Town map panel/Buildings/3Farm/Resource Icon",
			pointDirection = TooltipArrowDirection.down
		} );

		AddTooltip(TooltipType.town_1_wait_click_collect_sawmill, new TooltipEntry {
			hideOnFinish = false,
			pointObject = "UI town scene/GUI/Town map panel/Buildings/4Sawmill/Resource Icon",
			pointDirection = TooltipArrowDirection.down
		} );

		AddTooltip(TooltipType.town_1_wait_click_collect_quarry, new TooltipEntry {
			hideOnFinish = false,
			pointObject = "UI town scene/GUI/Town map panel/Buildings/5Quarry/Resource Icon",
			pointDirection = TooltipArrowDirection.down
		} );

		AddTooltip(TooltipType.town_1_wait_click_collect_goldmine, new TooltipEntry {
			hideOnFinish = false,
			pointObject = "UI town scene/GUI/Town map panel/Buildings/2GoldMine/Resource Icon",
			pointDirection = TooltipArrowDirection.down
		} );

		// Farm upgrade sequence, built the same way as the town_0 build sequences.
		AddTooltip(TooltipType.town_1_wait_click_farm, new TooltipEntry {
			mentor = TooltipMentor.female,
			textShiftY = -150,
			pointObject = ProjectSettingsDbBuildings.GetMapName(models.content.building.BuildingName.Farm),
			pointDirection = TooltipArrowDirection.down
		} );

		AddTooltip(TooltipType.town_1_wait_click_farm_menu_upgrade, new TooltipEntry {
			nextPart = TooltipType.town_1_wait_click_farm_upgrade,
			pointObject = "UI town scene/GUI/GUI camera/HUD panel/HUD bottom central anchor/Building menu/Grid/Entry 2/Upgrade button",
			pointDirection = TooltipArrowDirection.down
		} );

		AddTooltip(TooltipType.town_1_wait_click_farm_upgrade, new TooltipEntry {
			hideOnFinish = false,
			pointObject = "UI town scene/GUI/GUI camera/Windows panel/Building info window/Info area/Upgrade button",
			pointDirection = TooltipArrowDirection.right
		} );

		AddTooltip(TooltipType.town_1_wait_click_farm_finish, new TooltipEntry {
			hideOnFinish = false,
			pointObject = "Finish upgrade button",
			pointDirection = TooltipArrowDirection.down
		} );

		// Archers build sequence. Its arrow points left, unlike the other building clicks here.
		AddTooltip(TooltipType.town_1_wait_click_archers, new TooltipEntry {
			mentor = TooltipMentor.female,
			textShiftY = -50,
			pointObject = ProjectSettingsDbBuildings.GetMapName(models.content.building.BuildingName.Archers),
			pointDirection = TooltipArrowDirection.left
		} );

		AddTooltip(TooltipType.town_1_wait_click_archers_menu_build, new TooltipEntry {
			nextPart = TooltipType.town_1_wait_click_archers_build,
			pointObject = "UI town scene/GUI/GUI camera/HUD panel/HUD bottom central anchor/Building menu/Grid/Entry 2/Upgrade button",
			pointDirection = TooltipArrowDirection.down
		} );

		AddTooltip(TooltipType.town_1_wait_click_archers_build, new TooltipEntry {
			hideOnFinish = false,
			pointObject = "UI town scene/GUI/GUI camera/Windows panel/Building info window/Info area/Upgrade button",
			pointDirection = TooltipArrowDirection.right
		} );

		AddTooltip(TooltipType.town_1_wait_click_archers_finish, new TooltipEntry {
			hideOnFinish = false,
			pointObject = "Finish upgrade button",
			pointDirection = TooltipArrowDirection.down
		} );

		// Identical to town_0_wait_click_square, including the camera focus.
		AddTooltip(TooltipType.town_1_wait_click_square, new TooltipEntry {
			postStartAction = () => {
				UITownCamera.thisStatic.Focus(0.3f, PlayerTownStructure.thisStatic.townSquare.transform.localPosition, UITownCamera.thisStatic.CalculateFarZoom());
			},
			hideOnFinish = false,
			mentor = TooltipMentor.female,
			textShiftY = -250,
			pointObject = "Town Square",
			pointDirection = TooltipArrowDirection.left
		} );

		// The three hire steps here have no mentor, unlike town_0's.
		AddTooltip(TooltipType.town_1_wait_click_hire_warrior, new TooltipEntry {
			hideOnFinish = false,
			pointObject = "UI town scene/GUI/GUI camera/Unit Square menu/Units/Unit Grid/Entry 00, id = 1",
			pointDirection = TooltipArrowDirection.down
		} );

		// Entry 01, id = 4 is also the target of pvp_wait_click_garrison_units_select_archer.
		AddTooltip(TooltipType.town_1_wait_click_hire_archer, new TooltipEntry {
			hideOnFinish = false,
			pointObject = "UI town scene/GUI/GUI camera/Unit Square menu/Units/Unit Grid/Entry 01, id = 4",
			pointDirection = TooltipArrowDirection.down
		} );

		AddTooltip(TooltipType.town_1_wait_click_hire_mage, new TooltipEntry {
			hideOnFinish = false,
			pointObject = "UI town scene/GUI/GUI camera/Unit Square menu/Units/Unit Grid/Entry 02, id = 7",
			pointDirection = TooltipArrowDirection.down
		} );

		// Same three-step map chain as town_0, ending on map node "1 - 2".
		AddTooltip(TooltipType.town_1_wait_click_campaign, new TooltipEntry {
			nextPart = TooltipType.town_1_wait_click_map_battle_2,
			mentor = TooltipMentor.female,
			mentorPosition = TooltipMentorPosition.right,
			textShiftY = -120,
			pointObject = "Campaign button",
			pointDirection = TooltipArrowDirection.left
		} );

		// The other member of do_not_overlay.
		AddTooltip(TooltipType.town_1_wait_click_map_battle_2, new TooltipEntry {
			nextPart = TooltipType.town_1_wait_click_map_battle_2_go,
			mentorPosition = TooltipMentorPosition.right,
			pointObject = "UI town scene/GUI/GUI camera/Windows panel/Map/Map Scroll View/Map background/Campaign/1 - 2",
			pointDirection = TooltipArrowDirection.left
		} );

		AddTooltip(TooltipType.town_1_wait_click_map_battle_2_go, new TooltipEntry {
			mentorPosition = TooltipMentorPosition.right,
			pointObject = "UI town scene/GUI/GUI camera/Windows panel/Map/Quest info window/Go button",
			pointDirection = TooltipArrowDirection.right
		} );

		// Opens the achievements sequence: claim Entry 003, switch to tab 2, claim Entry 018, then
		// close. Each path names a specific grid entry.
		AddTooltip(TooltipType.town_2_wait_click_achievement, new TooltipEntry {
			hideOnFinish = false,
			mentor = TooltipMentor.female,
			mentorPosition = TooltipMentorPosition.right,
			textShiftY = -120,
			pointObject = "Achievements button",
			pointDirection = TooltipArrowDirection.left
		} );

		AddTooltip(TooltipType.town_2_wait_click_achievement_claim1, new TooltipEntry {
			hideOnFinish = false,
			pointObject = "UI town scene/GUI/GUI camera/Windows panel/Achievements window/Entries Scroll View/Entries grid/Entry 003/Claim button",
			pointDirection = TooltipArrowDirection.left
		} );

		AddTooltip(TooltipType.town_2_wait_click_achievement_tab, new TooltipEntry {
			hideOnFinish = false,
			pointObject = "UI town scene/GUI/GUI camera/Windows panel/Achievements window/Tabs/2",
			pointDirection = TooltipArrowDirection.left
		} );

		AddTooltip(TooltipType.town_2_wait_click_achievement_claim2, new TooltipEntry {
			hideOnFinish = false,
			pointObject = "UI town scene/GUI/GUI camera/Windows panel/Achievements window/Entries Scroll View/Entries grid/Entry 018/Claim button",
			pointDirection = TooltipArrowDirection.left
		} );

		AddTooltip(TooltipType.town_2_wait_click_achievement_close, new TooltipEntry {
			pointObject = "UI town scene/GUI/GUI camera/Windows panel/Windows shared group/Close button",
			pointDirection = TooltipArrowDirection.left
		} );

		// Text-only start of the pvp chapter, with hideOnFinish cleared.
		AddTooltip(TooltipType.pvp_intro, new TooltipEntry {
			hideOnFinish = false,
			mentor = TooltipMentor.female,
			mentorPosition = TooltipMentorPosition.right,
			textShiftY = -120
		} );

		// Workshop build sequence, reusing the shared menu and info-window paths.
		AddTooltip(TooltipType.pvp_wait_click_workshop, new TooltipEntry {
			mentor = TooltipMentor.female,
			mentorPosition = TooltipMentorPosition.right,
			textShiftY = -120,
			pointObject = ProjectSettingsDbBuildings.GetMapName(models.content.building.BuildingName.Workshop),
			pointDirection = TooltipArrowDirection.down
		} );

		AddTooltip(TooltipType.pvp_wait_click_workshop_menu_build, new TooltipEntry {
			nextPart = TooltipType.pvp_wait_click_workshop_build,
			pointObject = "UI town scene/GUI/GUI camera/HUD panel/HUD bottom central anchor/Building menu/Grid/Entry 2/Upgrade button",
			pointDirection = TooltipArrowDirection.down
		} );

		AddTooltip(TooltipType.pvp_wait_click_workshop_build, new TooltipEntry {
			hideOnFinish = false,
			pointObject = "UI town scene/GUI/GUI camera/Windows panel/Building info window/Info area/Upgrade button",
			pointDirection = TooltipArrowDirection.right
		} );

		AddTooltip(TooltipType.pvp_wait_click_workshop_finish, new TooltipEntry {
			hideOnFinish = false,
			mentor = TooltipMentor.female,
			textShiftY = -90,
			pointObject = "Finish upgrade button",
			pointDirection = TooltipArrowDirection.down
		} );

		// First garrison click, arrow right. pvp_wait_click_garrison_2 later points at the same
		// building with the arrow left.
		AddTooltip(TooltipType.pvp_wait_click_garrison_1, new TooltipEntry {
			mentor = TooltipMentor.female,
			mentorPosition = TooltipMentorPosition.right,
			textShiftY = -60,
			pointObject = ProjectSettingsDbBuildings.GetMapName(models.content.building.BuildingName.Garrison),
			pointDirection = TooltipArrowDirection.right
		} );

		AddTooltip(TooltipType.pvp_wait_click_garrison_menu_build, new TooltipEntry {
			nextPart = TooltipType.pvp_wait_click_garrison_build,
			pointObject = "UI town scene/GUI/GUI camera/HUD panel/HUD bottom central anchor/Building menu/Grid/Entry 2/Upgrade button",
			pointDirection = TooltipArrowDirection.down
		} );

		AddTooltip(TooltipType.pvp_wait_click_garrison_build, new TooltipEntry {
			hideOnFinish = false,
			pointObject = "UI town scene/GUI/GUI camera/Windows panel/Building info window/Info area/Upgrade button",
			pointDirection = TooltipArrowDirection.right
		} );

		AddTooltip(TooltipType.pvp_wait_click_garrison_finish, new TooltipEntry {
			hideOnFinish = false,
			mentor = TooltipMentor.female,
			textShiftY = -190,
			pointObject = "Finish upgrade button",
			pointDirection = TooltipArrowDirection.left
		} );

		// Carries the largest text shift here, -300.
		AddTooltip(TooltipType.pvp_wait_click_garrison_2, new TooltipEntry {
			hideOnFinish = false,
			mentor = TooltipMentor.female,
			textShiftY = -300,
			pointObject = ProjectSettingsDbBuildings.GetMapName(models.content.building.BuildingName.Garrison),
			pointDirection = TooltipArrowDirection.left
		} );

		// Uses HUD Entry 4 for the defence towers button, not the Entry 2 upgrade button.
		AddTooltip(TooltipType.pvp_wait_click_garrison_towers, new TooltipEntry {
			hideOnFinish = false,
			pointObject = "UI town scene/GUI/GUI camera/HUD panel/HUD bottom central anchor/Building menu/Grid/Entry 4/Defence towers button",
			pointDirection = TooltipArrowDirection.down
		} );

		// Text-only step before the tower slots.
		AddTooltip(TooltipType.pvp_wait_click_garrison_towers_intro, new TooltipEntry {
			mentor = TooltipMentor.female,
			mentorPosition = TooltipMentorPosition.right,
			textShiftY = -190
		} );

		// Player tower slots 1 to 3 are pointed at in turn, then shop towers 1 to 3, then build
		// buttons 1 to 3.
		AddTooltip(TooltipType.pvp_wait_click_garrison_towers_slot1, new TooltipEntry {
			hideOnFinish = false,
			pointObject = "UI town scene/GUI/GUI camera/Windows panel/Garrison towers window/Player Towers/Player Tower 1/Tower Sprite",
			pointDirection = TooltipArrowDirection.down
		} );

		AddTooltip(TooltipType.pvp_wait_click_garrison_towers_slot2, new TooltipEntry {
			hideOnFinish = false,
			pointObject = "UI town scene/GUI/GUI camera/Windows panel/Garrison towers window/Player Towers/Player Tower 2/Tower Sprite",
			pointDirection = TooltipArrowDirection.down
		} );

		AddTooltip(TooltipType.pvp_wait_click_garrison_towers_slot3, new TooltipEntry {
			hideOnFinish = false,
			pointObject = "UI town scene/GUI/GUI camera/Windows panel/Garrison towers window/Player Towers/Player Tower 3/Tower Sprite",
			pointDirection = TooltipArrowDirection.down
		} );

		// Text-only step between choosing a slot and choosing a shop tower.
		AddTooltip(TooltipType.pvp_wait_click_garrison_towers_pre_select, new TooltipEntry {
			mentor = TooltipMentor.female,
			mentorPosition = TooltipMentorPosition.right,
			textShiftY = -100
		} );

		AddTooltip(TooltipType.pvp_wait_click_garrison_towers_select1, new TooltipEntry {
			hideOnFinish = false,
			pointObject = "UI town scene/GUI/GUI camera/Windows panel/Garrison towers window/Shop Towers/Shop Tower 1/Tower Sprite",
			pointDirection = TooltipArrowDirection.down
		} );

		AddTooltip(TooltipType.pvp_wait_click_garrison_towers_select2, new TooltipEntry {
			hideOnFinish = false,
			pointObject = "UI town scene/GUI/GUI camera/Windows panel/Garrison towers window/Shop Towers/Shop Tower 2/Tower Sprite",
			pointDirection = TooltipArrowDirection.down
		} );

		AddTooltip(TooltipType.pvp_wait_click_garrison_towers_select3, new TooltipEntry {
			hideOnFinish = false,
			pointObject = "UI town scene/GUI/GUI camera/Windows panel/Garrison towers window/Shop Towers/Shop Tower 3/Tower Sprite",
			pointDirection = TooltipArrowDirection.down
		} );

		// Build buttons use a right arrow, while the slot and shop steps point down.
		AddTooltip(TooltipType.pvp_wait_click_garrison_towers_build1, new TooltipEntry {
			hideOnFinish = false,
			pointObject = "UI town scene/GUI/GUI camera/Windows panel/Garrison towers window/Player Towers/Player Tower 1/Build button",
			pointDirection = TooltipArrowDirection.right
		} );

		AddTooltip(TooltipType.pvp_wait_click_garrison_towers_build2, new TooltipEntry {
			hideOnFinish = false,
			pointObject = "UI town scene/GUI/GUI camera/Windows panel/Garrison towers window/Player Towers/Player Tower 2/Build button",
			pointDirection = TooltipArrowDirection.right
		} );

		AddTooltip(TooltipType.pvp_wait_click_garrison_towers_build3, new TooltipEntry {
			hideOnFinish = false,
			pointObject = "UI town scene/GUI/GUI camera/Windows panel/Garrison towers window/Player Towers/Player Tower 3/Build button",
			pointDirection = TooltipArrowDirection.right
		} );

		// Chains to the close step. The enum declares close before done, but the chain order here
		// is done first, then close.
		AddTooltip(TooltipType.pvp_wait_click_garrison_towers_done, new TooltipEntry {
			nextPart = TooltipType.pvp_wait_click_garrison_towers_close,
			mentor = TooltipMentor.female,
			mentorPosition = TooltipMentorPosition.right,
			textShiftY = -150
		} );

		AddTooltip(TooltipType.pvp_wait_click_garrison_towers_close, new TooltipEntry {
			pointObject = "UI town scene/GUI/GUI camera/Windows panel/Windows shared group/Close button",
			pointDirection = TooltipArrowDirection.left
		} );

		// Uses HUD Entry 3 for the defence units button. town_3 later uses Entry 3 again for a
		// Train button.
		AddTooltip(TooltipType.pvp_wait_click_garrison_units, new TooltipEntry {
			hideOnFinish = false,
			mentor = TooltipMentor.female,
			mentorPosition = TooltipMentorPosition.right,
			textShiftY = -60,
			pointObject = "UI town scene/GUI/GUI camera/HUD panel/HUD bottom central anchor/Building menu/Grid/Entry 3/Defence units button",
			pointDirection = TooltipArrowDirection.down
		} );

		// Keeps hideOnFinish cleared and chains to slot1.
		AddTooltip(TooltipType.pvp_wait_click_garrison_units_intro, new TooltipEntry {
			hideOnFinish = false,
			nextPart = TooltipType.pvp_wait_click_garrison_units_slot1,
			mentor = TooltipMentor.female,
			mentorPosition = TooltipMentorPosition.right,
			textShiftY = -220
		} );

		// Slot and shop clicks alternate. By the objects they point at, slot1 goes with Entry 00,
		// id = 1, slot2 with Entry 01, id = 4, and slot3 with Entry 02, id = 7.
		AddTooltip(TooltipType.pvp_wait_click_garrison_units_slot1, new TooltipEntry {
			hideOnFinish = false,
			pointObject = "UI town scene/GUI/GUI camera/Windows panel/Garrison units window/Scroll View/Squad Grid/1 Squad/Unit Grid/1 Unit",
			pointDirection = TooltipArrowDirection.down
		} );

		AddTooltip(TooltipType.pvp_wait_click_garrison_units_select_warrior, new TooltipEntry {
			hideOnFinish = false,
			pointObject = "UI town scene/GUI/GUI camera/Windows panel/Garrison units window/Scroll View/Squad Grid/1 Squad/Unit Shop/Shop Scroll View/Unit Grid/Entry 00, id = 1",
			pointDirection = TooltipArrowDirection.down
		} );

		AddTooltip(TooltipType.pvp_wait_click_garrison_units_slot2, new TooltipEntry {
			hideOnFinish = false,
			pointObject = "UI town scene/GUI/GUI camera/Windows panel/Garrison units window/Scroll View/Squad Grid/1 Squad/Unit Grid/2 Unit",
			pointDirection = TooltipArrowDirection.down
		} );

		AddTooltip(TooltipType.pvp_wait_click_garrison_units_select_archer, new TooltipEntry {
			hideOnFinish = false,
			pointObject = "UI town scene/GUI/GUI camera/Windows panel/Garrison units window/Scroll View/Squad Grid/1 Squad/Unit Shop/Shop Scroll View/Unit Grid/Entry 01, id = 4",
			pointDirection = TooltipArrowDirection.down
		} );

		AddTooltip(TooltipType.pvp_wait_click_garrison_units_slot3, new TooltipEntry {
			hideOnFinish = false,
			pointObject = "UI town scene/GUI/GUI camera/Windows panel/Garrison units window/Scroll View/Squad Grid/1 Squad/Unit Grid/3 Unit",
			pointDirection = TooltipArrowDirection.down
		} );

		AddTooltip(TooltipType.pvp_wait_click_garrison_units_select_mage, new TooltipEntry {
			hideOnFinish = false,
			pointObject = "UI town scene/GUI/GUI camera/Windows panel/Garrison units window/Scroll View/Squad Grid/1 Squad/Unit Shop/Shop Scroll View/Unit Grid/Entry 02, id = 7",
			pointDirection = TooltipArrowDirection.down
		} );

		// Arrow Right on the garrison units window, chained to the second-wave explanation.
		AddTooltip(TooltipType.pvp_wait_click_garrison_units_second_wave, new TooltipEntry {
			nextPart = TooltipType.pvp_say_about_garrison_units_second_wave,
			pointObject = "UI town scene/GUI/GUI camera/Windows panel/Garrison units window/Arrow Right",
			pointDirection = TooltipArrowDirection.right
		} );

		AddTooltip(TooltipType.pvp_say_about_garrison_units_second_wave, new TooltipEntry {
			mentor = TooltipMentor.female,
			textShiftY = -120
		} );

		// Text-only close of the unit placement sequence.
		AddTooltip(TooltipType.pvp_wait_click_garrison_units_done, new TooltipEntry {
			mentor = TooltipMentor.female,
			textShiftY = -120
		} );

		// Siege button with the male mentor, followed by the Start Battle Button in the pvp enemy
		// window.
		AddTooltip(TooltipType.pvp_wait_click_seige2, new TooltipEntry {
			mentor = TooltipMentor.male,
			textShiftY = -120,
			pointObject = "Siege button",
			pointDirection = TooltipArrowDirection.right
		} );

		AddTooltip(TooltipType.pvp_wait_click_seige_go, new TooltipEntry {
			pointObject = "UI town scene/GUI/GUI camera/Windows panel/PVP Enemy window/Start Battle Button",
			pointDirection = TooltipArrowDirection.right
		} );

		// The pvp battle's only step. It pauses time while the mentor speaks.
		AddTooltip(TooltipType.battle_pvp_say_tower_was_destroed, new TooltipEntry {
			preStartAction = () => {
				UnityEngine.Time.timeScale = 0;
			},
			preFinishAction = () => {
				UnityEngine.Time.timeScale = 1;
			},
			mentor = TooltipMentor.male,
			textShiftY = -70
		} );

		// Overlays "Glory" with default size and colours.
		AddTooltip(TooltipType.town_3_say_you_gain_rating_in_pvp, new TooltipEntry() {
			mentor = TooltipMentor.female,
			textShiftY = -70,
			overlayObject = "Glory"
		} );

		AddTooltip(TooltipType.town_3_say_you_did_well_setting_wave, new TooltipEntry() {
			mentor = TooltipMentor.female,
			textShiftY = -70,
		} );

		AddTooltip(TooltipType.town_3_say_you_should_set_second_wave, new TooltipEntry() {
			mentor = TooltipMentor.female,
			textShiftY = -70,
		} );

		// Heads a chain of three: the warriors building, then HUD Entry 3 Train button, then the
		// first entry's Train button.
		AddTooltip(TooltipType.town_3_say_you_can_upgrade_warriors, new TooltipEntry() {
			nextPart = TooltipType.town_3_wait_click_warriors,
			mentor = TooltipMentor.female,
			textShiftY = -70,
		} );

		AddTooltip(TooltipType.town_3_wait_click_warriors, new TooltipEntry() {
			nextPart = TooltipType.town_3_wait_click_building_menu_train,
			textShiftY = -70,
			pointObject = ProjectSettingsDbBuildings.GetMapName(models.content.building.BuildingName.Warriors),
			pointDirection = TooltipArrowDirection.down
		} );

		AddTooltip(TooltipType.town_3_wait_click_building_menu_train, new TooltipEntry() {
			nextPart = TooltipType.town_3_wait_click_warriors_warrior_upgrade,
			textShiftY = -70,
			pointObject = "UI town scene/GUI/GUI camera/HUD panel/HUD bottom central anchor/Building menu/Grid/Entry 3/Train button",
			pointDirection = TooltipArrowDirection.down
		} );

		// Final tutorial step. Its finish hook is where completion is reported.
		AddTooltip(TooltipType.town_3_wait_click_warriors_warrior_upgrade, new TooltipEntry() {
			postFinishAction = () => {
				// Sends the completion once to each analytics call in turn: the project's own
				// tutorial_finish event, DevToDev TUTORIAL_COMPLETED, AppsFlyer "tutorial" with an
				// empty value, MATBinding "tutorial", and a logged fb_mobile_tutorial_completion
				// event carrying fb_success true and fb_content_id "tutorial".
				ProjectSettingsDbAnalytics.NewEvent_Tutorial("tutorial_finish");
				DevToDevSDK.Tutorial(DevToDevTutorial.TUTORIAL_COMPLETED);
				AppsFlyer.trackEvent("tutorial", "");
				MATBinding.MeasureAction("tutorial");
				FB.AppEvents.LogEvent("fb_mobile_tutorial_completion", null, new System.Collections.Generic.Dictionary<string, object>() {
					{ "fb_success", true },
					{ "fb_content_id", "tutorial" }

				});
			},
			textShiftY = -70,
			pointObject = "UI town scene/GUI/GUI camera/Windows panel/Building units window/Grid/Entry 1/Train button",
			pointDirection = TooltipArrowDirection.right
		} );

		// First dialogue group, five lines. The male and female mentors alternate, and the female
		// lines sit on the right; 7_2 alone shifts text by -150.
		AddTooltip(TooltipType.end_battle_dialogue_7_1, new TooltipEntry() {
			nextPart = TooltipType.end_battle_dialogue_7_2,
			mentor = TooltipMentor.male,
			textShiftY = -70
		} );

		AddTooltip(TooltipType.end_battle_dialogue_7_2, new TooltipEntry() {
			nextPart = TooltipType.end_battle_dialogue_7_3,
			mentor = TooltipMentor.female,
			mentorPosition = TooltipMentorPosition.right,
			textShiftY = -150
		} );

		AddTooltip(TooltipType.end_battle_dialogue_7_3, new TooltipEntry() {
			nextPart = TooltipType.end_battle_dialogue_7_4,
			mentor = TooltipMentor.male,
			textShiftY = -70
		} );

		AddTooltip(TooltipType.end_battle_dialogue_7_4, new TooltipEntry() {
			nextPart = TooltipType.end_battle_dialogue_7_5,
			mentor = TooltipMentor.female,
			mentorPosition = TooltipMentorPosition.right,
			textShiftY = -70
		} );

		// Last line of group 7. With no nextPart, its finish loads the Town scene by the name
		// ProjectSettingsDbScenes gives for Type.Town.
		AddTooltip(TooltipType.end_battle_dialogue_7_5, new TooltipEntry() {
			postFinishAction = () => {
				ProjectSettingsSceneLoader.thisStatic.LoadLevel(ProjectSettingsDbScenes.GetName(ProjectSettingsDbScenes.Type.Town));
			},
			mentor = TooltipMentor.male,
			textShiftY = -70
		} );

		// Group 12 opens with the female mentor, and the male speaks from the right.
		AddTooltip(TooltipType.end_battle_dialogue_12_1, new TooltipEntry() {
			nextPart = TooltipType.end_battle_dialogue_12_2,
			mentor = TooltipMentor.female,
			textShiftY = -70
		} );

		AddTooltip(TooltipType.end_battle_dialogue_12_2, new TooltipEntry() {
			nextPart = TooltipType.end_battle_dialogue_12_3,
			mentor = TooltipMentor.male,
			mentorPosition = TooltipMentorPosition.right,
			textShiftY = -70
		} );

		AddTooltip(TooltipType.end_battle_dialogue_12_3, new TooltipEntry() {
			nextPart = TooltipType.end_battle_dialogue_12_4,
			mentor = TooltipMentor.female,
			textShiftY = -70
		} );

		// Ends group 12 with the same Town load as every group's last line.
		AddTooltip(TooltipType.end_battle_dialogue_12_4, new TooltipEntry() {
			postFinishAction = () => {
				ProjectSettingsSceneLoader.thisStatic.LoadLevel(ProjectSettingsDbScenes.GetName(ProjectSettingsDbScenes.Type.Town));
			},
			mentor = TooltipMentor.male,
			mentorPosition = TooltipMentorPosition.right,
			textShiftY = -70
		} );


		// Group 17, five alternating lines.
		AddTooltip(TooltipType.end_battle_dialogue_17_1, new TooltipEntry() {
			nextPart = TooltipType.end_battle_dialogue_17_2,
			mentor = TooltipMentor.male,
			textShiftY = -70
		} );

		AddTooltip(TooltipType.end_battle_dialogue_17_2, new TooltipEntry() {
			nextPart = TooltipType.end_battle_dialogue_17_3,
			mentor = TooltipMentor.female,
			mentorPosition = TooltipMentorPosition.right,
			textShiftY = -70
		} );

		AddTooltip(TooltipType.end_battle_dialogue_17_3, new TooltipEntry() {
			nextPart = TooltipType.end_battle_dialogue_17_4,
			mentor = TooltipMentor.male,
			textShiftY = -70
		} );

		AddTooltip(TooltipType.end_battle_dialogue_17_4, new TooltipEntry() {
			nextPart = TooltipType.end_battle_dialogue_17_5,
			mentor = TooltipMentor.female,
			mentorPosition = TooltipMentorPosition.right,
			textShiftY = -70
		} );

		AddTooltip(TooltipType.end_battle_dialogue_17_5, new TooltipEntry() {
			postFinishAction = () => {
				ProjectSettingsSceneLoader.thisStatic.LoadLevel(ProjectSettingsDbScenes.GetName(ProjectSettingsDbScenes.Type.Town));
			},
			mentor = TooltipMentor.male,
			textShiftY = -70
		} );


		AddTooltip(TooltipType.end_battle_dialogue_22_1, new TooltipEntry() {
			nextPart = TooltipType.end_battle_dialogue_22_2,
			mentor = TooltipMentor.male,
			textShiftY = -70
		} );

		AddTooltip(TooltipType.end_battle_dialogue_22_2, new TooltipEntry() {
			nextPart = TooltipType.end_battle_dialogue_22_3,
			mentor = TooltipMentor.female,
			mentorPosition = TooltipMentorPosition.right,
			textShiftY = -70
		} );

		AddTooltip(TooltipType.end_battle_dialogue_22_3, new TooltipEntry() {
			nextPart = TooltipType.end_battle_dialogue_22_4,
			mentor = TooltipMentor.female,
			mentorPosition = TooltipMentorPosition.right,
			textShiftY = -70
		} );

		AddTooltip(TooltipType.end_battle_dialogue_22_4, new TooltipEntry() {
			nextPart = TooltipType.end_battle_dialogue_22_5,
			mentor = TooltipMentor.female,
			mentorPosition = TooltipMentorPosition.right,
			textShiftY = -70
		} );

		AddTooltip(TooltipType.end_battle_dialogue_22_5, new TooltipEntry() {
			postFinishAction = () => {
				ProjectSettingsSceneLoader.thisStatic.LoadLevel(ProjectSettingsDbScenes.GetName(ProjectSettingsDbScenes.Type.Town));
			},
			mentor = TooltipMentor.male,
			textShiftY = -70
		} );


		// Group 27 has four lines and ends on a female line.
		AddTooltip(TooltipType.end_battle_dialogue_27_1, new TooltipEntry() {
			nextPart = TooltipType.end_battle_dialogue_27_2,
			mentor = TooltipMentor.male,
			textShiftY = -70
		} );

		AddTooltip(TooltipType.end_battle_dialogue_27_2, new TooltipEntry() {
			nextPart = TooltipType.end_battle_dialogue_27_3,
			mentor = TooltipMentor.female,
			mentorPosition = TooltipMentorPosition.right,
			textShiftY = -70
		} );

		AddTooltip(TooltipType.end_battle_dialogue_27_3, new TooltipEntry() {
			nextPart = TooltipType.end_battle_dialogue_27_4,
			mentor = TooltipMentor.male,
			textShiftY = -70
		} );

		AddTooltip(TooltipType.end_battle_dialogue_27_4, new TooltipEntry() {
			postFinishAction = () => {
				ProjectSettingsSceneLoader.thisStatic.LoadLevel(ProjectSettingsDbScenes.GetName(ProjectSettingsDbScenes.Type.Town));
			},
			mentor = TooltipMentor.female,
			mentorPosition = TooltipMentorPosition.right,
			textShiftY = -70
		} );

		// Group 32 is the longest, eight lines, and opens with two male lines in a row.
		AddTooltip(TooltipType.end_battle_dialogue_32_1, new TooltipEntry() {
			nextPart = TooltipType.end_battle_dialogue_32_2,
			mentor = TooltipMentor.male,
			textShiftY = -70
		} );

		AddTooltip(TooltipType.end_battle_dialogue_32_2, new TooltipEntry() {
			nextPart = TooltipType.end_battle_dialogue_32_3,
			mentor = TooltipMentor.male,
			textShiftY = -70
		} );

		AddTooltip(TooltipType.end_battle_dialogue_32_3, new TooltipEntry() {
			nextPart = TooltipType.end_battle_dialogue_32_4,
			mentor = TooltipMentor.female,
			mentorPosition = TooltipMentorPosition.right,
			textShiftY = -70
		} );

		AddTooltip(TooltipType.end_battle_dialogue_32_4, new TooltipEntry() {
			nextPart = TooltipType.end_battle_dialogue_32_5,
			mentor = TooltipMentor.male,
			textShiftY = -70
		} );

		AddTooltip(TooltipType.end_battle_dialogue_32_5, new TooltipEntry() {
			nextPart = TooltipType.end_battle_dialogue_32_6,
			mentor = TooltipMentor.female,
			mentorPosition = TooltipMentorPosition.right,
			textShiftY = -70
		} );

		AddTooltip(TooltipType.end_battle_dialogue_32_6, new TooltipEntry() {
			nextPart = TooltipType.end_battle_dialogue_32_7,
			mentor = TooltipMentor.male,
			textShiftY = -70
		} );

		AddTooltip(TooltipType.end_battle_dialogue_32_7, new TooltipEntry() {
			nextPart = TooltipType.end_battle_dialogue_32_8,
			mentor = TooltipMentor.female,
			mentorPosition = TooltipMentorPosition.right,
			textShiftY = -70
		} );

		AddTooltip(TooltipType.end_battle_dialogue_32_8, new TooltipEntry() {
			postFinishAction = () => {
				ProjectSettingsSceneLoader.thisStatic.LoadLevel(ProjectSettingsDbScenes.GetName(ProjectSettingsDbScenes.Type.Town));
			},
			mentor = TooltipMentor.male,
			textShiftY = -70
		} );


		// Group 37, five alternating lines.
		AddTooltip(TooltipType.end_battle_dialogue_37_1, new TooltipEntry() {
			nextPart = TooltipType.end_battle_dialogue_37_2,
			mentor = TooltipMentor.male,
			textShiftY = -70
		} );

		AddTooltip(TooltipType.end_battle_dialogue_37_2, new TooltipEntry() {
			nextPart = TooltipType.end_battle_dialogue_37_3,
			mentor = TooltipMentor.female,
			mentorPosition = TooltipMentorPosition.right,
			textShiftY = -70
		} );

		AddTooltip(TooltipType.end_battle_dialogue_37_3, new TooltipEntry() {
			nextPart = TooltipType.end_battle_dialogue_37_4,
			mentor = TooltipMentor.male,
			textShiftY = -70
		} );

		AddTooltip(TooltipType.end_battle_dialogue_37_4, new TooltipEntry() {
			nextPart = TooltipType.end_battle_dialogue_37_5,
			mentor = TooltipMentor.female,
			mentorPosition = TooltipMentorPosition.right,
			textShiftY = -70
		} );

		AddTooltip(TooltipType.end_battle_dialogue_37_5, new TooltipEntry() {
			postFinishAction = () => {
				ProjectSettingsSceneLoader.thisStatic.LoadLevel(ProjectSettingsDbScenes.GetName(ProjectSettingsDbScenes.Type.Town));
			},
			mentor = TooltipMentor.male,
			textShiftY = -70
		} );


		// Group 42, three lines.
		AddTooltip(TooltipType.end_battle_dialogue_42_1, new TooltipEntry() {
			nextPart = TooltipType.end_battle_dialogue_42_2,
			mentor = TooltipMentor.male,
			textShiftY = -70
		} );

		AddTooltip(TooltipType.end_battle_dialogue_42_2, new TooltipEntry() {
			nextPart = TooltipType.end_battle_dialogue_42_3,
			mentor = TooltipMentor.female,
			mentorPosition = TooltipMentorPosition.right,
			textShiftY = -70
		} );

		AddTooltip(TooltipType.end_battle_dialogue_42_3, new TooltipEntry() {
			postFinishAction = () => {
				ProjectSettingsSceneLoader.thisStatic.LoadLevel(ProjectSettingsDbScenes.GetName(ProjectSettingsDbScenes.Type.Town));
			},
			mentor = TooltipMentor.male,
			textShiftY = -70
		} );


		AddTooltip(TooltipType.end_battle_dialogue_47_1, new TooltipEntry() {
			nextPart = TooltipType.end_battle_dialogue_47_2,
			mentor = TooltipMentor.male,
			textShiftY = -70
		} );

		AddTooltip(TooltipType.end_battle_dialogue_47_2, new TooltipEntry() {
			nextPart = TooltipType.end_battle_dialogue_47_3,
			mentor = TooltipMentor.female,
			mentorPosition = TooltipMentorPosition.right,
			textShiftY = -70
		} );

		AddTooltip(TooltipType.end_battle_dialogue_47_3, new TooltipEntry() {
			nextPart = TooltipType.end_battle_dialogue_47_4,
			mentor = TooltipMentor.female,
			mentorPosition = TooltipMentorPosition.right,
			textShiftY = -70
		} );

		AddTooltip(TooltipType.end_battle_dialogue_47_4, new TooltipEntry() {
			nextPart = TooltipType.end_battle_dialogue_47_5,
			mentor = TooltipMentor.female,
			mentorPosition = TooltipMentorPosition.right,
			textShiftY = -70
		} );

		// Final entry registered. It loads the Town scene on finish, and the static constructor
		// ends after it.
		AddTooltip(TooltipType.end_battle_dialogue_47_5, new TooltipEntry() {
			postFinishAction = () => {
				ProjectSettingsSceneLoader.thisStatic.LoadLevel(ProjectSettingsDbScenes.GetName(ProjectSettingsDbScenes.Type.Town));
			},
			mentor = TooltipMentor.male,
			textShiftY = -70
		} );
	}
}
