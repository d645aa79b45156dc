/*
 * Builds a static table of tutorial steps and end-of-battle dialogue lines, keyed by TooltipType.
 * The static constructor runs once, before any static member of Tutorial is first used. It calls
 * AddTooltip for each type, and AddTooltip gives each entry a 64-bit word index and a one-bit mask
 * taken from the enum's numeric value before adding it to tooltipDict. Each TooltipEntry is plain
 * configuration: what input finishes it, whether it hides, which scene path to point at or
 * whitelist, which mentor to show, and optional callbacks around start and finish. Many entries
 * name a nextPart, which chains steps into sequences.
 */
using System;
using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// A static container: its data is the enums, the do_not_overlay set and the tooltipDict table,
/// which the static constructor fills with one entry per TooltipType.
/// </summary>
public static class Tutorial
{
    /// <summary>
    /// The kind of input that finishes a tooltip. TooltipEntry defaults to tap. Entries that set
    /// none, such as the hire steps and battle_2_wait_cannon_front, finish by some means other than
    /// the built-in tap or drag. dragStart is set only by battle_2_wait_drag_spell_cannon.
    /// </summary>
    public enum ActionToFinish
    {
        none,
        tap,
        dragStart,
        dragOut
    }

    /// <summary>
    /// Arrow orientation used with pointObject or pointObjectFormat. The TooltipEntry default is
    /// none, and entries that only show mentor text keep that default.
    /// </summary>
    public enum TooltipArrowDirection
    {
        none,
        up,
        down,
        right,
        left
    }

    /// <summary>
    /// Which mentor portrait accompanies the text. The default is none, so entries that only point
    /// at something, such as the build-button steps, show no mentor.
    /// </summary>
    public enum TooltipMentor
    {
        none,
        male,
        female
    }

    /// <summary>
    /// Side of the screen for the mentor. The default is left, so every entry that wants the mentor
    /// on the right sets right explicitly.
    /// </summary>
    public enum TooltipMentorPosition
    {
        left,
        right
    }

    /// <summary>
    /// The numeric value of each member matters. AddTooltip divides it by 64 to get the word index
    /// and uses the remainder as the bit number, so inserting, removing or reordering members
    /// shifts pack_index and flag for every later member. The tutorial steps take values 0 through
    /// 99, TUTORIAL_LAST_ELEMENT is 100, and the dialogues run up to TOOLTIPS_LAST_ELEMENT at 145.
    /// Word indices 0, 1 and 2 therefore cover them all.
    /// </summary>
    public enum TooltipType
    {
        /// <summary>
        /// Values 0 to 2. Their entries point down at unit slots 1, 2 and 3 with no mentor.
        /// battle_4_mathew_pvp_say_send_warrior names the warrior one as its nextPart.
        /// </summary>
        battle_wait_click_spawn_warrior,
        battle_wait_click_spawn_archer,
        battle_wait_click_spawn_mage,

        /// <summary>
        /// Value 3. It focuses the camera on the town square and points at it, while the three
        /// town_wait_click_hire_* members that follow (4 to 6) use a formatted path into the Town
        /// Square window's unit grid.
        /// </summary>
        town_0_wait_click_hire_warrior,
        town_wait_click_hire_warrior,
        town_wait_click_hire_archer,
        town_wait_click_hire_mage,
        town_wait_click_finish_hire,

        /// <summary>
        /// Values 8 and 9. The first repeats the town-square focus-and-point setup. The second
        /// shows female mentor text only.
        /// </summary>
        old_player_before_30_wait_click_square,
        old_player_before_30_say_after_hired,

        /// <summary>
        /// Values 10 to 13, a battle sequence in which each step pauses time on start and unpauses
        /// it before finishing.
        /// </summary>
        battle_1_hello_mentor_battle,
        battle_1_show_our_camp,
        battle_1_show_morale_elapsed,
        battle_1_wait_click_spawn_warrior_3,

        /// <summary>
        /// Values 14 to 27, a town sequence: farm build, archers build, town square, then the
        /// campaign button and the first map battle.
        /// </summary>
        town_0_bye_mentor_battle,
        town_0_hello_mentor_town,
        town_0_wait_click_farm,
        town_0_wait_click_farm_menu_build,
        town_0_wait_click_farm_build,
        town_0_wait_click_farm_finish,
        town_0_wait_click_archers,
        town_0_wait_click_archers_menu_build,
        town_0_wait_click_archers_build,
        town_0_wait_click_archers_finish,
        town_0_wait_click_square,
        town_0_wait_click_campaign,
        town_0_wait_click_map_battle_1,
        town_0_wait_click_map_battle_1_go,

        /// <summary>
        /// Values 28 to 32 are battle steps around the spell cannon. The town_1 members that follow
        /// take 33 to 45.
        /// </summary>
        battle_2_say_warriors_are_coming,
        battle_2_say_mages_are_coming,
        battle_2_say_about_spell_cannon,
        battle_2_wait_drag_spell_cannon,
        battle_2_wait_cannon_front,
        town_1_say_collect,
        town_1_wait_click_collect_farm,
        town_1_wait_click_collect_sawmill,
        town_1_wait_click_collect_quarry,
        town_1_wait_click_collect_goldmine,
        town_1_wait_click_mages,
        town_1_wait_click_mages_menu_build,
        town_1_wait_click_mages_build,
        town_1_wait_click_mages_finish,
        town_1_wait_click_square,
        town_1_wait_click_campaign,
        town_1_wait_click_map_battle_2,
        town_1_wait_click_map_battle_2_go,

        /// <summary>
        /// Values 46 to 48 are paused battle announcements. The town_2 members take 49 to 56:
        /// achievements, town square and the siege buttons.
        /// </summary>
        battle_3_say_warriors_are_coming,
        battle_3_say_archers_are_coming,
        battle_3_say_mages_are_coming,
        town_2_wait_click_achievement,
        town_2_wait_click_achievement_claim1,
        town_2_wait_click_achievement_tab,
        town_2_wait_click_achievement_claim2,
        town_2_wait_click_achievement_close,
        town_2_wait_click_square,
        town_2_wait_click_seige,
        town_2_wait_click_seige_go,

        /// <summary>
        /// Values 57 to 60 are battle steps and the town_3 members take 61 to 71.
        /// town_3_pvp_wait_click_workshop_menu_build is 63, the last bit of word 0, and
        /// town_3_pvp_wait_click_workshop_build is 64, bit 0 of word 1.
        /// </summary>
        battle_4_mathew_pvp_say_send_warrior,
        battle_4_mathew_pvp_say_about_thrasher,
        battle_4_mathew_pvp_say_about_magic_tower,
        battle_4_mathew_pvp_say_about_cannon_tower,
        town_3_pvp_intro,
        town_3_pvp_wait_click_workshop,
        town_3_pvp_wait_click_workshop_menu_build,
        town_3_pvp_wait_click_workshop_build,
        town_3_pvp_wait_click_workshop_finish,
        town_3_pvp_wait_click_garrison_1,
        town_3_pvp_wait_click_garrison_menu_build,
        town_3_pvp_wait_click_garrison_build,
        town_3_pvp_wait_click_garrison_finish,
        town_3_pvp_wait_click_garrison_towers,
        town_3_pvp_wait_click_square,

        // defense
        constructor_start,
        /// <summary>
        /// constructor_start, just above, is 72, and this group runs to constructor_finish at 93.
        /// Its members alternate text steps, cell selections and button presses in the defense
        /// editor.
        /// </summary>
        constructor_lets_build_tower_text,
        constructor_lets_build_tower_press_build_button1,
        constructor_lets_build_tower_press_build_button2,
        constructor_lets_build_tower_press_build_button3,
        constructor_lets_build_two_more_towers,
        constructor_lets_set_units_text,
        constructor_lets_set_units_select_cell1,
        constructor_lets_set_units_press_unit1,
        constructor_lets_set_units_select_cell2,
        constructor_lets_set_units_press_unit2,
        constructor_lets_set_units_select_cell3,
        constructor_lets_set_units_press_unit3,
        constructor_lets_build_barrier_text,
        constructor_lets_build_barrier_select_cell1,
        constructor_lets_build_barrier_press_build_button1,
        constructor_lets_build_barrier_select_cell2,
        constructor_lets_build_barrier_press_build_button2,
        constructor_lets_build_barrier_select_cell3,
        constructor_lets_build_barrier_press_build_button3,
        constructor_lets_test_this_defense,
        constructor_finish,

        // spelltowerquest
        spelltowerquest_start,
        /// <summary>
        /// spelltowerquest_start, just above, is 94, and this chain ends with
        /// spelltowerquest_click_buildinginfo_build at 98. town_4_wait_click_garrison_units_done is
        /// 99.
        /// </summary>
        spelltowerquest_click_show_button,
        spelltowerquest_click_spelltower,
        spelltowerquest_click_buildingmenu_build,
        spelltowerquest_click_buildinginfo_build,

        // show me how
        town_4_wait_click_garrison_units_done,

        /// <summary>
        /// Value 100, which gives pack_index 1 and flag 1UL &lt;&lt; 36. It sits between the
        /// tutorial steps and the end-of-battle dialogues, and it is registered with an empty entry
        /// like any other type.
        /// </summary>
        TUTORIAL_LAST_ELEMENT,

        /// <summary>
        /// Dialogue members follow in groups. Each group is one line per entry, chained by
        /// nextPart, and the last entry of each group loads the town scene.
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
        /// Value 145, which gives pack_index 2 and flag 1UL &lt;&lt; 17. It is registered with an
        /// empty entry, as TUTORIAL_LAST_ELEMENT is.
        /// </summary>
        TOOLTIPS_LAST_ELEMENT
    }

    /// <summary>
    /// The set of types that go without the overlay, looked up by membership, so the order and any
    /// repeats in the initializer do not matter. The reference is readonly, but the set itself can
    /// still be modified. Both listed types are the map-click steps whose entries point at a
    /// campaign node.
    /// </summary>
    public static readonly HashSet<TooltipType> do_not_overlay = new HashSet<TooltipType>
    {
        TooltipType.town_0_wait_click_map_battle_1,
        TooltipType.town_1_wait_click_map_battle_2
    };

    /// <summary>
    /// Configuration for one tooltip step. Only the static constructor here creates these, with
    /// object initializers. Those initializers run after this constructor, so any property set
    /// there replaces the default assigned below.
    /// </summary>
    public class TooltipEntry
    {
        /// <summary>
        /// Defaults: finish by tap, hide on finish, auto-finish on, no mentor, mentor on the left,
        /// no arrow, overlay size multiplier one, and white start and end colours.
        /// elementsWhiteList and pointObjectFormat are not assigned, so they start as null.
        /// </summary>
        public TooltipEntry()
        {
            pack_index = 0;
            flag = 0;
            actionToFinish = ActionToFinish.tap;
            hideOnFinish = true;
            autoFinisher = true;
            preStartAction = null;
            postStartAction = null;
            nextPart = null;
            preFinishAction = null;
            postFinishAction = null;
            mentor = TooltipMentor.none;
            mentorPosition = TooltipMentorPosition.left;
            textShiftY = 0;
            pointObject = null;
            pointDirection = TooltipArrowDirection.none;
            overlayObject = null;
            overlayObjectSizeMod = Vector2.one;
            colourObjects = null;
            colourStart = Color.white;
            colourEnd = Color.white;
        }

        /// <summary>
        /// Index of the 64-bit word that holds this type's bit. AddTooltip overwrites it from the
        /// TooltipType value, so setting it in an initializer has no lasting effect.
        /// </summary>
        public UInt64 pack_index { get; set; }
        /// <summary>
        /// A mask with exactly one bit set, at position (value % 64). Combined with pack_index, it
        /// locates the type in an array of ulong words. AddTooltip also overwrites it.
        /// </summary>
        public UInt64 flag { get; set; }
        
        /// <summary>
        /// Which input finishes the step. The hire steps and battle_2_wait_cannon_front set none,
        /// and the spell drag step sets dragStart.
        /// </summary>
        public ActionToFinish actionToFinish { get; set; }
        /// <summary>
        /// Defaults to true. Most town steps that lead directly into another UI action set it to
        /// false.
        /// </summary>
        public Boolean hideOnFinish { get; set; }
        /// <summary>
        /// Defaults to true. The constructor text step and the cell-selection steps set it to
        /// false.
        /// </summary>
        public Boolean autoFinisher { get; set; }
        /// <summary>
        /// Full scene-hierarchy paths. Several entries list the element that holds the pointed-at
        /// button, for example "Grid/Entry 1" while pointing at "Grid/Entry 1/Upgrade button". It
        /// is null unless set.
        /// </summary>
        public String[] elementsWhiteList { get; set; }

        /// <summary>
        /// Runs after the step starts. In this table it is used for camera focus, enabling input
        /// flags on TargetProxy, and turning the blink tween on.
        /// </summary>
        public Action postStartAction { get; set; }
        /// <summary>
        /// Runs before the step starts. In this table it mostly pauses time, and in two cases it
        /// also moves the camera first.
        /// </summary>
        public Action preStartAction { get; set; }

        /// <summary>
        /// The type of the step that continues this one. Null (the default) ends the chain. Chains
        /// built here include the map-click triples, the spell-cannon pair and every dialogue
        /// group.
        /// </summary>
        public TooltipType? nextPart { get; set; }

        /// <summary>
        /// Runs before finishing. Every battle entry that pauses in preStartAction unpauses here,
        /// which keeps each entry's pause and unpause balanced.
        /// </summary>
        public Action preFinishAction { get; set; }
        /// <summary>
        /// Runs after finishing. Most entries use it to send a DbConversion step and then start
        /// follow-up work such as coroutines, a camera move or a scene load.
        /// </summary>
        public Action postFinishAction { get; set; }

        // set up mentor
        public TooltipMentor mentor { get; set; }
        /// <summary>
        /// Only meaningful when a mentor is shown. Some entries set it while leaving mentor at
        /// none, as town_0_wait_click_map_battle_1_go does.
        /// </summary>
        public TooltipMentorPosition mentorPosition { get; set; }
        /// <summary>
        /// Vertical offset for the text. Values in this table are zero or negative, from -20 to
        /// -250.
        /// </summary>
        public Single textShiftY { get; set; }

        // set up pointing arrow
        public String pointObject { get; set; }
        /// <summary>
        /// A composite format string with placeholders {0} and {1}, so it needs two arguments
        /// before it becomes a path. The entries that set it leave pointObject null.
        /// </summary>
        public String pointObjectFormat { get; set; }
        /// <summary>
        /// Defaults to none. Entries with a pointObject in this table also set a direction.
        /// </summary>
        public TooltipArrowDirection pointDirection { get; set; }

        // set up overlay
        public String overlayObject { get; set; }
        /// <summary>
        /// Size multiplier for the overlay target. The default Vector2.one leaves the size
        /// unchanged.
        /// </summary>
        public Vector2 overlayObjectSizeMod { get; set; }

        // objects colouring
        public String[] colourObjects { get; set; }
        /// <summary>
        /// colourStart and colourEnd both default to white. colourObjects defaults to null.
        /// </summary>
        public Color colourStart { get; set; }
        public Color colourEnd { get; set; }
    }

    /// <summary>
    /// Public and mutable, and filled only by AddTooltip. Its initializer runs before the static
    /// constructor body, so the dictionary exists when the first AddTooltip call adds to it.
    /// </summary>
    public static Dictionary<TooltipType, TooltipEntry> tooltipDict = new Dictionary<TooltipType, TooltipEntry>();

    /// <summary>
    /// Assigns the entry its bit position and registers it. For example,
    /// town_3_pvp_wait_click_workshop_build has value 64: 64 / 64 = 1 is pack_index, 64 % 64 = 0 is
    /// the bit, so flag = 1. For value 63 the result is pack_index 0 and flag 0x8000000000000000.
    /// </summary>
    static void AddTooltip(TooltipType type, TooltipEntry tooltip)
    {
        // Integer division on the unsigned value, so values 0 to 63 map to word 0, 64 to 127 to
        // word 1, and 128 to 145 to word 2.
        tooltip.pack_index = (UInt64)type / 64;
        // The remainder is 0 to 63, which always fits in a byte.
        Byte flag_byte = (Byte)((UInt64)type % 64);
        // The 1UL literal makes this a 64-bit shift. With a plain int literal, C# masks the shift
        // count to five bits, so 1 << 36 would become 1 << 4 and collide with value 4.
        tooltip.flag = 0x1UL << flag_byte;
        // Dictionary.Add throws on a duplicate key, so each type can be registered only once. A
        // second registration would fail the static constructor and leave Tutorial unusable.
        tooltipDict.Add(type, tooltip);
    }

    /// <summary>
    /// Runs once per app domain before Tutorial is first used. The order of the calls below affects
    /// only dictionary insertion order. pack_index and flag depend solely on each enum value.
    /// Arguments such as GetMapName results and DbShowMeHow.townHUD are read now, while the
    /// delegate bodies run only when the tooltip system invokes them.
    /// </summary>
    static Tutorial()
    {
        // The two boundary members get ordinary empty entries, so a lookup by either one finds an
        // entry with default settings and its own bit.
        AddTooltip(TooltipType.TUTORIAL_LAST_ELEMENT, new TooltipEntry { });
        AddTooltip(TooltipType.TOOLTIPS_LAST_ELEMENT, new TooltipEntry { });

        // Show me how
        
        AddTooltip(TooltipType.battle_wait_click_spawn_warrior, new TooltipEntry
        {
            pointObject = "Unit slot 1",
            pointDirection = TooltipArrowDirection.down
        });

        // Same as the warrior slot entry, but pointing at slot 2.
        AddTooltip(TooltipType.battle_wait_click_spawn_archer, new TooltipEntry
        {
            pointObject = "Unit slot 2",
            pointDirection = TooltipArrowDirection.down
        });

        // Same again for slot 3. These three show-me-how entries keep the default tap finish and
        // hide behaviour.
        AddTooltip(TooltipType.battle_wait_click_spawn_mage, new TooltipEntry
        {
            pointObject = "Unit slot 3",
            pointDirection = TooltipArrowDirection.down
        });

        // Hire

        AddTooltip(TooltipType.town_0_wait_click_hire_warrior, new TooltipEntry
        {
            postStartAction = delegate ()
            {
                // Runs after the step starts. It centres the town camera on the town square's
                // current local position at far zoom over 0.3, the same call used by the other
                // town-square steps below.
                UITownCamera.thisStatic.Focus(0.3f, PlayerTownStructure.thisStatic.townSquare.transform.localPosition, UITownCamera.thisStatic.CalculateFarZoom());
            },
            hideOnFinish = false,
            mentor = TooltipMentor.female,
            textShiftY = -250,
            pointObject = "Town Square",
            pointDirection = TooltipArrowDirection.left
        });

        // The path has two placeholders, which must be filled before lookup. actionToFinish is
        // none, so a tap on the overlay does not end this step.
        AddTooltip(TooltipType.town_wait_click_hire_warrior, new TooltipEntry
        {
            hideOnFinish = false,
            pointObjectFormat = "UI town scene/GUI/GUI camera/Windows panel/Town Square Window/Units collection/Grid/Entry {0}, id = {1}",
            pointDirection = TooltipArrowDirection.down,
            actionToFinish = ActionToFinish.none
        });

        // Identical to the warrior entry except for its type, so only the two format arguments
        // decide which grid entry the arrow points at.
        AddTooltip(TooltipType.town_wait_click_hire_archer, new TooltipEntry
        {
            hideOnFinish = false,
            pointObjectFormat = "UI town scene/GUI/GUI camera/Windows panel/Town Square Window/Units collection/Grid/Entry {0}, id = {1}",
            pointDirection = TooltipArrowDirection.down,
            actionToFinish = ActionToFinish.none
        });

        // Same path and settings for the third unit type.
        AddTooltip(TooltipType.town_wait_click_hire_mage, new TooltipEntry
        {
            hideOnFinish = false,
            pointObjectFormat = "UI town scene/GUI/GUI camera/Windows panel/Town Square Window/Units collection/Grid/Entry {0}, id = {1}",
            pointDirection = TooltipArrowDirection.down,
            actionToFinish = ActionToFinish.none
        });

        // Points up at the Finish button of the Town Square window's training object. hideOnFinish
        // is false.
        AddTooltip(TooltipType.town_wait_click_finish_hire, new TooltipEntry
            {
                hideOnFinish = false,
                textShiftY = -220,
                pointObject = "UI town scene/GUI/GUI camera/Windows panel/Town Square Window/Training object/Finish/Finish button",
                pointDirection = TooltipArrowDirection.up,
            });
        

        // preFinishAction is set to null explicitly, which matches the constructor default. The
        // rest repeats the town-square focus-and-point setup.
        AddTooltip(TooltipType.old_player_before_30_wait_click_square, new TooltipEntry
        {
            preFinishAction = null,
            postStartAction = delegate ()
            {
                UITownCamera.thisStatic.Focus(0.3f, PlayerTownStructure.thisStatic.townSquare.transform.localPosition, UITownCamera.thisStatic.CalculateFarZoom());
            },
            hideOnFinish = false,
            mentor = TooltipMentor.female,
            textShiftY = -250,
            pointObject = "Town Square",
            pointDirection = TooltipArrowDirection.left
        });

        // No pointer and no callbacks: female mentor text that finishes on a tap and hides, as the
        // defaults give.
        AddTooltip(TooltipType.old_player_before_30_say_after_hired, new TooltipEntry
        {
            preFinishAction = null,
            mentor = TooltipMentor.female,
            textShiftY = -250
        });

        // 1

        AddTooltip(TooltipType.battle_1_hello_mentor_battle, new TooltipEntry
        {
            preStartAction = delegate ()
            {
                // Sends the start step before time is paused, so it goes out before the step is
                // shown.
                DbConversion.Send(DbConversionStep.Step_02_Hello_Start);
                // Paired with the Unpause in preFinishAction below.
                TimeManager.Pause();
            },
            postStartAction = delegate ()
            {
                // Slows the battle camera's lerp. It stays at 1.0 through battle_1_show_our_camp,
                // whose postFinishAction sets it back to 4.0.
                UIBattleCamera.thisStatic.target_lerp_speed = 1.0f;
            },
            preFinishAction = delegate ()
            {
                // Resumes time before the finish-side work starts.
                TimeManager.Unpause();
            },
            postFinishAction = delegate ()
            {
                // Runs after unpausing. nextPart then continues with battle_1_show_our_camp.
                DbConversion.Send(DbConversionStep.Step_02_Hello_End);
            },
            nextPart = TooltipType.battle_1_show_our_camp,
            mentor = TooltipMentor.male,
            mentorPosition = TooltipMentorPosition.right,
            textShiftY = -250
        });

        // Moves the camera and points at unit slot 1. Its postFinishAction starts the
        // morale-tracking coroutine and restores the camera speed.
        AddTooltip(TooltipType.battle_1_show_our_camp, new TooltipEntry
        {
            preStartAction = delegate ()
            {
                // Sets the camera's target before time is paused. With the lerp speed still 1.0
                // from the previous step, the camera eases toward these targets.
                UIBattleCamera.thisStatic.target_position = new Vector3(15f, 13f, 1f);
                // Pitch target for the battle camera, set alongside the position target.
                UIBattleCamera.thisStatic.target_rotation = Quaternion.Euler(60f, 0f, 0f);
                // A separate yaw target, stored in its own field apart from target_rotation.
                UIBattleCamera.thisStatic.target_rotation_y = Quaternion.Euler(0f, -60f, 0f);

                // Pauses after setting the camera targets. preFinishAction resumes time.
                TimeManager.Pause();
            },
            preFinishAction = delegate ()
            {
                TimeManager.Unpause();
            },
            postFinishAction = delegate ()
            {
                // Order in this callback: send the step, move the camera to the player's base,
                // update the battle engine once, start the morale tracker, then restore the lerp
                // speed.
                DbConversion.Send(DbConversionStep.Step_02_Spawned_1);

                TutorialActions.MoveCamera_OurBase();
                // Calls the battle engine's Update directly once, so it runs before the tracking
                // coroutine begins.
                Rendering.CuteTowers.thisStatic.battleEngine.Update();
                // Starts a coroutine through CoroutineHandler's static entry point, because this
                // static class has no MonoBehaviour of its own to run it.
                CoroutineHandler.StartCoroutine_Static(TutorialActions.Track_BattleTutorial_0_EnoughMorale());

                // Restores the lerp speed that battle_1_hello_mentor_battle lowered to 1.0.
                UIBattleCamera.thisStatic.target_lerp_speed = 4.0f;
            },
            mentor = TooltipMentor.male,
            mentorPosition = TooltipMentorPosition.right,
            textShiftY = -70,
            pointObject = "Unit slot 1",
            pointDirection = TooltipArrowDirection.down
        });

        // A paused text step whose nextPart is battle_1_wait_click_spawn_warrior_3.
        AddTooltip(TooltipType.battle_1_show_morale_elapsed, new TooltipEntry
        {
            preStartAction = delegate ()
            {
                // Paired with the Unpause in preFinishAction.
                TimeManager.Pause();
            },
            preFinishAction = delegate ()
            {
                // Resumes time before the finish step is sent.
                TimeManager.Unpause();
            },
            postFinishAction = delegate ()
            {
                // Sent after unpausing. The chain then moves to the spawn step.
                DbConversion.Send(DbConversionStep.Step_02_Morale);
            },
            nextPart = TooltipType.battle_1_wait_click_spawn_warrior_3,
            mentor = TooltipMentor.male,
            mentorPosition = TooltipMentorPosition.right,
            textShiftY = -250
        });

        // Points at unit slot 1 while a blink tween highlights the economics shower. The finish
        // callbacks turn the blink off again and start two tracking coroutines.
        AddTooltip(TooltipType.battle_1_wait_click_spawn_warrior_3, new TooltipEntry
        {
            preStartAction = delegate ()
            {
                // Paired with the Unpause below.
                TimeManager.Pause();
            },
            preFinishAction = delegate ()
            {
                // Resumes time before the finish callbacks.
                TimeManager.Unpause();
            },
            postStartAction = delegate ()
            {
                ((UIWidget)UI.Battle.UIBattleEconomicsShower.thisStatic.blinkAnimationTween.GetComponent<UISprite>()).width = 233;
                // The sprite width is set in the line above before the tween is enabled. Both are
                // undone in postFinishAction.
                UI.Battle.UIBattleEconomicsShower.thisStatic.blinkAnimationTween.enabled = true;
            },
            postFinishAction = delegate ()
            {
                // Sends the second spawn step before the coroutines start.
                DbConversion.Send(DbConversionStep.Step_02_Spawned_2);

                // Two independent coroutines start here, one after the other.
                CoroutineHandler.StartCoroutine_Static(TutorialActions.Track_BattleTutorial_0_ScrollHand());
                CoroutineHandler.StartCoroutine_Static(TutorialActions.Track_BattleTutorial_0_EnemyBaseDamaged());

                // Disabling the tween stops it where it is, so the next line sets alpha to 0 to
                // hide the sprite instead of leaving it at the tween's last value.
                UI.Battle.UIBattleEconomicsShower.thisStatic.blinkAnimationTween.enabled = false;
                ((UIWidget)UI.Battle.UIBattleEconomicsShower.thisStatic.blinkAnimationTween.GetComponent<UISprite>()).alpha = 0f;

                // Set last, after the blink is hidden and the coroutines have started.
                TutorialActions.can_show_spawn_tips = true;
            },
            mentor = TooltipMentor.male,
            mentorPosition = TooltipMentorPosition.right,
            textShiftY = -70,
            pointObject = "Unit slot 1",
            pointDirection = TooltipArrowDirection.down
        });

        // 2

        AddTooltip(TooltipType.town_0_bye_mentor_battle, new TooltipEntry
        {
            preFinishAction = delegate ()
            {
            },
            hideOnFinish = false,
            mentor = TooltipMentor.male,
            mentorPosition = TooltipMentorPosition.right,
            textShiftY = -70
        });

        // A text step with an empty preFinishAction and no pointer. hideOnFinish is false.
        AddTooltip(TooltipType.town_0_hello_mentor_town, new TooltipEntry
        {
            preFinishAction = delegate ()
            {
            },
            hideOnFinish = false,
            mentor = TooltipMentor.male,
            mentorPosition = TooltipMentorPosition.right,
            textShiftY = -70
        });

        // GetMapName runs once, while the static constructor runs, so pointObject holds the farm's
        // map name as it was at that moment.
        AddTooltip(TooltipType.town_0_wait_click_farm, new TooltipEntry
        {
            preFinishAction = delegate ()
            {
            },
            mentor = TooltipMentor.female,
            textShiftY = -250,
            hideOnFinish = false,
            pointObject = ProjectSettingsDbBuildings.GetMapName(models.content.building.BuildingName.Farm),
            pointDirection = TooltipArrowDirection.down
        });

        // Whitelists the grid entry itself while pointing at its Upgrade button, a path one level
        // deeper.
        AddTooltip(TooltipType.town_0_wait_click_farm_menu_build, new TooltipEntry
        {
            preFinishAction = delegate ()
            {
            },
            hideOnFinish = false,
            elementsWhiteList = new String[] { "UI town scene/GUI/GUI camera/HUD panel/HUD bottom central/Grid/Entry 1" },
            pointObject = "UI town scene/GUI/GUI camera/HUD panel/HUD bottom central/Grid/Entry 1/Upgrade button",
            pointDirection = TooltipArrowDirection.down
        });

        // Points right at the Upgrade button inside the Building info window that the previous
        // step opens.
        AddTooltip(TooltipType.town_0_wait_click_farm_build, new TooltipEntry
        {
            preFinishAction = delegate ()
            {
            },
            hideOnFinish = false,
            pointObject = "UI town scene/GUI/GUI camera/Windows panel/Building info window/Info area/Upgrade/Upgrade button",
            pointDirection = TooltipArrowDirection.right
        });

        // Whitelists grid Entry 2 while pointing at the object named "Finish upgrade button".
        AddTooltip(TooltipType.town_0_wait_click_farm_finish, new TooltipEntry
        {
            preFinishAction = delegate ()
            {
            },
            hideOnFinish = false,
            mentor = TooltipMentor.female,
            textShiftY = -90,
            elementsWhiteList = new String[] { "UI town scene/GUI/GUI camera/HUD panel/HUD bottom central/Grid/Entry 2" },
            pointObject = "Finish upgrade button",
            pointDirection = TooltipArrowDirection.down
        });

        // The same pattern as the farm steps, for the archers building, with the arrow pointing
        // left and a smaller text shift.
        AddTooltip(TooltipType.town_0_wait_click_archers, new TooltipEntry
        {
            preFinishAction = delegate ()
            {
            },
            mentor = TooltipMentor.female,
            textShiftY = -20,
            hideOnFinish = false,
            pointObject = ProjectSettingsDbBuildings.GetMapName(models.content.building.BuildingName.Archers),
            pointDirection = TooltipArrowDirection.left
        });

        // The same whitelist and pointer as town_0_wait_click_farm_menu_build.
        AddTooltip(TooltipType.town_0_wait_click_archers_menu_build, new TooltipEntry
        {
            preFinishAction = delegate ()
            {
            },
            hideOnFinish = false,
            elementsWhiteList = new String[] { "UI town scene/GUI/GUI camera/HUD panel/HUD bottom central/Grid/Entry 1" },
            pointObject = "UI town scene/GUI/GUI camera/HUD panel/HUD bottom central/Grid/Entry 1/Upgrade button",
            pointDirection = TooltipArrowDirection.down
        });

        // The same Upgrade-button pointer as the farm build step.
        AddTooltip(TooltipType.town_0_wait_click_archers_build, new TooltipEntry
        {
            preFinishAction = delegate ()
            {
            },
            hideOnFinish = false,
            pointObject = "UI town scene/GUI/GUI camera/Windows panel/Building info window/Info area/Upgrade/Upgrade button",
            pointDirection = TooltipArrowDirection.right
        });

        // Like the farm finish step but with no mentor.
        AddTooltip(TooltipType.town_0_wait_click_archers_finish, new TooltipEntry
        {
            preFinishAction = delegate ()
            {
            },
            hideOnFinish = false,
            elementsWhiteList = new String[] { "UI town scene/GUI/GUI camera/HUD panel/HUD bottom central/Grid/Entry 2" },
            pointObject = "Finish upgrade button",
            pointDirection = TooltipArrowDirection.down
        });

        // The town-square focus-and-point setup used before the campaign steps.
        AddTooltip(TooltipType.town_0_wait_click_square, new TooltipEntry
        {
            postStartAction = delegate ()
            {
                // Evaluated when the step starts, so it uses the town square's position at that
                // moment.
                UITownCamera.thisStatic.Focus(0.3f, PlayerTownStructure.thisStatic.townSquare.transform.localPosition, UITownCamera.thisStatic.CalculateFarZoom());
            },
            hideOnFinish = false,
            mentor = TooltipMentor.female,
            textShiftY = -250,
            pointObject = "Town Square",
            pointDirection = TooltipArrowDirection.left
        });

        // Starts the chain campaign button, map node 1 - 1, Go button. The whitelist and the
        // pointer are the same Attack button path.
        AddTooltip(TooltipType.town_0_wait_click_campaign, new TooltipEntry
        {
            preFinishAction = delegate ()
            {

            },
            postFinishAction = delegate ()
            {
                // Sent after finishing, before nextPart moves to the map node step.
                DbConversion.Send(DbConversionStep.Step_03_wait_click_campaign);
            },
            nextPart = TooltipType.town_0_wait_click_map_battle_1,
            mentor = TooltipMentor.female,
            textShiftY = -120,
            mentorPosition = TooltipMentorPosition.left,
            elementsWhiteList = new String[] { "UI town scene/GUI/GUI camera/HUD panel/HUD bottom right/Attack button" },
            pointObject = "UI town scene/GUI/GUI camera/HUD panel/HUD bottom right/Attack button",
            pointDirection = TooltipArrowDirection.right
        });

        // Listed in do_not_overlay. It points at map node "1 - 1" and chains to the Go button.
        AddTooltip(TooltipType.town_0_wait_click_map_battle_1, new TooltipEntry
        {
            preFinishAction = delegate ()
            {

            },
            postFinishAction = delegate ()
            {
                // Sent after the map node step finishes.
                DbConversion.Send(DbConversionStep.Step_03_wait_click_map_battle_1);
            },
            nextPart = TooltipType.town_0_wait_click_map_battle_1_go,
            mentor = TooltipMentor.female,
            textShiftY = -120,
            mentorPosition = TooltipMentorPosition.left,
            pointObject = "UI town scene/GUI/GUI camera/Windows panel/Map/Map Scroll View/Map background/Campaign/1 - 1",
            pointDirection = TooltipArrowDirection.left
        });


        // The end of the chain, with no nextPart. mentor is left at none while mentorPosition is
        // set.
        AddTooltip(TooltipType.town_0_wait_click_map_battle_1_go, new TooltipEntry
        {
            preFinishAction = delegate ()
            {

            },
            postFinishAction = delegate ()
            {
                // The last step sent for this chain.
                DbConversion.Send(DbConversionStep.Step_03_wait_click_map_battle_1_go);
            },
            mentorPosition = TooltipMentorPosition.left,
            pointObject = "UI town scene/GUI/GUI camera/Windows panel/Map/Quest info window/Go button",
            pointDirection = TooltipArrowDirection.right
        });

        // 3

        AddTooltip(TooltipType.battle_2_say_warriors_are_coming, new TooltipEntry
        {
            preStartAction = delegate ()
            {
                // Paired with the Unpause in preFinishAction.
                TimeManager.Pause();
            },
            preFinishAction = delegate ()
            {
                // Resumes time. This entry has no nextPart and no postFinishAction.
                TimeManager.Unpause();
            },
            mentor = TooltipMentor.male,
            textShiftY = -250
        });

        // The same paused text setup as the previous entry.
        AddTooltip(TooltipType.battle_2_say_mages_are_coming, new TooltipEntry
        {
            preStartAction = delegate ()
            {
                // Paired with the Unpause below.
                TimeManager.Pause();
            },
            preFinishAction = delegate ()
            {
                // Resumes time before finishing.
                TimeManager.Unpause();
            },
            mentor = TooltipMentor.male,
            textShiftY = -250
        });

        // A paused text step. Its postFinishAction prepares the spell target and starts the
        // drag-hand animation, and its nextPart is the drag step.
        AddTooltip(TooltipType.battle_2_say_about_spell_cannon, new TooltipEntry
        {
            preStartAction = delegate ()
            {
                // Paired with the Unpause below.
                TimeManager.Pause();
            },
            preFinishAction = delegate ()
            {
                // Resumes time before postFinishAction sets up the spell target.
                TimeManager.Unpause();
            },
            postFinishAction = delegate ()
            {
                // Sent before the camera moves.
                DbConversion.Send(DbConversionStep.Step_04_Spell_Start);

                // Moves the camera to team 1's vanguard and keeps the returned node, whose
                // position becomes the spell target below.
                Pf.Node vanguardOfTeam = TutorialActions.MoveCamera_VanguardOfTeam(1);
                // Stores the vanguard's grid position in the shared TutorialActions field for
                // later use.
                TutorialActions.spellTargetGridPosition = vanguardOfTeam.position;
                // "Free Spell" is also the pointObject of battle_2_wait_drag_spell_cannon, so the
                // hand and the arrow refer to the same object.
                CoroutineHandler.StartCoroutine_Static(TutorialActions.Show_BattleTutorial_1_DragSpellHand("Free Spell"));
            },
            nextPart = TooltipType.battle_2_wait_drag_spell_cannon,
            mentor = TooltipMentor.male,
            textShiftY = -150
        });

        // Finishes when a drag starts (dragStart). postStartAction narrows TargetProxy to drag
        // input, and postFinishAction tracks use of the spell.
        AddTooltip(TooltipType.battle_2_wait_drag_spell_cannon, new TooltipEntry
        {
            preStartAction = delegate ()
            {
                // Paired with the Unpause below.
                TimeManager.Pause();
            },
            preFinishAction = delegate ()
            {
                // Resumes time before the tracking coroutine starts.
                TimeManager.Unpause();
            },
            postStartAction = delegate ()
            {
                // Sets the shared flag before TargetProxy's input flags are changed.
                TutorialActions.spell_tutorial = true;

                // Requires a TargetProxy in the loaded scene. FindObjectOfType returns null when
                // none exists, and the assignments below would then throw.
                TargetProxy _tp = UnityEngine.Object.FindObjectOfType<TargetProxy>();
                // Only onDrag is left on, matching this entry's dragStart finish. The four other
                // flags are set to false.
                _tp.onDrag = true;
                _tp.onPress = false;
                _tp.onSelect = false;
                _tp.onClick = false;
                _tp.onDoubleClick = false;
            },
            postFinishAction = delegate ()
            {
                // A local id passed unchanged to the tracking coroutine below.
                Int32 mage_spell_id = 5;

                DbConversion.Send(DbConversionStep.Step_04_Spell_Drag);
                // Passes this entry's own type to the tracker, along with the id above.
                CoroutineHandler.StartCoroutine_Static(TutorialActions.Track_BattleTutorial_1_UseSpell(mage_spell_id, TooltipType.battle_2_wait_drag_spell_cannon));
            },
            actionToFinish = ActionToFinish.dragStart,
            nextPart = TooltipType.battle_2_wait_cannon_front,
            pointObject = "Free Spell"
        });

        // Paused, and actionToFinish is none, so a tap does not end it. The end of this chain has
        // no callbacks after unpausing.
        AddTooltip(TooltipType.battle_2_wait_cannon_front, new TooltipEntry
        {
            preStartAction = delegate ()
            {
                // Paired with the Unpause below.
                TimeManager.Pause();
            },
            preFinishAction = delegate ()
            {
                // Resumes time when something else finishes the step.
                TimeManager.Unpause();
            },
            actionToFinish = ActionToFinish.none
        });

        // 4

        AddTooltip(TooltipType.town_1_say_collect, new TooltipEntry
        {
            mentor = TooltipMentor.female,
            textShiftY = -50,
        });

        #region town_1_wait_click_collect_

        // Collect steps point at a Resource Icon under the town map's building objects, using full
        // paths, and keep hideOnFinish false.
        AddTooltip(TooltipType.town_1_wait_click_collect_farm, new TooltipEntry
        {
            hideOnFinish = false,
            pointObject = "UI town scene/GUI/Town map panel/Buildings/3Farm/Resource Icon",
            pointDirection = TooltipArrowDirection.down
        });

        // Same pattern for the sawmill's icon.
        AddTooltip(TooltipType.town_1_wait_click_collect_sawmill, new TooltipEntry
        {
            hideOnFinish = false,
            pointObject = "UI town scene/GUI/Town map panel/Buildings/4Sawmill/Resource Icon",
            pointDirection = TooltipArrowDirection.down
        });

        // Same pattern for the quarry's icon.
        AddTooltip(TooltipType.town_1_wait_click_collect_quarry, new TooltipEntry
        {
            hideOnFinish = false,
            pointObject = "UI town scene/GUI/Town map panel/Buildings/5Quarry/Resource Icon",
            pointDirection = TooltipArrowDirection.down
        });

        // Same pattern for the gold mine, the last of the four collect steps.
        AddTooltip(TooltipType.town_1_wait_click_collect_goldmine, new TooltipEntry
        {
            hideOnFinish = false,
            pointObject = "UI town scene/GUI/Town map panel/Buildings/2GoldMine/Resource Icon",
            pointDirection = TooltipArrowDirection.down
        });

        #endregion

        // GetMapName is resolved at static initialization, as in the other building steps. The
        // mentor is on the right.
        AddTooltip(TooltipType.town_1_wait_click_mages, new TooltipEntry
        {
            preFinishAction = delegate ()
            {
            },
            mentor = TooltipMentor.female,
            mentorPosition = TooltipMentorPosition.right,
            textShiftY = -200,
            hideOnFinish = false,
            pointObject = ProjectSettingsDbBuildings.GetMapName(models.content.building.BuildingName.Mages),
            pointDirection = TooltipArrowDirection.down
        });

        // The same whitelist and pointer as the farm and archers menu-build steps.
        AddTooltip(TooltipType.town_1_wait_click_mages_menu_build, new TooltipEntry
        {
            preFinishAction = delegate ()
            {
            },
            hideOnFinish = false,
            elementsWhiteList = new String[] { "UI town scene/GUI/GUI camera/HUD panel/HUD bottom central/Grid/Entry 1" },
            pointObject = "UI town scene/GUI/GUI camera/HUD panel/HUD bottom central/Grid/Entry 1/Upgrade button",
            pointDirection = TooltipArrowDirection.down
        });

        // The same Upgrade-button pointer as the earlier build steps.
        AddTooltip(TooltipType.town_1_wait_click_mages_build, new TooltipEntry
        {
            preFinishAction = delegate ()
            {
            },
            hideOnFinish = false,
            pointObject = "UI town scene/GUI/GUI camera/Windows panel/Building info window/Info area/Upgrade/Upgrade button",
            pointDirection = TooltipArrowDirection.right

        });

        // Whitelists Entry 2 and points at "Finish upgrade button", with the mentor on the right.
        AddTooltip(TooltipType.town_1_wait_click_mages_finish, new TooltipEntry
        {
            preFinishAction = delegate ()
            {
            },
            hideOnFinish = false,
            mentor = TooltipMentor.female,
            mentorPosition = TooltipMentorPosition.right,
            textShiftY = -120,
            elementsWhiteList = new String[] { "UI town scene/GUI/GUI camera/HUD panel/HUD bottom central/Grid/Entry 2" },
            pointObject = "Finish upgrade button",
            pointDirection = TooltipArrowDirection.down
        });

        // The town-square focus-and-point setup again.
        AddTooltip(TooltipType.town_1_wait_click_square, new TooltipEntry
        {
            postStartAction = delegate ()
            {
                // The same camera focus call as the other town-square steps.
                UITownCamera.thisStatic.Focus(0.3f, PlayerTownStructure.thisStatic.townSquare.transform.localPosition, UITownCamera.thisStatic.CalculateFarZoom());
            },
            hideOnFinish = false,
            mentor = TooltipMentor.female,
            textShiftY = -250,
            pointObject = "Town Square",
            pointDirection = TooltipArrowDirection.left
        });

        // The second campaign chain, with the same Attack button whitelist and pointer.
        AddTooltip(TooltipType.town_1_wait_click_campaign, new TooltipEntry
        {
            preFinishAction = delegate ()
            {

            },
            postFinishAction = delegate ()
            {
                // Sent before nextPart moves to map node "1 - 2".
                DbConversion.Send(DbConversionStep.Step_05_wait_click_campaign);
            },
            nextPart = TooltipType.town_1_wait_click_map_battle_2,
            mentor = TooltipMentor.female,
            mentorPosition = TooltipMentorPosition.left,
            textShiftY = -120,
            elementsWhiteList = new String[] { "UI town scene/GUI/GUI camera/HUD panel/HUD bottom right/Attack button" },
            pointObject = "UI town scene/GUI/GUI camera/HUD panel/HUD bottom right/Attack button",
            pointDirection = TooltipArrowDirection.right
        });

        // Listed in do_not_overlay. mentor is none although mentorPosition is set.
        AddTooltip(TooltipType.town_1_wait_click_map_battle_2, new TooltipEntry
        {
            preFinishAction = delegate ()
            {

            },
            postFinishAction = delegate ()
            {
                // Sent after the map node step finishes.
                DbConversion.Send(DbConversionStep.Step_05_wait_click_map_battle_2);
            },
            nextPart = TooltipType.town_1_wait_click_map_battle_2_go,
            mentorPosition = TooltipMentorPosition.right,
            pointObject = "UI town scene/GUI/GUI camera/Windows panel/Map/Map Scroll View/Map background/Campaign/1 - 2",
            pointDirection = TooltipArrowDirection.left
        });

        // The end of this chain, pointing at the Quest info window's Go button.
        AddTooltip(TooltipType.town_1_wait_click_map_battle_2_go, new TooltipEntry
        {
            preFinishAction = delegate ()
            {

            },
            postFinishAction = delegate ()
            {
                // The final step sent for this chain.
                DbConversion.Send(DbConversionStep.Step_05_wait_click_map_battle_2_go);
            },
            mentorPosition = TooltipMentorPosition.right,
            pointObject = "UI town scene/GUI/GUI camera/Windows panel/Map/Quest info window/Go button",
            pointDirection = TooltipArrowDirection.right
        });

        // 5

        AddTooltip(TooltipType.battle_3_say_warriors_are_coming, new TooltipEntry
        {
            preStartAction = delegate ()
            {
                // Paired with the Unpause below.
                TimeManager.Pause();
            },
            preFinishAction = delegate ()
            {
                // Resumes time. No finish callbacks follow.
                TimeManager.Unpause();
            },
            mentor = TooltipMentor.male,
            textShiftY = -250
        });

        // The same paused text pattern.
        AddTooltip(TooltipType.battle_3_say_archers_are_coming, new TooltipEntry
        {
            preStartAction = delegate ()
            {
                // Paired with the Unpause below.
                TimeManager.Pause();
            },
            preFinishAction = delegate ()
            {
                // Resumes time before finishing.
                TimeManager.Unpause();
            },
            mentor = TooltipMentor.male,
            textShiftY = -250
        });

        // The last of the three announcements, with the same pause pairing.
        AddTooltip(TooltipType.battle_3_say_mages_are_coming, new TooltipEntry
        {
            preStartAction = delegate ()
            {
                // Paired with the Unpause below.
                TimeManager.Pause();
            },
            preFinishAction = delegate ()
            {
                // Resumes time before finishing.
                TimeManager.Unpause();
            },
            mentor = TooltipMentor.male,
            textShiftY = -250
        });

        // 6

        AddTooltip(TooltipType.town_2_wait_click_achievement, new TooltipEntry
        {
            hideOnFinish = false,
            mentor = TooltipMentor.female,
            mentorPosition = TooltipMentorPosition.right,
            textShiftY = -120,
            elementsWhiteList = new String[] { "UI town scene/GUI/GUI camera/HUD panel/HUD bottom left/Achievements button" },
            pointObject = "Achievements button",
            pointDirection = TooltipArrowDirection.left
        });

        // Still whitelists the HUD Achievements button while pointing at the claim button of grid
        // entry "Entry 003" inside the window.
        AddTooltip(TooltipType.town_2_wait_click_achievement_claim1, new TooltipEntry
        {
            hideOnFinish = false,
            elementsWhiteList = new String[] { "UI town scene/GUI/GUI camera/HUD panel/HUD bottom left/Achievements button" },
            pointObject = "UI town scene/GUI/GUI camera/Windows panel/Achievements window/Entries Scroll View/Entries grid/Entry 003/Claim button",
            pointDirection = TooltipArrowDirection.left
        });

        // Points at tab "2" of the Achievements window, with the same whitelist.
        AddTooltip(TooltipType.town_2_wait_click_achievement_tab, new TooltipEntry
        {
            hideOnFinish = false,
            elementsWhiteList = new String[] { "UI town scene/GUI/GUI camera/HUD panel/HUD bottom left/Achievements button" },
            pointObject = "UI town scene/GUI/GUI camera/Windows panel/Achievements window/Tabs/2",
            pointDirection = TooltipArrowDirection.left
        });

        // Points at the claim button of "Entry 018", with the same whitelist.
        AddTooltip(TooltipType.town_2_wait_click_achievement_claim2, new TooltipEntry
        {
            hideOnFinish = false,
            elementsWhiteList = new String[] { "UI town scene/GUI/GUI camera/HUD panel/HUD bottom left/Achievements button" },
            pointObject = "UI town scene/GUI/GUI camera/Windows panel/Achievements window/Entries Scroll View/Entries grid/Entry 018/Claim button",
            pointDirection = TooltipArrowDirection.left
        });

        // Unlike the other achievement steps, this one keeps the default hideOnFinish of true.
        AddTooltip(TooltipType.town_2_wait_click_achievement_close, new TooltipEntry
        {
            elementsWhiteList = new String[] { "UI town scene/GUI/GUI camera/HUD panel/HUD bottom left/Achievements button" },
            pointObject = "UI town scene/GUI/GUI camera/Windows panel/Windows shared group/Close button",
            pointDirection = TooltipArrowDirection.left
        });

        // The town-square focus-and-point setup again.
        AddTooltip(TooltipType.town_2_wait_click_square, new TooltipEntry
        {
            postStartAction = delegate ()
            {
                // The same camera focus call as the other town-square steps.
                UITownCamera.thisStatic.Focus(0.3f, PlayerTownStructure.thisStatic.townSquare.transform.localPosition, UITownCamera.thisStatic.CalculateFarZoom());
            },
            hideOnFinish = false,
            mentor = TooltipMentor.female,
            textShiftY = -250,
            pointObject = "Town Square",
            pointDirection = TooltipArrowDirection.left
        });

        // The siege chain, with a male mentor and the same Attack button whitelist and pointer as
        // the campaign steps.
        AddTooltip(TooltipType.town_2_wait_click_seige, new TooltipEntry
        {
            preFinishAction = delegate ()
            {

            },
            postFinishAction = delegate ()
            {
                // Sent before nextPart moves to the PVP button.
                DbConversion.Send(DbConversionStep.Step_07_wait_click_seige);
            },
            nextPart = TooltipType.town_2_wait_click_seige_go,
            mentor = TooltipMentor.male,
            textShiftY = -120,
            elementsWhiteList = new String[] { "UI town scene/GUI/GUI camera/HUD panel/HUD bottom right/Attack button" },
            pointObject = "UI town scene/GUI/GUI camera/HUD panel/HUD bottom right/Attack button",
            pointDirection = TooltipArrowDirection.right
        });

        // Keeps the Attack button whitelist while pointing at the PVP button on the map panel.
        AddTooltip(TooltipType.town_2_wait_click_seige_go, new TooltipEntry
        {
            preFinishAction = delegate ()
            {

            },
            postFinishAction = delegate ()
            {
                // The last step sent for the siege chain.
                DbConversion.Send(DbConversionStep.Step_07_wait_click_seige_go);
            },
            elementsWhiteList = new String[] { "UI town scene/GUI/GUI camera/HUD panel/HUD bottom right/Attack button" },
            pointObject = "UI town scene/GUI/GUI camera/Windows panel/Map/PVP Panel/PVP button",
            pointDirection = TooltipArrowDirection.down
        });

        // 7

        AddTooltip(TooltipType.battle_4_mathew_pvp_say_send_warrior, new TooltipEntry
        {
            preFinishAction = delegate ()
            {

            },
            postFinishAction = delegate ()
            {
                // Sent after finishing. nextPart then chains to battle_wait_click_spawn_warrior,
                // the show-me-how slot 1 pointer.
                DbConversion.Send(DbConversionStep.Step_08_PreSpawn_1);
            },
            mentor = TooltipMentor.male,
            textShiftY = -250,
            nextPart = TooltipType.battle_wait_click_spawn_warrior
        });

        // The same paused text pattern as the earlier battle announcements.
        AddTooltip(TooltipType.battle_4_mathew_pvp_say_about_thrasher, new TooltipEntry
        {
            preStartAction = delegate ()
            {
                // Paired with the Unpause below.
                TimeManager.Pause();
            },
            preFinishAction = delegate ()
            {
                // Resumes time before finishing.
                TimeManager.Unpause();
            },
            mentor = TooltipMentor.male,
            textShiftY = -250
        });

        // The same paused text pattern.
        AddTooltip(TooltipType.battle_4_mathew_pvp_say_about_magic_tower, new TooltipEntry
        {
            preStartAction = delegate ()
            {
                // Paired with the Unpause below.
                TimeManager.Pause();
            },
            preFinishAction = delegate ()
            {
                // Resumes time before finishing.
                TimeManager.Unpause();
            },
            mentor = TooltipMentor.male,
            textShiftY = -250
        });

        // The same paused text pattern.
        AddTooltip(TooltipType.battle_4_mathew_pvp_say_about_cannon_tower, new TooltipEntry
        {
            preStartAction = delegate ()
            {
                // Paired with the Unpause below.
                TimeManager.Pause();
            },
            preFinishAction = delegate ()
            {
                // Resumes time before finishing.
                TimeManager.Unpause();
            },
            mentor = TooltipMentor.male,
            textShiftY = -250
        });

        // A text step with no pointer. hideOnFinish is false.
        AddTooltip(TooltipType.town_3_pvp_intro, new TooltipEntry
        {
            preFinishAction = delegate ()
            {
            },
            hideOnFinish = false,
            mentor = TooltipMentor.female,
            mentorPosition = TooltipMentorPosition.right,
            textShiftY = -120,
        });

        // workshop

        AddTooltip(TooltipType.town_3_pvp_wait_click_workshop, new TooltipEntry
        {
            preFinishAction = delegate ()
            {

            },
            mentor = TooltipMentor.female,
            mentorPosition = TooltipMentorPosition.right,
            textShiftY = -120,
            pointObject = ProjectSettingsDbBuildings.GetMapName(models.content.building.BuildingName.Workshop),
            pointDirection = TooltipArrowDirection.down
        });

        // Unlike the farm, archers and mages menu steps, this one keeps hideOnFinish true and
        // chains directly to the build step through nextPart.
        AddTooltip(TooltipType.town_3_pvp_wait_click_workshop_menu_build, new TooltipEntry
        {
            preFinishAction = delegate ()
            {

            },
            nextPart = TooltipType.town_3_pvp_wait_click_workshop_build,
            elementsWhiteList = new String[] { "UI town scene/GUI/GUI camera/HUD panel/HUD bottom central/Grid/Entry 1" },
            pointObject = "UI town scene/GUI/GUI camera/HUD panel/HUD bottom central/Grid/Entry 1/Upgrade button",
            pointDirection = TooltipArrowDirection.down
        });

        // The same Upgrade-button pointer as the earlier build steps, with hideOnFinish false.
        AddTooltip(TooltipType.town_3_pvp_wait_click_workshop_build, new TooltipEntry
        {
            preFinishAction = delegate ()
            {

            },
            hideOnFinish = false,
            pointObject = "UI town scene/GUI/GUI camera/Windows panel/Building info window/Info area/Upgrade/Upgrade button",
            pointDirection = TooltipArrowDirection.right
        });

        // Whitelists Entry 2 and points at "Finish upgrade button".
        AddTooltip(TooltipType.town_3_pvp_wait_click_workshop_finish, new TooltipEntry
        {
            preFinishAction = delegate ()
            {

            },
            hideOnFinish = false,
            mentor = TooltipMentor.female,
            textShiftY = -90,
            elementsWhiteList = new String[] { "UI town scene/GUI/GUI camera/HUD panel/HUD bottom central/Grid/Entry 2" },
            pointObject = "Finish upgrade button",
            pointDirection = TooltipArrowDirection.down
        });

        // GetMapName is resolved at static initialization, with the arrow pointing right.
        AddTooltip(TooltipType.town_3_pvp_wait_click_garrison_1, new TooltipEntry
        {
            preFinishAction = delegate ()
            {

            },
            mentor = TooltipMentor.female,
            mentorPosition = TooltipMentorPosition.right,
            textShiftY = -60,
            pointObject = ProjectSettingsDbBuildings.GetMapName(models.content.building.BuildingName.Garrison),
            pointDirection = TooltipArrowDirection.right
        });

        // Chains straight to the garrison build step, and hideOnFinish keeps its default of true.
        AddTooltip(TooltipType.town_3_pvp_wait_click_garrison_menu_build, new TooltipEntry
        {
            preFinishAction = delegate ()
            {

            },
            nextPart = TooltipType.town_3_pvp_wait_click_garrison_build,
            elementsWhiteList = new String[] { "UI town scene/GUI/GUI camera/HUD panel/HUD bottom central/Grid/Entry 1" },
            pointObject = "UI town scene/GUI/GUI camera/HUD panel/HUD bottom central/Grid/Entry 1/Upgrade button",
            pointDirection = TooltipArrowDirection.down
        });

        // The same Upgrade-button pointer, with hideOnFinish false.
        AddTooltip(TooltipType.town_3_pvp_wait_click_garrison_build, new TooltipEntry
        {
            preFinishAction = delegate ()
            {

            },
            hideOnFinish = false,
            pointObject = "UI town scene/GUI/GUI camera/Windows panel/Building info window/Info area/Upgrade/Upgrade button",
            pointDirection = TooltipArrowDirection.right
        });

        // Like the other finish steps, but the arrow points left and the text shift is -190.
        AddTooltip(TooltipType.town_3_pvp_wait_click_garrison_finish, new TooltipEntry
        {
            preFinishAction = delegate ()
            {

            },
            hideOnFinish = false,
            mentor = TooltipMentor.female,
            textShiftY = -190,
            elementsWhiteList = new String[] { "UI town scene/GUI/GUI camera/HUD panel/HUD bottom central/Grid/Entry 2" },
            pointObject = "Finish upgrade button",
            pointDirection = TooltipArrowDirection.left
        });

        // The whitelist and the pointer are both the HUD Defense button.
        AddTooltip(TooltipType.town_3_pvp_wait_click_garrison_towers, new TooltipEntry
        {
            preFinishAction = delegate ()
            {

            },
            hideOnFinish = false,
            elementsWhiteList = new String[] { "UI town scene/GUI/GUI camera/HUD panel/HUD bottom left/Defense button" },
            pointObject = "UI town scene/GUI/GUI camera/HUD panel/HUD bottom left/Defense button",
            pointDirection = TooltipArrowDirection.left
        });

        // The town-square focus-and-point setup again.
        AddTooltip(TooltipType.town_3_pvp_wait_click_square, new TooltipEntry
        {
            postStartAction = delegate ()
            {
                // The same camera focus call as the other town-square steps.
                UITownCamera.thisStatic.Focus(0.3f, PlayerTownStructure.thisStatic.townSquare.transform.localPosition, UITownCamera.thisStatic.CalculateFarZoom());
            },
            hideOnFinish = false,
            mentor = TooltipMentor.female,
            textShiftY = -250,
            pointObject = "Town Square",
            pointDirection = TooltipArrowDirection.left
        });

        // 10
        AddTooltip(TooltipType.constructor_start, new TooltipEntry
        {
            preStartAction = delegate ()
            {
                // Both calls run before the first defense step is shown. The defense camera is
                // switched off in the first call.
                TutorialActions.ToggleDefenseCamera(false);
                // Centres the camera, after the defense camera has been switched off.
                TutorialActions.MoveCameraToCenter();
            },
            postFinishAction = delegate ()
            {
                // Sent before the cell-marking coroutine starts.
                DbConversion.Send(DbConversionStep.Step_10_constructor_start);
                // Starts marking with true here. The barrier steps later start the same coroutine
                // with false.
                CoroutineHandler.StartCoroutine_Static(TutorialActions.DefenseTutorial_MarkCell(true));
            },
            mentor = TooltipMentor.female,
            textShiftY = -120
        });

        // autoFinisher is false, so this step does not end by the automatic path. Something
        // outside this entry must finish it.
        AddTooltip(TooltipType.constructor_lets_build_tower_text, new TooltipEntry
        {
            postFinishAction = delegate ()
            {
                // The finish step sent for the tower text.
                DbConversion.Send(DbConversionStep.Step_10_constructor_lets_build_tower_text);
            },
            mentor = TooltipMentor.female,
            textShiftY = -240,
            autoFinisher = false
        });

        // Points at the first tower button in the defense inventory menu, with default tap finish
        // and hide.
        AddTooltip(TooltipType.constructor_lets_build_tower_press_build_button1, new TooltipEntry
        {
            postFinishAction = delegate ()
            {
                // The finish step sent for tower button 1.
                DbConversion.Send(DbConversionStep.Step_10_constructor_lets_build_tower_press_build_button1);
            },
            pointObject = "Defense/Interface/Interface camera/Head up/Defense inventory menu/Panel/1 Tower 1 button",
            pointDirection = TooltipArrowDirection.down
        });

        // Points at the second tower button.
        AddTooltip(TooltipType.constructor_lets_build_tower_press_build_button2, new TooltipEntry
        {
            postFinishAction = delegate ()
            {
                // The finish step sent for tower button 2.
                DbConversion.Send(DbConversionStep.Step_10_constructor_lets_build_tower_press_build_button2);
            },
            pointObject = "Defense/Interface/Interface camera/Head up/Defense inventory menu/Panel/2 Tower 2 button",
            pointDirection = TooltipArrowDirection.down
        });

        // Points at the third tower button.
        AddTooltip(TooltipType.constructor_lets_build_tower_press_build_button3, new TooltipEntry
        {
            postFinishAction = delegate ()
            {
                // The finish step sent for tower button 3.
                DbConversion.Send(DbConversionStep.Step_10_constructor_lets_build_tower_press_build_button3);
            },
            pointObject = "Defense/Interface/Interface camera/Head up/Defense inventory menu/Panel/3 Tower 3 button",
            pointDirection = TooltipArrowDirection.down
        });

        // Turns cell blocking off and the defense camera back on when the step starts.
        AddTooltip(TooltipType.constructor_lets_build_two_more_towers, new TooltipEntry
        {
            postStartAction = delegate ()
            {
                // Cleared here and set back to true by constructor_lets_build_barrier_text.
                TutorialActions.isCellBlock = false;
                // The defense camera is on only between this step and
                // constructor_lets_set_units_text, which switches it off again.
                TutorialActions.ToggleDefenseCamera(true);
            },
            postFinishAction = delegate ()
            {
                // The finish step sent for the two-more-towers text.
                DbConversion.Send(DbConversionStep.Step_10_constructor_lets_build_two_more_towers);
            },
            mentor = TooltipMentor.female,
            textShiftY = -120
        });

        // Switches the defense camera off after the step starts.
        AddTooltip(TooltipType.constructor_lets_set_units_text, new TooltipEntry
        {
            postStartAction = delegate ()
            {
                TutorialActions.ToggleDefenseCamera(false);
            },
            postFinishAction = delegate ()
            {
                // The finish step sent for the units text.
                DbConversion.Send(DbConversionStep.Step_10_constructor_lets_set_units_text);
            },
            mentor = TooltipMentor.female,
            textShiftY = -120
        });

        // No pointer, and autoFinisher is false. The cell selection itself has to end the step.
        AddTooltip(TooltipType.constructor_lets_set_units_select_cell1, new TooltipEntry
        {
            postFinishAction = delegate ()
            {
                // The finish step sent for the first unit cell.
                DbConversion.Send(DbConversionStep.Step_10_constructor_lets_set_units_select_cell1);
            },
            autoFinisher = false
        });

        // Points at unit button 1 of the defense waves menu.
        AddTooltip(TooltipType.constructor_lets_set_units_press_unit1, new TooltipEntry
        {
            postFinishAction = delegate ()
            {
                // The finish step sent for unit 1.
                DbConversion.Send(DbConversionStep.Step_10_constructor_lets_set_units_press_unit1);
            },
            pointObject = "Defense/Interface/Interface camera/Head up/Defense waves menu/Panel/1 Unit 1 button",
            pointDirection = TooltipArrowDirection.down
        });

        // The same pattern for the second cell.
        AddTooltip(TooltipType.constructor_lets_set_units_select_cell2, new TooltipEntry
        {
            postFinishAction = delegate ()
            {
                // The finish step sent for the second unit cell.
                DbConversion.Send(DbConversionStep.Step_10_constructor_lets_set_units_select_cell2);
            },
            autoFinisher = false
        });

        // Points at unit button 2.
        AddTooltip(TooltipType.constructor_lets_set_units_press_unit2, new TooltipEntry
        {
            postFinishAction = delegate ()
            {
                // The finish step sent for unit 2.
                DbConversion.Send(DbConversionStep.Step_10_constructor_lets_set_units_press_unit2);
            },
            pointObject = "Defense/Interface/Interface camera/Head up/Defense waves menu/Panel/2 Unit 2 button",
            pointDirection = TooltipArrowDirection.down
        });

        // The same pattern for the third cell.
        AddTooltip(TooltipType.constructor_lets_set_units_select_cell3, new TooltipEntry
        {
            postFinishAction = delegate ()
            {
                // The finish step sent for the third unit cell.
                DbConversion.Send(DbConversionStep.Step_10_constructor_lets_set_units_select_cell3);
            },
            autoFinisher = false
        });

        // Points at unit button 3.
        AddTooltip(TooltipType.constructor_lets_set_units_press_unit3, new TooltipEntry
        {
            postFinishAction = delegate ()
            {
                // The finish step sent for unit 3.
                DbConversion.Send(DbConversionStep.Step_10_constructor_lets_set_units_press_unit3);
            },
            pointObject = "Defense/Interface/Interface camera/Head up/Defense waves menu/Panel/3 Unit 3 button",
            pointDirection = TooltipArrowDirection.down
        });

        // Sets up the barrier phase when the step starts. Its postFinishAction marks the first
        // barrier cell.
        AddTooltip(TooltipType.constructor_lets_build_barrier_text, new TooltipEntry
        {
            postStartAction = delegate ()
            {
                // Turns cell blocking back on, reversing constructor_lets_build_two_more_towers.
                TutorialActions.isCellBlock = true;
                TutorialActions.ToggleDefenseCamera(false);
                // Runs after the camera switch, inside the same postStartAction.
                TutorialActions.GetCellsForBarrier();
            },
            postFinishAction = delegate ()
            {
                DbConversion.Send(DbConversionStep.Step_10_constructor_lets_build_barrier_text);
                // The first of three MarkCell(false) calls: one here and one after each of the
                // first two barrier button presses, so one call before each of the three barrier
                // cell selections.
                CoroutineHandler.StartCoroutine_Static(TutorialActions.DefenseTutorial_MarkCell(false));
            },
            mentor = TooltipMentor.female,
            textShiftY = -120
        });

        // The cell selection has to end the step, because autoFinisher is false.
        AddTooltip(TooltipType.constructor_lets_build_barrier_select_cell1, new TooltipEntry
        {
            postFinishAction = delegate ()
            {
                // The finish step sent for the first barrier cell.
                DbConversion.Send(DbConversionStep.Step_10_constructor_lets_build_barrier_select_cell1);
            },
            autoFinisher = false
        });

        // Restricts TargetProxy to clicks when the step starts, then points at the barrier button.
        AddTooltip(TooltipType.constructor_lets_build_barrier_press_build_button1, new TooltipEntry
        {
            postStartAction = delegate ()
            {
                // Requires a TargetProxy in the scene, because FindObjectOfType returns null when
                // none exists.
                TargetProxy _tp = UnityEngine.Object.FindObjectOfType<TargetProxy>();
                _tp.onDrag = false;
                _tp.onPress = false;
                _tp.onSelect = false;
                // Only onClick is left on. The four other flags are set to false.
                _tp.onClick = true;
                _tp.onDoubleClick = false;
            },
            postFinishAction = delegate ()
            {
                // Sent before the next cell is marked.
                DbConversion.Send(DbConversionStep.Step_10_constructor_lets_build_barrier_press_build_button1);
                // Marks the cell for the following barrier selection.
                CoroutineHandler.StartCoroutine_Static(TutorialActions.DefenseTutorial_MarkCell(false));
            },
            pointObject = "Defense/Interface/Interface camera/Head up/Defense inventory menu/Panel/4 Barrier button",
            pointDirection = TooltipArrowDirection.down
        });

        // The same selection pattern for the second barrier cell.
        AddTooltip(TooltipType.constructor_lets_build_barrier_select_cell2, new TooltipEntry
        {
            postFinishAction = delegate ()
            {
                // The finish step sent for the second barrier cell.
                DbConversion.Send(DbConversionStep.Step_10_constructor_lets_build_barrier_select_cell2);
            },
            autoFinisher = false
        });

        // The same click-only setup as the first barrier button.
        AddTooltip(TooltipType.constructor_lets_build_barrier_press_build_button2, new TooltipEntry
        {
            postStartAction = delegate ()
            {
                TargetProxy _tp = UnityEngine.Object.FindObjectOfType<TargetProxy>();
                _tp.onDrag = false;
                _tp.onPress = false;
                _tp.onSelect = false;
                _tp.onClick = true;
                _tp.onDoubleClick = false;
            },
            postFinishAction = delegate ()
            {
                // Sent before the next cell is marked.
                DbConversion.Send(DbConversionStep.Step_10_constructor_lets_build_barrier_press_build_button2);
                // Marks the cell for the third selection.
                CoroutineHandler.StartCoroutine_Static(TutorialActions.DefenseTutorial_MarkCell(false));
            },
            pointObject = "Defense/Interface/Interface camera/Head up/Defense inventory menu/Panel/4 Barrier button",
            pointDirection = TooltipArrowDirection.down
        });

        // The same selection pattern for the third barrier cell.
        AddTooltip(TooltipType.constructor_lets_build_barrier_select_cell3, new TooltipEntry
        {
            postFinishAction = delegate ()
            {
                DbConversion.Send(DbConversionStep.Step_10_constructor_lets_build_barrier_select_cell3);
            },
            autoFinisher = false
        });

        // The same click-only setup. postFinishAction has no MarkCell call because no further
        // barrier cell follows.
        AddTooltip(TooltipType.constructor_lets_build_barrier_press_build_button3, new TooltipEntry
        {
            postStartAction = delegate ()
            {
                TargetProxy _tp = UnityEngine.Object.FindObjectOfType<TargetProxy>();
                _tp.onDrag = false;
                _tp.onPress = false;
                _tp.onSelect = false;
                _tp.onClick = true;
                _tp.onDoubleClick = false;
            },
            postFinishAction = delegate ()
            {
                // The finish step sent for the third barrier button.
                DbConversion.Send(DbConversionStep.Step_10_constructor_lets_build_barrier_press_build_button3);
            },
            pointObject = "Defense/Interface/Interface camera/Head up/Defense inventory menu/Panel/4 Barrier button",
            pointDirection = TooltipArrowDirection.down
        });

        // Points at the Siege button in the bottom-right panel.
        AddTooltip(TooltipType.constructor_lets_test_this_defense, new TooltipEntry
        {
            postFinishAction = delegate ()
            {
                DbConversion.Send(DbConversionStep.Step_10_constructor_lets_test_this_defense);
                // Set after the step is sent. It is the only shared flag this entry changes.
                TutorialActions.defenseTested = true;
            },
            mentor = TooltipMentor.female,
            textShiftY = -120,
            pointObject = "Defense/Interface/Interface camera/Head up/Bottom Right panel/Siege button",
            pointDirection = TooltipArrowDirection.down
        });

        // Points at the Back to town button, with the mentor on the right.
        AddTooltip(TooltipType.constructor_finish, new TooltipEntry
        {
            postFinishAction = delegate ()
            {
                // The final constructor step.
                DbConversion.Send(DbConversionStep.Step_10_constructor_finish);
            },
            mentor = TooltipMentor.female,
            mentorPosition = TooltipMentorPosition.right,
            textShiftY = -120,
            pointObject = "Defense/Interface/Interface camera/Head up/Bottom Left panel/Back to town button",
            pointDirection = TooltipArrowDirection.down
        });

        // 11
        AddTooltip(TooltipType.spelltowerquest_start, new TooltipEntry
        {
            postFinishAction = delegate ()
            {
                // Sent before nextPart moves to the quest's Show button.
                DbConversion.Send(DbConversionStep.Step_11_spelltowerquest_start);
            },
            nextPart = TooltipType.spelltowerquest_click_show_button,
            mentor = TooltipMentor.female,
            mentorPosition = TooltipMentorPosition.right,
            elementsWhiteList = new String[] { "UI town scene/GUI/GUI camera/HUD panel/HUD top left/Quests/0 Spell Tower Quest" },
            pointObject = "UI town scene/GUI/GUI camera/HUD panel/HUD top left/Quests/0 Spell Tower Quest",
            pointDirection = TooltipArrowDirection.left,
            textShiftY = -120
        });

        // Keeps the quest entry whitelisted while pointing at the Show button inside it.
        AddTooltip(TooltipType.spelltowerquest_click_show_button, new TooltipEntry
        {
            postFinishAction = delegate ()
            {
                // The finish step sent for the Show button.
                DbConversion.Send(DbConversionStep.Step_11_spelltowerquest_click_show_button);
            },
            nextPart = TooltipType.spelltowerquest_click_spelltower,
            elementsWhiteList = new String[] { "UI town scene/GUI/GUI camera/HUD panel/HUD top left/Quests/0 Spell Tower Quest" },
            pointObject = "UI town scene/GUI/GUI camera/HUD panel/HUD top left/Quests/0 Spell Tower Quest/Spell Tower Quest panel/1 Condition message/Show button",
            pointDirection = TooltipArrowDirection.left
        });

        // GetMapName is resolved at static initialization. The quest whitelist stays in place.
        AddTooltip(TooltipType.spelltowerquest_click_spelltower, new TooltipEntry
        {
            postFinishAction = delegate ()
            {
                // The finish step sent for the spell tower click.
                DbConversion.Send(DbConversionStep.Step_11_spelltowerquest_click_spelltower);
            },
            nextPart = TooltipType.spelltowerquest_click_buildingmenu_build,
            elementsWhiteList = new String[] { "UI town scene/GUI/GUI camera/HUD panel/HUD top left/Quests/0 Spell Tower Quest" },
            pointObject = ProjectSettingsDbBuildings.GetMapName(models.content.building.BuildingName.SpellTower),
            pointDirection = TooltipArrowDirection.down
        });

        // Whitelists two paths: the quest entry and grid Entry 1, which holds the Upgrade button
        // the arrow points at.
        AddTooltip(TooltipType.spelltowerquest_click_buildingmenu_build, new TooltipEntry
        {
            postFinishAction = delegate ()
            {
                // The finish step sent for the building menu.
                DbConversion.Send(DbConversionStep.Step_11_spelltowerquest_click_buildingmenu_build);
            },
            nextPart = TooltipType.spelltowerquest_click_buildinginfo_build,
            elementsWhiteList = new String[] { "UI town scene/GUI/GUI camera/HUD panel/HUD top left/Quests/0 Spell Tower Quest", "UI town scene/GUI/GUI camera/HUD panel/HUD bottom central/Grid/Entry 1" },
            pointObject = "UI town scene/GUI/GUI camera/HUD panel/HUD bottom central/Grid/Entry 1/Upgrade button",
            pointDirection = TooltipArrowDirection.down
        });

        // The end of the quest chain, with no nextPart. It keeps both whitelist paths.
        AddTooltip(TooltipType.spelltowerquest_click_buildinginfo_build, new TooltipEntry
        {
            postFinishAction = delegate ()
            {
                DbConversion.Send(DbConversionStep.Step_11_spelltowerquest_click_buildinginfo_build);
                // Called after the step is sent, as the last action of the chain.
                Unzoom.Invoke();
            },
            elementsWhiteList = new String[] { "UI town scene/GUI/GUI camera/HUD panel/HUD top left/Quests/0 Spell Tower Quest", "UI town scene/GUI/GUI camera/HUD panel/HUD bottom central/Grid/Entry 1" },
            pointObject = "UI town scene/GUI/GUI camera/Windows panel/Building info window/Info area/Upgrade/Upgrade button",
            pointDirection = TooltipArrowDirection.down
        });

        // elementsWhiteList is read from DbShowMeHow.townHUD once, while the static constructor
        // runs.
        AddTooltip(TooltipType.town_4_wait_click_garrison_units_done, new TooltipEntry
        {
            mentor = TooltipMentor.female,
            textShiftY = -120,
            elementsWhiteList = DbShowMeHow.townHUD
        });

        #region dialogue_7

        // The first line of dialogue group 7. The male and female mentors alternate sides across
        // the group.
        AddTooltip(TooltipType.end_battle_dialogue_7_1, new TooltipEntry()
        {
            nextPart = TooltipType.end_battle_dialogue_7_2,
            mentor = TooltipMentor.male,
            textShiftY = -70
        });

        // The female mentor on the right, with a larger text shift than the rest of the group.
        AddTooltip(TooltipType.end_battle_dialogue_7_2, new TooltipEntry()
        {
            nextPart = TooltipType.end_battle_dialogue_7_3,
            mentor = TooltipMentor.female,
            mentorPosition = TooltipMentorPosition.right,
            textShiftY = -150
        });

        // The male mentor again, on the default left side.
        AddTooltip(TooltipType.end_battle_dialogue_7_3, new TooltipEntry()
        {
            nextPart = TooltipType.end_battle_dialogue_7_4,
            mentor = TooltipMentor.male,
            textShiftY = -70
        });

        // The female mentor on the right.
        AddTooltip(TooltipType.end_battle_dialogue_7_4, new TooltipEntry()
        {
            nextPart = TooltipType.end_battle_dialogue_7_5,
            mentor = TooltipMentor.female,
            mentorPosition = TooltipMentorPosition.right,
            textShiftY = -70
        });

        // The last line of the group, with no nextPart.
        AddTooltip(TooltipType.end_battle_dialogue_7_5, new TooltipEntry()
        {
            postFinishAction = delegate ()
            {
                // Loads the town scene by the name ProjectSettingsDbScenes returns for Type.Town.
                // Every dialogue group ends with this same call.
                ProjectSettingsSceneLoader.thisStatic.LoadLevel(ProjectSettingsDbScenes.GetName(ProjectSettingsDbScenes.Type.Town));
            },
            mentor = TooltipMentor.male,
            textShiftY = -70
        });

        #endregion

        #region dialogue_12

        // Dialogue group 12 starts with the female mentor on the left.
        AddTooltip(TooltipType.end_battle_dialogue_12_1, new TooltipEntry()
        {
            nextPart = TooltipType.end_battle_dialogue_12_2,
            mentor = TooltipMentor.female,
            textShiftY = -70
        });

        // The male mentor on the right.
        AddTooltip(TooltipType.end_battle_dialogue_12_2, new TooltipEntry()
        {
            nextPart = TooltipType.end_battle_dialogue_12_3,
            mentor = TooltipMentor.male,
            mentorPosition = TooltipMentorPosition.right,
            textShiftY = -70
        });

        // The female mentor on the left.
        AddTooltip(TooltipType.end_battle_dialogue_12_3, new TooltipEntry()
        {
            nextPart = TooltipType.end_battle_dialogue_12_4,
            mentor = TooltipMentor.female,
            textShiftY = -70
        });

        // The last line of this group, with the male mentor on the right.
        AddTooltip(TooltipType.end_battle_dialogue_12_4, new TooltipEntry()
        {
            postFinishAction = delegate ()
            {
                // The same town-scene load as the other groups' last lines.
                ProjectSettingsSceneLoader.thisStatic.LoadLevel(ProjectSettingsDbScenes.GetName(ProjectSettingsDbScenes.Type.Town));
            },
            mentor = TooltipMentor.male,
            mentorPosition = TooltipMentorPosition.right,
            textShiftY = -70
        });
        #endregion

        #region dialogue_17

        // Dialogue group 17 alternates male left and female right.
        AddTooltip(TooltipType.end_battle_dialogue_17_1, new TooltipEntry()
        {
            nextPart = TooltipType.end_battle_dialogue_17_2,
            mentor = TooltipMentor.male,
            textShiftY = -70
        });

        // The female mentor on the right.
        AddTooltip(TooltipType.end_battle_dialogue_17_2, new TooltipEntry()
        {
            nextPart = TooltipType.end_battle_dialogue_17_3,
            mentor = TooltipMentor.female,
            mentorPosition = TooltipMentorPosition.right,
            textShiftY = -70
        });

        // The male mentor on the left.
        AddTooltip(TooltipType.end_battle_dialogue_17_3, new TooltipEntry()
        {
            nextPart = TooltipType.end_battle_dialogue_17_4,
            mentor = TooltipMentor.male,
            textShiftY = -70
        });

        // The female mentor on the right.
        AddTooltip(TooltipType.end_battle_dialogue_17_4, new TooltipEntry()
        {
            nextPart = TooltipType.end_battle_dialogue_17_5,
            mentor = TooltipMentor.female,
            mentorPosition = TooltipMentorPosition.right,
            textShiftY = -70
        });

        // The last line of group 17.
        AddTooltip(TooltipType.end_battle_dialogue_17_5, new TooltipEntry()
        {
            postFinishAction = delegate ()
            {
                // Loads the town scene after the last line finishes.
                ProjectSettingsSceneLoader.thisStatic.LoadLevel(ProjectSettingsDbScenes.GetName(ProjectSettingsDbScenes.Type.Town));
            },
            mentor = TooltipMentor.male,
            textShiftY = -70
        });
        #endregion

        #region dialogue_22

        // Dialogue group 22: one male line, then three female lines on the right.
        AddTooltip(TooltipType.end_battle_dialogue_22_1, new TooltipEntry()
        {
            nextPart = TooltipType.end_battle_dialogue_22_2,
            mentor = TooltipMentor.male,
            textShiftY = -70
        });

        // The first of three consecutive female lines.
        AddTooltip(TooltipType.end_battle_dialogue_22_2, new TooltipEntry()
        {
            nextPart = TooltipType.end_battle_dialogue_22_3,
            mentor = TooltipMentor.female,
            mentorPosition = TooltipMentorPosition.right,
            textShiftY = -70
        });

        // The second female line.
        AddTooltip(TooltipType.end_battle_dialogue_22_3, new TooltipEntry()
        {
            nextPart = TooltipType.end_battle_dialogue_22_4,
            mentor = TooltipMentor.female,
            mentorPosition = TooltipMentorPosition.right,
            textShiftY = -70
        });

        // The third female line.
        AddTooltip(TooltipType.end_battle_dialogue_22_4, new TooltipEntry()
        {
            nextPart = TooltipType.end_battle_dialogue_22_5,
            mentor = TooltipMentor.female,
            mentorPosition = TooltipMentorPosition.right,
            textShiftY = -70
        });

        // The male mentor closes the group.
        AddTooltip(TooltipType.end_battle_dialogue_22_5, new TooltipEntry()
        {
            postFinishAction = delegate ()
            {
                // Loads the town scene.
                ProjectSettingsSceneLoader.thisStatic.LoadLevel(ProjectSettingsDbScenes.GetName(ProjectSettingsDbScenes.Type.Town));
            },
            mentor = TooltipMentor.male,
            textShiftY = -70
        });

        #endregion

        #region dialogue_27
        // Dialogue group 27 has four lines.
        AddTooltip(TooltipType.end_battle_dialogue_27_1, new TooltipEntry()
        {
            nextPart = TooltipType.end_battle_dialogue_27_2,
            mentor = TooltipMentor.male,
            textShiftY = -70
        });

        // The female mentor on the right.
        AddTooltip(TooltipType.end_battle_dialogue_27_2, new TooltipEntry()
        {
            nextPart = TooltipType.end_battle_dialogue_27_3,
            mentor = TooltipMentor.female,
            mentorPosition = TooltipMentorPosition.right,
            textShiftY = -70
        });

        // The male mentor on the left.
        AddTooltip(TooltipType.end_battle_dialogue_27_3, new TooltipEntry()
        {
            nextPart = TooltipType.end_battle_dialogue_27_4,
            mentor = TooltipMentor.male,
            textShiftY = -70
        });

        // The group ends on the female mentor, on the right.
        AddTooltip(TooltipType.end_battle_dialogue_27_4, new TooltipEntry()
        {
            postFinishAction = delegate ()
            {
                // Loads the town scene.
                ProjectSettingsSceneLoader.thisStatic.LoadLevel(ProjectSettingsDbScenes.GetName(ProjectSettingsDbScenes.Type.Town));
            },
            mentor = TooltipMentor.female,
            mentorPosition = TooltipMentorPosition.right,
            textShiftY = -70
        });

        #endregion

        #region dialogue_32
        // Dialogue group 32 is the longest, with eight lines. Its first two lines are both male.
        AddTooltip(TooltipType.end_battle_dialogue_32_1, new TooltipEntry()
        {
            nextPart = TooltipType.end_battle_dialogue_32_2,
            mentor = TooltipMentor.male,
            textShiftY = -70
        });

        // The second consecutive male line.
        AddTooltip(TooltipType.end_battle_dialogue_32_2, new TooltipEntry()
        {
            nextPart = TooltipType.end_battle_dialogue_32_3,
            mentor = TooltipMentor.male,
            textShiftY = -70
        });

        // The female mentor on the right.
        AddTooltip(TooltipType.end_battle_dialogue_32_3, new TooltipEntry()
        {
            nextPart = TooltipType.end_battle_dialogue_32_4,
            mentor = TooltipMentor.female,
            mentorPosition = TooltipMentorPosition.right,
            textShiftY = -70
        });

        // The male mentor on the left.
        AddTooltip(TooltipType.end_battle_dialogue_32_4, new TooltipEntry()
        {
            nextPart = TooltipType.end_battle_dialogue_32_5,
            mentor = TooltipMentor.male,
            textShiftY = -70
        });

        // The female mentor on the right.
        AddTooltip(TooltipType.end_battle_dialogue_32_5, new TooltipEntry()
        {
            nextPart = TooltipType.end_battle_dialogue_32_6,
            mentor = TooltipMentor.female,
            mentorPosition = TooltipMentorPosition.right,
            textShiftY = -70
        });

        // The male mentor on the left.
        AddTooltip(TooltipType.end_battle_dialogue_32_6, new TooltipEntry()
        {
            nextPart = TooltipType.end_battle_dialogue_32_7,
            mentor = TooltipMentor.male,
            textShiftY = -70
        });

        // The female mentor on the right.
        AddTooltip(TooltipType.end_battle_dialogue_32_7, new TooltipEntry()
        {
            nextPart = TooltipType.end_battle_dialogue_32_8,
            mentor = TooltipMentor.female,
            mentorPosition = TooltipMentorPosition.right,
            textShiftY = -70
        });

        // The eighth and last line, with no nextPart.
        AddTooltip(TooltipType.end_battle_dialogue_32_8, new TooltipEntry()
        {
            postFinishAction = delegate ()
            {
                // Loads the town scene.
                ProjectSettingsSceneLoader.thisStatic.LoadLevel(ProjectSettingsDbScenes.GetName(ProjectSettingsDbScenes.Type.Town));
            },
            mentor = TooltipMentor.male,
            textShiftY = -70
        });

        #endregion

        #region dialogue_37

        // Dialogue group 37 alternates across five lines.
        AddTooltip(TooltipType.end_battle_dialogue_37_1, new TooltipEntry()
        {
            nextPart = TooltipType.end_battle_dialogue_37_2,
            mentor = TooltipMentor.male,
            textShiftY = -70
        });

        // The female mentor on the right.
        AddTooltip(TooltipType.end_battle_dialogue_37_2, new TooltipEntry()
        {
            nextPart = TooltipType.end_battle_dialogue_37_3,
            mentor = TooltipMentor.female,
            mentorPosition = TooltipMentorPosition.right,
            textShiftY = -70
        });

        // The male mentor on the left.
        AddTooltip(TooltipType.end_battle_dialogue_37_3, new TooltipEntry()
        {
            nextPart = TooltipType.end_battle_dialogue_37_4,
            mentor = TooltipMentor.male,
            textShiftY = -70
        });

        // The female mentor on the right.
        AddTooltip(TooltipType.end_battle_dialogue_37_4, new TooltipEntry()
        {
            nextPart = TooltipType.end_battle_dialogue_37_5,
            mentor = TooltipMentor.female,
            mentorPosition = TooltipMentorPosition.right,
            textShiftY = -70
        });

        // The last line of group 37.
        AddTooltip(TooltipType.end_battle_dialogue_37_5, new TooltipEntry()
        {
            postFinishAction = delegate ()
            {
                // Loads the town scene.
                ProjectSettingsSceneLoader.thisStatic.LoadLevel(ProjectSettingsDbScenes.GetName(ProjectSettingsDbScenes.Type.Town));
            },
            mentor = TooltipMentor.male,
            textShiftY = -70
        });

        #endregion

        #region dialogue_42

        // Dialogue group 42 is the shortest, with three lines.
        AddTooltip(TooltipType.end_battle_dialogue_42_1, new TooltipEntry()
        {
            nextPart = TooltipType.end_battle_dialogue_42_2,
            mentor = TooltipMentor.male,
            textShiftY = -70
        });

        // The female mentor on the right.
        AddTooltip(TooltipType.end_battle_dialogue_42_2, new TooltipEntry()
        {
            nextPart = TooltipType.end_battle_dialogue_42_3,
            mentor = TooltipMentor.female,
            mentorPosition = TooltipMentorPosition.right,
            textShiftY = -70
        });

        // The male mentor closes the group.
        AddTooltip(TooltipType.end_battle_dialogue_42_3, new TooltipEntry()
        {
            postFinishAction = delegate ()
            {
                // Loads the town scene.
                ProjectSettingsSceneLoader.thisStatic.LoadLevel(ProjectSettingsDbScenes.GetName(ProjectSettingsDbScenes.Type.Town));
            },
            mentor = TooltipMentor.male,
            textShiftY = -70
        });

        #endregion

        #region dialogue_47

        // Dialogue group 47: one male line, then three female lines on the right.
        AddTooltip(TooltipType.end_battle_dialogue_47_1, new TooltipEntry()
        {
            nextPart = TooltipType.end_battle_dialogue_47_2,
            mentor = TooltipMentor.male,
            textShiftY = -70
        });

        // The first of three consecutive female lines.
        AddTooltip(TooltipType.end_battle_dialogue_47_2, new TooltipEntry()
        {
            nextPart = TooltipType.end_battle_dialogue_47_3,
            mentor = TooltipMentor.female,
            mentorPosition = TooltipMentorPosition.right,
            textShiftY = -70
        });

        // The second female line.
        AddTooltip(TooltipType.end_battle_dialogue_47_3, new TooltipEntry()
        {
            nextPart = TooltipType.end_battle_dialogue_47_4,
            mentor = TooltipMentor.female,
            mentorPosition = TooltipMentorPosition.right,
            textShiftY = -70
        });

        // The third female line.
        AddTooltip(TooltipType.end_battle_dialogue_47_4, new TooltipEntry()
        {
            nextPart = TooltipType.end_battle_dialogue_47_5,
            mentor = TooltipMentor.female,
            mentorPosition = TooltipMentorPosition.right,
            textShiftY = -70
        });

        // The last line of the last group in the table.
        AddTooltip(TooltipType.end_battle_dialogue_47_5, new TooltipEntry()
        {
            postFinishAction = delegate ()
            {
                // Loads the town scene, as every dialogue group's last line does.
                ProjectSettingsSceneLoader.thisStatic.LoadLevel(ProjectSettingsDbScenes.GetName(ProjectSettingsDbScenes.Type.Town));
            },
            mentor = TooltipMentor.male,
            textShiftY = -70
        });

        #endregion
    }
}
