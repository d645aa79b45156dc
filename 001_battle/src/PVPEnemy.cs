/*
 * Runs the battle-scene HUD while the player visits an enemy or picks a PvP opponent. It shows or
 * hides panels according to the CuteTowers mode flags, and it charges gold, topped up with
 * crystals through showMeHow, to fetch another opponent. It also previews a named enemy and starts
 * a PvP or PvE battle. Each button handler first locks the HUD, then chains a camera shift, a
 * fade-out, a tween-out of the info panel, a server command, a rebuild of the battlefield, and
 * tweens back in. The lock is released in SwitchinEnd after the fade-in, or straight away once a
 * battle starts.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using models;
using Rendering;
using DevToDev;
using models.content.building;
using models.user.building;
using models.content.level;
using models.content;
using models.user;
using Random = UnityEngine.Random;

/// <summary>
/// Чужой мир
/// </summary>
public class PVPEnemy : MonoBehaviour
{
    /// <summary>
    /// Assigned in Awake, so other scripts reach this scene's instance only after that has run.
    /// </summary>
    public static PVPEnemy thisStatic;

    /// <summary>
    /// Gold counter on the HUD. In choose mode its maximum is building 1's limit and its value
    /// comes from the wallet; it animates down when the next enemy is paid for.
    /// </summary>
    public ResourceStructure Gold;
    
    public UIBattleMorale uiBattleMorale;
    public UIBattleSpells uiBattleSpells;
    
    public UIBattleEnemyInfo uiBattleEnemyInfo;
    public UIBattleMinimap uiBattleMinimap;
    public UIBattleNextEnemy uiBattleNextEnemy;
    public UIBattleBack2Town uiBattleBack2Town;
    public UIBattleStartTimer uiBattleStartTimer;
    public UIButton leaderboardsButton;
    public GameObject units;

    public ShowMeHow showMeHow;

    public UIBattleFader uiBattleFader;
    public BattlePauseButton battlePauseButton;
    /// <summary>
    /// Shared lock: every public entry point and Back2Town check it, and BlockNextEnemyHUD also
    /// disables the back and next buttons with it.
    /// </summary>
    public bool IsNextEnemyHUDBlocked = false;
    /// <summary>
    /// Set false when a preview or next-enemy request begins, and true on either the reply or the
    /// error.
    /// </summary>
    private static bool OpponentLoaded = false;
    /// <summary>
    /// Unit button remembered by the public StartBattle methods; it is clicked again after the new
    /// battle has been initialised.
    /// </summary>
    private static UIBattleUnit SpawnUnit;

    public bool initiated = false;

    public UISprite enemyNextWaveUnit;
    public UIBattleWinLossRating uiBattleWinLossRating;
    
    /// <summary>
    /// Taken from pvpChangePrice of building 1's current grade, or 0 when that is null; it is not
    /// set in revenge or tutorial mode.
    /// </summary>
    int nextEnemyGoldCost;

    /// <summary>
    /// Recorded when the next enemy is paid for and reported to DevToDev once NextEnemy succeeds.
    /// </summary>
    int spentNextGold, spentNextCrystals;

    public string preview_enemy_name;

    /// <summary>
    /// Sets up the chain fade-out → TweenOutPreviewEnemyCallback → PreviewEnemy, which loads the
    /// opponent named in preview_enemy_name.
    /// </summary>
    public void TryPreviewEnemy()
    {
        if (!IsNextEnemyHUDBlocked)
        {
            BlockNextEnemyHUD(true);

            UIBattleCamera battleCamera = FindObjectOfType<UIBattleCamera>();
            battleCamera.ShiftDown();
            uiBattleFader.FadeOut(TweenOutPreviewEnemyCallback);
        }
    }

    public void TryNextEnemy()
    {
        if (!IsNextEnemyHUDBlocked)
        {
            var gold = UserModel.Instance.wallet.gold;
            if (nextEnemyGoldCost > gold)
            {
                // Example: cost 500 with 320 gold gives needGold 180 and spentNextGold 320, so all
                // the gold is used and the crystal count comes from SetBuyResources.
                var needGold = nextEnemyGoldCost - gold;
                spentNextGold = nextEnemyGoldCost - needGold;
                spentNextCrystals = showMeHow.SetBuyResources(needGold, 0, 0, 0, () =>
                {
                    ConvertWindowCallbackNextEnemy(needGold);
                });

                // Nothing is charged or locked yet; the purchase window's callback continues in
                // ConvertWindowCallbackNextEnemy.
                return;
            }
            
            spentNextGold = nextEnemyGoldCost;
            spentNextCrystals = 0;
            BlockNextEnemyHUD(true);
            // Only the counter is animated here; the server reply or error later resets it from
            // the wallet.
            Gold.AnimateByValue(-spentNextGold, 1.5f);
            UIBattleCamera battleCamera = FindObjectOfType<UIBattleCamera>();
            battleCamera.ShiftDown();
            uiBattleFader.FadeOut(TweenOutNextEnemyCallback);
        }
    }

    /// <summary>
    /// In the PvP tutorial the battle starts locally, with no server request.
    /// </summary>
    public void StartBattlePVP(UIBattleUnit spawnUnit)
    {
        if (!IsNextEnemyHUDBlocked)
        {
            BlockNextEnemyHUD(true);
            SpawnUnit = spawnUnit;

            if (CuteTowers.isTutorialPVP)
            {
                StartBattlePVE();
            }
            else
            {
                StartBattlePVP();
            }
        }
    }

    public void StartBattlePVE(UIBattleUnit spawnUnit)
    {
        if (!IsNextEnemyHUDBlocked)
        {
            BlockNextEnemyHUD(true);
            SpawnUnit = spawnUnit;
            StartBattlePVE();
        }
    }

    /// <summary>
    /// Must run after the CuteTowers mode flags are set, because SwitchHUD and every branch below
    /// read them.
    /// </summary>
    public void Init()
    {
        SwitchHUD();
        HideEnemyNextWaveUnit();
        bool stateVisit = CuteTowers.IsEnemyVisitMode || CuteTowers.IsEnemyChooseMode;

        if (stateVisit)
        {
            uiBattleEnemyInfo.SetEnemyDefense();

            foreach (var EIlayer in uiBattleEnemyInfo.EIlayers)
            {
                // Mirrors each layer's position around (0, 600): a local y of 650 becomes -50 and
                // an x of 40 becomes -40.
                EIlayer.transform.localPosition = new Vector3(0, 600) - EIlayer.transform.localPosition;
            }

            // The same mirroring around (-300, 0) and (300, 0): an x of -100 becomes -200 and an x
            // of 100 becomes 200.
            uiBattleWinLossRating.gameObject.transform.localPosition = new Vector3(-300, 0) - uiBattleWinLossRating.gameObject.transform.localPosition;
            UIBattlePlayer.thisStatic.uiBattleAvailableLoot.gameObject.transform.localPosition = new Vector3(300, 0) - UIBattlePlayer.thisStatic.uiBattleAvailableLoot.gameObject.transform.localPosition;
            if (uiBattleStartTimer.enabled)
            {
                uiBattleStartTimer.Init();
            }
            
        }

        if (CuteTowers.IsEnemyChooseMode)
        {
            uiBattleWinLossRating.Set();

            // Building id 1 supplies both the gold storage limit and, through its grade, the
            // next-enemy price.
            var sourceBuilding = UserModel.Instance.GetBuildingWithId(1);
            var limit = sourceBuilding.GetLimit();
            Gold.MaximumValue = limit;
            ResourceCountUpdate(UserModel.Instance.wallet);

            if (!CuteTowers.isRevenge && !CuteTowers.isTutorialPVP)
            {
                var buildingModel = BuildingModel.GetById(1);

                // Grades are stored from zero while the building grade counts from one, so grade 3
                // reads grades[2].
                Grade grade = buildingModel.grades[sourceBuilding.grade - 1];
                nextEnemyGoldCost = grade.pvpChangePrice ?? 0;
                uiBattleNextEnemy.GetComponentInChildren<UILabel>().text = nextEnemyGoldCost.FormatNumber();
            }
        }

        if (stateVisit)
        {
            // In visit or choose mode the camera starts on the leftmost defense, the fader is
            // shown without its pause component, and the timer's delay event brings the panels in.
            SetCameraOnFirstTower();
            uiBattleFader.gameObject.SetActive(true);
            uiBattleFader.gameObject.GetComponent<PauseOnEnableRestoreOnDisable>().enabled = false;
            UIBattleTimer uiBattleTimer = FindObjectOfType<UIBattleTimer>();
            uiBattleTimer.OnDelay += uiBattleTimer_OnDelay;
        }

        initiated = true;
    }

    public void SetEnemyNextWaveUnit(int unitId)
    {
        // Example: a sprite type of "circle_archer" becomes "archer_red".
        enemyNextWaveUnit.spriteName = ProjectSettingsDbUnits.spritesTypes[unitId].Replace("circle_", string.Empty) + "_red";

        // Fades from alpha 0 to 1 over one second, ignoring time scale, so it also plays while the
        // game is paused.
        TweenAlpha tween = TweenAlpha.Begin(enemyNextWaveUnit.gameObject, 1, 1);
        tween.from = 0;
        tween.ignoreTimeScale = true;
        tween.style = UITweener.Style.Once;
    }

    public void HideEnemyNextWaveUnit()
    {
        // Reverse fade from 1 to 0; the one-shot finish handler does nothing.
        TweenAlpha tween = TweenAlpha.Begin(enemyNextWaveUnit.gameObject, 1, 0);
        tween.from = 1;
        tween.ignoreTimeScale = true;
        tween.style = UITweener.Style.Once;
        EventDelegate.Add(tween.onFinished, () =>
                                            {
                                            }, true);
    }

    /// <summary>
    /// Requests the named opponent's battle. On success it clears the field, switches CuteTowers to
    /// visit mode, loads the battle, re-initialises it and aims the camera at the leftmost newly
    /// created defense. On error it only tweens the panels back in, which still releases the lock.
    /// </summary>
    void PreviewEnemy()
    {
        uiBattleFader.TrobberToggle(true);
        var command = new PreviewCommand(preview_enemy_name);
        command.Run(
            () =>
            {
                OpponentLoaded = false;
                return true;
            },
            (result) =>
            {
                uiBattleFader.TrobberToggle(false);

                CuteTowers.thisStatic.ClearBattleField();

                int[] preview_enemies_ids = new int[result.battle.enemyUnits.Count];

                for (int i = 0; i < result.battle.enemyUnits.Count; i++)
                {
                    var unit = new UnitGrade();

                    var is_tower = UnitModel.idToType[result.battle.enemyUnits[i].id] == UnitType.Tower;
                    unit.id = result.battle.enemyUnits[i].id;
                    unit.healthGrade = result.battle.enemyUnits[i].healthGrade;
                    unit.attackGrade = result.battle.enemyUnits[i].attackGrade;
                    if (!is_tower)
                        unit.speedGrade = result.battle.enemyUnits[i].speedGrade;

                    preview_enemies_ids[i] = result.battle.enemyUnits[i].id;
                }
                OpponentLoaded = true;

                // Snapshot of top-level non-banner effects taken before Init; ToList fixes the
                // set, so the later query can tell which objects Init created.
                IEnumerable<UnitSettingsEffects> defenseObjectsOld = (
                    from x in FindObjectsOfType<UnitSettingsEffects>()
                    where x.gameObject.transform.parent == null && !x.name.Contains("Banner")
                    select x
                    ).ToList();

                // Stores the current server time under "Pvp time".
                var pvpEnemyPrefsString = (Server.Now).ToString();
                PlayerPrefs.SetString("Pvp time", pvpEnemyPrefsString);
                PlayerPrefs.Save();

                List<int> ids = new List<int>(UserModel.Instance.GetHiredUnits());
                CuteTowers.SetVisit();
                // Each hired unit id is mapped to a count of 0.
                CuteTowers.SetBattle(result.battle, ids.ToDictionary(x => x, x => 0));
                CuteTowers.thisStatic.Init();

                uiBattleEnemyInfo.SetEnemyDefense();

                uiBattleStartTimer.Init();

                // A lazy query that is evaluated only at FirstOrDefault and in the loop, after
                // Init has spawned the new defenses.
                IEnumerable<UnitSettingsEffects> defenseObjectsNew = (
                    from x in FindObjectsOfType<UnitSettingsEffects>()
                    where x.gameObject.transform.parent == null && !x.name.Contains("Banner") && !defenseObjectsOld.Contains(x)
                    select x
                    );

                // Fallback x for when no new defense exists; otherwise the loop keeps the smallest
                // x, so 50, 38 and 61 give 38.
                float x_position = 42.65936f;
                if (defenseObjectsNew.FirstOrDefault() != null)
                {
                    x_position = defenseObjectsNew.FirstOrDefault().gameObject.transform.position.x;
                    foreach (var effect in defenseObjectsNew)
                    {
                        x_position = effect.gameObject.transform.position.x < x_position ? effect.gameObject.transform.position.x : x_position;
                    }
                }

                UIBattleCamera battleCamera = FindObjectOfType<UIBattleCamera>();
                battleCamera.target_position.x = x_position;
                battleCamera.ClampTarget();
                // Clamping before SetToDesired keeps the leftmost defense's x within the camera's
                // allowed range.
                battleCamera.SetToDesired();

                // TweenIn → ShiftUp → FadeIn → SwitchinEnd is the path that releases the HUD lock.
                uiBattleEnemyInfo.TweenIn(ShiftUp); 
            },
            (RestError err) =>
            {
                uiBattleFader.TrobberToggle(false);
                OpponentLoaded = true;
                uiBattleEnemyInfo.TweenIn(ShiftUp);
            }
            );
    }

    void NextEnemy()
    {
        uiBattleFader.TrobberToggle(true);
        // Resets the battle tick counter before the new opponent is loaded.
        CuteTowers.thisStatic.ticks = 0;

        var command = new NextEnemyCommand();
        command.Run(
            () =>
            {
                OpponentLoaded = false;

                return true;
            },
            (result) =>
            {
                uiBattleFader.TrobberToggle(false);

                CuteTowers.thisStatic.ClearBattleField();

                int[] preview_enemies_ids = new int[result.battle.enemyUnits.Count];

                for (int i = 0; i < result.battle.enemyUnits.Count; i++)
                {
                    var unit = new UnitGrade();

                    var is_tower = UnitModel.idToType[result.battle.enemyUnits[i].id] == UnitType.Tower;
                    unit.id = result.battle.enemyUnits[i].id;
                    unit.healthGrade = result.battle.enemyUnits[i].healthGrade;
                    unit.attackGrade = result.battle.enemyUnits[i].attackGrade;
                    if (!is_tower)
                        unit.speedGrade = result.battle.enemyUnits[i].speedGrade;

                    preview_enemies_ids[i] = result.battle.enemyUnits[i].id;
                }

                // Refreshing from the wallet after the reply makes the counter match the
                // server-side charge.
                ResourceCountUpdate(UserModel.Instance.wallet);
                OpponentLoaded = true;

                IEnumerable<UnitSettingsEffects> defenseObjectsOld = (
                    from x in FindObjectsOfType<UnitSettingsEffects>()
                    where x.gameObject.transform.parent == null && !x.name.Contains("Banner")
                    select x
                    ).ToList();

                var pvpEnemyPrefsString = (Server.Now).ToString();
                PlayerPrefs.SetString("Pvp time", pvpEnemyPrefsString);
                PlayerPrefs.Save();

                List<int> ids = new List<int>(UserModel.Instance.GetHiredUnits());
                CuteTowers.SetPvP(false);
                CuteTowers.SetBattle(result.battle, ids.ToDictionary(x => x, x => 0));
                CuteTowers.thisStatic.Init();

                uiBattleEnemyInfo.SetEnemyDefense();
                uiBattleWinLossRating.Set();

                uiBattleStartTimer.Init();

                // Analytics are skipped for testers. Zero amounts are left out: 320 gold and 0
                // crystals reports only "gold".
                if (UserModel.Instance == null || !UserModel.Instance.tester)
                {
                    Dictionary<string, int> spentItems = new Dictionary<string, int>();
                    if (spentNextGold > 0)
                    {
                        spentItems.Add("gold", spentNextGold);
                    }
                    if (spentNextCrystals > 0)
                    {
                        spentItems.Add("crystals", spentNextCrystals);
                    }

                    DevToDevSDK.InAppPurchase("newEnemy", "pvp", 1, spentItems);
                }

                IEnumerable<UnitSettingsEffects> defenseObjectsNew = (
                    from x in FindObjectsOfType<UnitSettingsEffects>()
                    where x.gameObject.transform.parent == null && !x.name.Contains("Banner") && !defenseObjectsOld.Contains(x)
                    select x
                    );

                float x_position = 42.65936f;
                if (defenseObjectsNew.FirstOrDefault() != null)
                {
                    x_position = defenseObjectsNew.FirstOrDefault().gameObject.transform.position.x;
                    foreach (var effect in defenseObjectsNew)
                    {
                        x_position = effect.gameObject.transform.position.x < x_position ? effect.gameObject.transform.position.x : x_position;
                    }
                }

                UIBattleCamera battleCamera = FindObjectOfType<UIBattleCamera>();
                battleCamera.target_position.x = x_position;
                battleCamera.ClampTarget();
                battleCamera.SetToDesired();

                uiBattleEnemyInfo.TweenIn(ShiftUp);
                uiBattleWinLossRating.TweenIn();
                UIBattlePlayer.thisStatic.uiBattleAvailableLoot.TweenIn();
            },
            (RestError err) =>
            {
                uiBattleFader.TrobberToggle(false);
                OpponentLoaded = true;
                // On failure the gold animation is finished and the counter shows the wallet value
                // again.
                Gold.FinishAnimation();
                ResourceCountUpdate(UserModel.Instance.wallet);
                uiBattleEnemyInfo.TweenIn(ShiftUp);

                uiBattleWinLossRating.TweenIn();
                UIBattlePlayer.thisStatic.uiBattleAvailableLoot.TweenIn();
            }
            );
    }

    /// <summary>
    /// Sends the player's unit ids. On success it leaves choose mode and calls SwitchHUD before
    /// Init, so the fight HUD is active when the battle initialises; the lock is released directly,
    /// with no fade.
    /// </summary>
    void StartBattlePVP()
    {
        var command = new PvpStartCommand(CuteTowers.playerUnits.Keys.ToList());
        command.Run(
            () =>
            {
                return true;
            },
            (result) =>
            {
                CuteTowers.thisStatic.ClearBattleField();

                var pvpEnemyPrefsString = (Server.Now).ToString();
                PlayerPrefs.SetString("Pvp time", pvpEnemyPrefsString);
                PlayerPrefs.Save();

                List<int> ids = new List<int>(UserModel.Instance.GetHiredUnits());
                CuteTowers.SetPvP(false);
                CuteTowers.SetBattle(result.battle, ids.ToDictionary(x => x, x => 0));
                CuteTowers.IsEnemyChooseMode = false;
                SwitchHUD();
                CuteTowers.thisStatic.Init();

                uiBattleStartTimer.Init();
                // Replays the unit click remembered in SpawnUnit, so that unit is selected in the
                // new battle.
                if (SpawnUnit != null)
                {
                    SpawnUnit.OnClick();
                }

                BlockNextEnemyHUD(false);
            },
            (RestError err) =>
            {
                BlockNextEnemyHUD(false);
            }
            );
    }

    /// <summary>
    /// Local start that needs no server: it reuses the battle already loaded in CuteTowers and
    /// otherwise follows the same steps as the PvP success path.
    /// </summary>
    void StartBattlePVE()
    {
        CuteTowers.thisStatic.ClearBattleField();

        CuteTowers.IsEnemyChooseMode = false;
        SwitchHUD();
        CuteTowers.thisStatic.Init();

        uiBattleStartTimer.Init();
        if (SpawnUnit != null)
        {
            SpawnUnit.OnClick();
        }

        BlockNextEnemyHUD(false);
    }

    /// <summary>
    /// Runs after the fade-out; NextEnemy starts only once the info panel has finished tweening
    /// out.
    /// </summary>
    void TweenOutNextEnemyCallback()
    {
        uiBattleEnemyInfo.TweenOut(NextEnemy);
        uiBattleWinLossRating.TweenOut();
        UIBattlePlayer.thisStatic.uiBattleAvailableLoot.TweenOut();
    }

    void TweenOutPreviewEnemyCallback()
    {
        uiBattleEnemyInfo.TweenOut(PreviewEnemy);
    }

    /// <summary>
    /// Fade-in and camera shift start together; the HUD lock is released when the fade-in
    /// completes.
    /// </summary>
    void ShiftUp()
    {
        uiBattleFader.FadeIn(SwitchinEnd);

        UIBattleCamera battleCamera = FindObjectOfType<UIBattleCamera>();
        battleCamera.ShiftUp();
    }

    void SwitchinEnd()
    {
        BlockNextEnemyHUD(false);
    }

    /// <summary>
    /// Brings the info, rating and loot panels in when the battle timer raises OnDelay; this
    /// handler is subscribed in Init.
    /// </summary>
    void uiBattleTimer_OnDelay()
    {
        uiBattleEnemyInfo.TweenIn(ShiftUp);
        uiBattleWinLossRating.TweenIn();
        UIBattlePlayer.thisStatic.uiBattleAvailableLoot.TweenIn();
    }

    void SetCameraOnFirstTower()
    {
        // Unlike the post-load queries, this counts every top-level non-banner defense, not only
        // newly created ones.
        IEnumerable<UnitSettingsEffects> defenseObjectsNew = (
                    from x in FindObjectsOfType<UnitSettingsEffects>()
                    where x.gameObject.transform.parent == null && !x.name.Contains("Banner")
                    select x
                    );

        float x_position = 42.65936f;
        if (defenseObjectsNew.FirstOrDefault() != null)
        {
            x_position = defenseObjectsNew.FirstOrDefault().gameObject.transform.position.x;
            foreach (var effect in defenseObjectsNew)
            {
                x_position = effect.gameObject.transform.position.x < x_position ? effect.gameObject.transform.position.x : x_position;
            }
        }

        UIBattleCamera battleCamera = FindObjectOfType<UIBattleCamera>();
        battleCamera.target_position.x = x_position;
        battleCamera.ClampTarget();
        battleCamera.SetToDesired();
        // Second pass: keeps the chosen x and moves the camera down to its bottom position.
        battleCamera.target_position.y = battleCamera.bottomPosition.y;
        battleCamera.ClampTarget();
        battleCamera.SetToDesired();
    }

    private void ResourceCountUpdate(WalletModel wallet)
    {
        Gold.CurrentValue = wallet.gold;
    }

    void ConvertWindowCallbackNextEnemy(int needGold)
    {
        // A non-negative result means the player has enough crystals to cover needGold.
        int remained = ProjectSettingsDbResources.GetRemainedCrystalsAfterExchange(needGold, 0, 0, 0);
        if (remained >= 0)
        {
            // With enough crystals, this follows the same charge-and-switch steps as the direct
            // gold path.
            spentNextGold = nextEnemyGoldCost;
            spentNextCrystals = 0;
            BlockNextEnemyHUD(true);
            Gold.AnimateByValue(-spentNextGold, 1.5f);
            UIBattleCamera battleCamera = FindObjectOfType<UIBattleCamera>();
            battleCamera.ShiftDown();
            uiBattleFader.FadeOut(TweenOutNextEnemyCallback);
        }
        else
        {
            // Shows the crystal shortfall: a result of -40 asks for 40 crystals.
            showMeHow.SetBuyCrystals(-remained);
        }
    }

    void Awake()
    {
        thisStatic = this;
        EventDelegate.Add(uiBattleBack2Town.GetComponent<UIButton>().onClick, Back2Town);
        EventDelegate.Add(uiBattleNextEnemy.GetComponent<UIButton>().onClick, TryNextEnemy);
    }

    void OnEnable()
    {
        // Set replaces every handler on the button, and OnDisable removes this one again.
        EventDelegate.Set(leaderboardsButton.onClick, OnLeaderboardsButtonClick);
    }

    void OnDisable()
    {
        EventDelegate.Remove(leaderboardsButton.onClick, OnLeaderboardsButtonClick);
    }

    void Back2Town()
    {
        if (!IsNextEnemyHUDBlocked)
        {
            BlockNextEnemyHUD(true);
            // The lock is not released here, so the HUD stays disabled while the town scene loads.
            ProjectSettingsSceneLoader.thisStatic.LoadLevel(ProjectSettingsDbScenes.GetName(ProjectSettingsDbScenes.Type.Town));
        }
    }

    void BlockNextEnemyHUD(bool isBlocked)
    {
        IsNextEnemyHUDBlocked = isBlocked;
        uiBattleBack2Town.GetComponent<UIButton>().isEnabled = !isBlocked;
        uiBattleNextEnemy.GetComponent<UIButton>().isEnabled = !isBlocked;
    }

    void SwitchHUD()
    {
        // Visit or choose mode hides the fight widgets and shows enemy info. Visit mode also shows
        // the leaderboards and hides the unit bar and timer label. The next-enemy button needs
        // choose mode outside revenge and the tutorial.
        bool stateVisit = CuteTowers.IsEnemyVisitMode || CuteTowers.IsEnemyChooseMode;
        uiBattleMorale.gameObject.SetActive(!stateVisit);
        uiBattleSpells.gameObject.SetActive(!stateVisit);
        uiBattleMinimap.gameObject.transform.parent.gameObject.SetActive(!stateVisit);
        battlePauseButton.SetEnabled(!stateVisit);
        enemyNextWaveUnit.gameObject.SetActive(!stateVisit);

        uiBattleEnemyInfo.gameObject.SetActive(stateVisit);
        uiBattleBack2Town.gameObject.SetActive(stateVisit && !CuteTowers.isTutorialPVP);
        leaderboardsButton.gameObject.SetActive(CuteTowers.IsEnemyVisitMode);
        units.SetActive(!CuteTowers.IsEnemyVisitMode);
        uiBattleStartTimer.timeLabel.cachedGameObject.SetActive(!CuteTowers.IsEnemyVisitMode);
        uiBattleNextEnemy.gameObject.SetActive(CuteTowers.IsEnemyChooseMode && !(CuteTowers.isRevenge || CuteTowers.isTutorialPVP));
        uiBattleWinLossRating.gameObject.SetActive(CuteTowers.IsEnemyChooseMode);
    }

    void OnLeaderboardsButtonClick()
    {
        UIBattlePlayer.thisStatic.topPlayers.Show();
    }
}
