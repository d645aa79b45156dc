/*
 * Runs the startup sequence and the scene loads that follow it, with a progress bar and label.
 * When firstLevel is set, Awake hides the UI camera and mutes audio. Start then plays an intro
 * video and waits for a Google token if no server token is stored. Initialize then takes one of
 * three routes: Google restore or fresh registration, offline tutorial sync, or online
 * authentication followed by sync. Each successful route reaches Launch, which fills unit stats
 * and calls LoadLevel for the first campaign battle or the town. LoadLevel tears down the current
 * scene, and Load starts an async load that Update holds back until both progress values reach 1.
 */
using DevToDev;
using System;
using System.Collections;
using System.Collections.Generic;
using Rendering;
using Rendering.Utilities;
using models.content;
using UnityEngine;
using Rendering.Components;
using models.user;
using models.user.battle;
using models.user.building;
using battle;
using battle.EntityEngine;
using Facebook;


public sealed class ProjectSettingsSceneLoader : MonoBehaviour
{
    private const int pvp_span = 24 * 60 * 60 * 1000;
    /// <summary>
    /// 24*60*60*1000 = 86,400,000, added directly to the stored like time in OnApplicationFocus to
    /// decide whether the like prompt stays hidden.
    /// </summary>
    private const int social_like_span = 24 * 60 * 60 * 1000;

    /// <summary>
    /// Points at the most recently awoken or enabled loader, because both Awake and OnEnable
    /// overwrite it.
    /// </summary>
    public static ProjectSettingsSceneLoader thisStatic;
    public UILabel progressLabel;
    public UISlider progressBar;

    /// <summary>
    /// Update activates the loaded scene only while this is true, so other code can clear it to
    /// hold the finished load back.
    /// </summary>
    [HideInInspector] public bool allowSceneActivation = true;

    /// <summary>
    /// Set on the loader in the startup scene only; it turns on the muted, camera-off Awake and the
    /// whole login flow in Start.
    /// </summary>
    public bool firstLevel = false;

    /// <summary>
    /// Activated in Start after the intro video, with no null check on the array.
    /// </summary>
    public GameObject[] startupToEnable;
    public GameObject[] gameObjectsToEnable;
    public GameObject[] gameObjectsToDisable;

    public GameObject trobber;


    private AsyncOperation asyncLoadingOperation;
    private WindowsPanel windowsPanel;
    private float progressValue;
    /// <summary>
    /// Time-driven fill that makes up three quarters of progressValue while the real load is below
    /// 0.8.
    /// </summary>
    private float fakeLoadingProgress;
    private string key_description;

    /// <summary>
    /// This class never assigns updateContent or waitForResponse; Update only reads them to pick
    /// the label text and the bar formula.
    /// </summary>
    [HideInInspector] public bool updateContent;
    [HideInInspector] public bool waitForResponse;
    [HideInInspector] public float updateContentValue;

    public static UnitTypeHelperVisual unitTypeHelper;

    /// <summary>
    /// Reset in every Awake and set to true only inside the registration success callback.
    /// </summary>
    public static bool registered_now;

    /// <summary>
    /// Cleared in the first-level Awake and set to true once online authentication succeeds.
    /// </summary>
    public static bool authorized;

    /// <summary>
    /// Shows or hides the throbber object; it does nothing if no throbber is assigned.
    /// </summary>
    public void Waiting(bool on = true)
    {
        if (null != trobber)
        {
            trobber.SetActive(on);
        }
    }

    /// <summary>
    /// Tears down the current scene before starting the load: it turns off notifications and pushes
    /// and resets TimeManager. It also switches the listed objects, destroys the windows panel,
    /// town camera root and lightmap root, and stops gesture recognition.
    /// </summary>
    public void LoadLevel(string levelName)
    {
        InsightCenter.Funzay.SetNotificationsAllowed(false);
        InsightCenter.Funzay.SetPushesAllowed(false);
        TimeManager.Reset();

        if (null != gameObjectsToEnable)
        {
            foreach (GameObject go in gameObjectsToEnable)
            {
                if (!go.activeSelf)
                {
                    go.SetActive(true);
                }
            }
        }

        if (null != gameObjectsToDisable)
        {
            foreach (GameObject go in gameObjectsToDisable)
            {
                if (go.activeSelf)
                {
                    go.SetActive(false);
                }
            }
        }

        if (null != windowsPanel)
        {
            Destroy(windowsPanel.gameObject);
        }

        // Deactivating before Destroy hides the object at once, since Unity runs Destroy only at
        // the end of the frame.
        if (null != UITownCamera.thisStatic && null != UITownCamera.thisStatic.scaleRoot)
        {
            if (UITownCamera.thisStatic.scaleRoot.gameObject.activeSelf)
            {
                UITownCamera.thisStatic.scaleRoot.gameObject.SetActive(false);
            }
            Destroy(UITownCamera.thisStatic.scaleRoot.gameObject);
        }

        if (null != ProjectSettingsLibraryLightmaps.thisStatic && null != ProjectSettingsLibraryLightmaps.thisStatic.transform.parent)
        {
            if (ProjectSettingsLibraryLightmaps.thisStatic.transform.parent.gameObject.activeSelf)
            {
                ProjectSettingsLibraryLightmaps.thisStatic.transform.parent.gameObject.SetActive(false);
            }
            Destroy(ProjectSettingsLibraryLightmaps.thisStatic.transform.parent.gameObject);
        }

        if (null != GesturesListeners.thisStatic)
        {
            GesturesListeners.thisStatic.DisableRecognizers();
        }


        if (null != CuteTowers.thisStatic && CuteTowers.thisStatic.battleEngine != null)
        {
            // The entity list is copied first because the engine's own collections are cleared
            // before the loop that destroys each entity's GameObject.
            List<Entity> list = new List<Entity>(CuteTowers.thisStatic.battleEngine.engine.entities);
            // Clearing the systems along with the entities stops the battle engine from touching
            // entities whose objects are about to be destroyed.
            CuteTowers.thisStatic.battleEngine.engine.systems.Clear();
            CuteTowers.thisStatic.battleEngine.engine.entities.Clear();
            foreach (Entity entity in list)
            {
                ComponentUnityGameObject component = entity.GetComponent<ComponentUnityGameObject>();
                if (component == null || null == component.instance)
                    continue;

                if (component.instance.activeSelf)
                {
                    component.instance.SetActive(false);
                }

                Destroy(component.instance);
            }
        }

        // Load runs through CoroutineHandler rather than as a coroutine on this component.
        CoroutineHandler.StartCoroutine_Static(Load(levelName));
    }

    private IEnumerator Load(string levelName)
    {
        // Resources.UnloadUnusedAssets is asynchronous and is not awaited here; the end-of-frame
        // waits below give it frames to run before the new scene starts loading.
        ProjectSettingsLibraryAtlases.UnloadSceneAssets();

        Resources.UnloadUnusedAssets();
        for (int i = 0; i < 5; ++i)
            yield return new WaitForEndOfFrame();

        // Without a pro license the scene loads synchronously: the start and almost-end events go
        // out back to back, and Update never sees an async operation to drive the bar.
        if (!Application.HasProLicense())
        {
            Debug.LogWarning("Has no pro license! Will load without asynch operation");
            AudioSingleton.instance.earsTransform = AudioSingleton.instance.transform;
            DbConversion.Send_SceneLoading_Start();
            DbConversion.Send_SceneLoading_AlmostEnd();
            Application.LoadLevel(levelName);
            yield break;
        }

        // Force clearing
        for (int i = 0; i < 5; ++i)
            yield return new WaitForEndOfFrame();

        AudioSingleton.instance.earsTransform = AudioSingleton.instance.transform;
        DbConversion.Send_SceneLoading_Start();

        // Start an asynchronous operation to load the scene
        asyncLoadingOperation = Application.LoadLevelAsync(levelName);
        // Unity stops an async load at 0.9 progress while activation is off, so the scene is not
        // shown until Update sets this to true.
        asyncLoadingOperation.allowSceneActivation = false;

        // Resumes only when the load completes, which needs Update to allow activation; clearing
        // the field afterwards sends Update back to its other branches.
        yield return asyncLoadingOperation;
        asyncLoadingOperation = null;
    }

    /// <summary>
    /// Registers analytics and initializes the social SDK, then records this as the static instance
    /// and finds the windows panel.
    /// </summary>
    void Awake()
    {
        registered_now = false;
        GoogleAnalytics.Initialize(ProjectSettingsDbAnalytics.googleAnalyticsTrackingId, "release");
        Hashtable ht = new Hashtable();
        ht.Add(GA_ServerFieldTypes.Fields[GA_ServerFieldTypes.FieldType.InstallKeyword], "release");
        GA_Queue.AddItem(ht, GA_Submit.CategoryType.GA_User, false);
        FB.Init(delegate
        {
        });
        thisStatic = this;
        windowsPanel = FindObjectOfType<WindowsPanel>();

        // On the first level the UI camera stays off and every AudioSource under the audio
        // singleton is muted until Start has played the intro video.
        if (firstLevel)
        {
            authorized = false;
            var cam = FindObjectOfType<UICamera>();
            cam.cachedCamera.enabled = false;
            ProjectSettingsUser.musicOff = true;
            var audioSingleton = FindObjectOfType<AudioSingleton>();
            if (null != audioSingleton)
            {
                foreach (AudioSource source in audioSingleton.GetComponentsInChildren<AudioSource>())
                {
                    source.mute = true;
                }
            }
        }
    }

    void OnEnable()
    {
        thisStatic = this;
        windowsPanel = FindObjectOfType<WindowsPanel>();
    }

    /// <summary>
    /// Does nothing unless firstLevel is set; otherwise it re-enables the UI camera after the
    /// video, initializes connection status and then calls Initialize.
    /// </summary>
    IEnumerator Start()
    {
        if (firstLevel)
        {
            ProjectSettingsDbAnalytics.NewEvent_Pretutorial("game_start_screen");
            yield return CoroutineHandler.StartCoroutine_Static(TutorialActions.ShowGiVideo());
            UICamera cam = FindObjectOfType<UICamera>();
            cam.cachedCamera.enabled = true;
            foreach (GameObject go in startupToEnable)
            {
                go.SetActive(true);
            }
            ConnectionStatus.Init();
            // With no stored server token this loops every frame until GoogleToken is non-null; an
            // empty string ends the wait and later leads to plain registration.
            if (String.IsNullOrEmpty(Server.token))
            {
                GoogleGetAuthTokenStatus.Init();
                while (GoogleGetAuthTokenStatus.GoogleToken == null)
                    yield return new WaitForEndOfFrame();
            }
            Initialize();
        }
    }

    void Update()
    {
        // While a load runs, the bar shows the average of updateContentValue and progressValue, so
        // both must reach 1 before the scene is activated.
        if (null != asyncLoadingOperation)
        {

            if (!updateContent)
            {
                // While no content update is flagged, this value climbs by 0.2 per second on its
                // own, reaching 1 from 0 in five seconds.
                updateContentValue = Mathf.Min(1, updateContentValue + RealTime.deltaTime * 0.2f);
            }

            // Because the real progress stops at 0.9 while activation is off, the 0.8 threshold is
            // always reached. Example: fake 0.5 and real 0.4 give (1.5 + 0.4) / 4 = 0.475.
            if (asyncLoadingOperation.progress < 0.8f)
            {
                fakeLoadingProgress = Mathf.Min(1, fakeLoadingProgress + RealTime.deltaTime * 0.2f);
                progressValue = (fakeLoadingProgress * 3f + asyncLoadingOperation.progress) / 4f;
                key_description = "LOADING_DESCRIPTION_SCENE_IN_PROGRESS";
            }
            else
            {
                // Past 0.8, progressValue grows from wherever the blend left it at 0.2 per second
                // until it reaches 1.
                progressValue = Mathf.Min(1, progressValue + RealTime.deltaTime * 0.2f);
                // Activation also sends the almost-end event, and the early return skips the
                // percentage label so the finished text stays on screen.
                if (allowSceneActivation && updateContentValue >= 1 && progressValue >= 1)
                {
                    DbConversion.Send_SceneLoading_AlmostEnd();
                    asyncLoadingOperation.allowSceneActivation = true;
                    progressBar.value = (updateContentValue + progressValue) / 2;
                    progressLabel.text = Localization.Get("LOADING_DESCRIPTION_SCENE_FINISHED");
                    return;
                }
                // Both values must be near 1 for the almost-there text; otherwise the in-progress
                // text stays.
                if (progressValue >= 0.9f && updateContentValue > 0.9f)
                {
                    key_description = "LOADING_DESCRIPTION_SCENE_ALMOST_THERE";
                }
                else
                {
                    key_description = "LOADING_DESCRIPTION_SCENE_IN_PROGRESS";
                }
            }
            // Example: updateContentValue 0.6 and progressValue 0.8 give a bar of 0.7, shown as
            // 70%.
            progressBar.value = (updateContentValue + progressValue) / 2;
            progressLabel.text = String.Format("{0}: {1}%", Localization.Get(key_description), Mathf.FloorToInt(progressBar.value * 100));
        }
        else if (updateContent)
        {
            // A content update with no scene load shows the same average under the update-content
            // label.
            key_description = "LOADING_DESCRIPTION_UPDATE_CONTENT";
            progressBar.value = (updateContentValue + progressValue) / 2;
            progressLabel.text = String.Format("{0}: {1}%", Localization.Get(key_description), Mathf.FloorToInt(progressBar.value * 100));
        }
        else
        {
            // While waiting for the server only the label changes and the bar stays where it was.
            if (waitForResponse)
            {
                progressLabel.text = Localization.Get("WAITING_FOR_SERVER_RESPONSE");
            }
            else
            {
                progressBar.value = (updateContentValue + progressValue) / 2;
                progressLabel.text = Localization.Get("LOADING_DESCRIPTION_STARTING");
            }
        }
    }

    /// <summary>
    /// Builds a new unit type helper, resets the stored last winner team to -1, and picks the login
    /// route from the server token and the offline tutorial flag.
    /// </summary>
    private void Initialize()
    {
        unitTypeHelper = new UnitTypeHelperVisual();
        BattleEngine.FillUnitTypeHelper(unitTypeHelper);


        PlayerPrefs.SetInt("Last winner team", -1);
        PlayerPrefs.Save();

        if (String.IsNullOrEmpty(Server.token))
        {
            RestoreWithGoogleOrRegisterAnew();
        }
        else if (OfflineTutorial.enabled)
        {
            StartOffline();
        }
        else
        {
            StartOnline();
        }
    }

    /// <summary>
    /// With no usable Google token, or when Google authentication fails, the player is registered
    /// as new; success marks the account as restored and goes online.
    /// </summary>
    private void RestoreWithGoogleOrRegisterAnew()
    {
        if (string.IsNullOrEmpty(GoogleGetAuthTokenStatus.GoogleToken))
        {
            RegisterAnewAndStart();
            return;
        }

        if (DbConversion.Decide(DbConversionStep.Step_01_GoogleAuthentication_Start))
        {
            DbConversion.Send(DbConversionStep.Step_01_GoogleAuthentication_Start);
        }
        GoogleAuthCommand googleCommand = new GoogleAuthCommand(GoogleGetAuthTokenStatus.GoogleToken);
        googleCommand.Run(
        null,
        delegate(GoogleAuthResult result) {
            if (DbConversion.Decide(DbConversionStep.Step_01_GoogleAuthentication_Success))
            {
                DbConversion.Send(DbConversionStep.Step_01_GoogleAuthentication_Success);
            }
            TooltipSystem.ResetTooltips();
            TooltipSystem.MarkTutorialTooltipsAsShown();
            // The Restore flag is read and removed in Launch, which then stores the spell tower
            // level and season end time.
            PlayerPrefs.SetInt("Restore", 1);
            PlayerPrefs.Save();
            StartOnline();
        },
        delegate (RestError error) {
            if (DbConversion.Decide(DbConversionStep.Step_01_GoogleAuthentication_Error))
            {
                DbConversion.Send(DbConversionStep.Step_01_GoogleAuthentication_Error);
            }
           RegisterAnewAndStart();
       });
    }

    /// <summary>
    /// Registers, authenticates with the new session token, updates content and then starts in
    /// offline tutorial mode. Registration errors are only logged.
    /// </summary>
    private void RegisterAnewAndStart()
    {
        if (DbConversion.Decide(DbConversionStep.Step_01_Registration_Start))
        {
            DbConversion.Send(DbConversionStep.Step_01_Registration_Start);
        }
        RegisterCommand registerCommand = new RegisterCommand();
        registerCommand.Run(null, delegate (RegisterResult a) {
            ProjectSettingsSceneLoader.registered_now = true;
            if (DbConversion.Decide(DbConversionStep.Step_01_Registration_Success))
            {
                DbConversion.Send(DbConversionStep.Step_01_Registration_Success);
            }

            AuthCommand authCommand = new AuthCommand(Server.userSessionToken);

            authCommand.Run(
                null,
                delegate (AuthResult c) {
                    // StartOffline runs only after the content update finishes, so Launch sees
                    // fresh unit models.
                    Server.UpdateContent(long.MaxValue, StartOffline);
                },
                delegate (RestError authError) {
                    if (DbConversion.Decide(DbConversionStep.Step_01_Authentication_Error))
                    {
                        DbConversion.Send(DbConversionStep.Step_01_Authentication_Error);
                    }
                    // Error code 100 restarts at the Google-or-register step, which can register
                    // again. Any other error is only logged.
                    if (authError.code == 100)
                    {
                        Debug.LogWarning("Invalid token, re-registering");
                        RestoreWithGoogleOrRegisterAnew();
                    }
                    else
                    {
                        Debug.Log("Couldn't authorize: " + authError.message);
                    }
                });
        },
        delegate (RestError error) {
            if (DbConversion.Decide(DbConversionStep.Step_01_Registration_Error))
            {
                DbConversion.Send(DbConversionStep.Step_01_Registration_Error);
            }
            Debug.Log("Couldn't register: " + error.message);
        }
        );
    }

    /// <summary>
    /// Turns on offline tutorial mode and launches once the offline sync succeeds; no error
    /// callback is passed.
    /// </summary>
    private void StartOffline()
    {
        OfflineTutorial.enabled = true;
        OfflineSyncCommand command = new OfflineSyncCommand();
        command.Run(null, delegate (OfflineSyncResult a) {
            Launch();
        }, null);
    }

    /// <summary>
    /// Authenticates the stored session and marks the player as authorized, then compares versions.
    /// A transfer token, if returned, replaces the stored token and authentication runs again;
    /// otherwise Sync follows.
    /// </summary>
    private void StartOnline()
    {
        OfflineTutorial.enabled = false;
        if (DbConversion.Decide(DbConversionStep.Step_01_Authentication_Start))
        {
            DbConversion.Send(DbConversionStep.Step_01_Authentication_Start);
        }

        AuthCommand authCommand = new AuthCommand(Server.userSessionToken);
        authCommand.Run(null, delegate (AuthResult result)
        {
            authorized = true;
            if (DbConversion.Decide(DbConversionStep.Step_01_Authentication_Success))
            {
                DbConversion.Send(DbConversionStep.Step_01_Authentication_Success);
            }

            // Compares the dotted client version part by part with the server's list. Example:
            // client 1.4.2 against server 1,5,0 stops at 4 < 5 and opens the update window. Client
            // 1.6.0 against 1,5,9 breaks at 6 > 5 and continues.
            string[] buildVersion = CurrentBundleVersion.bundleVersion.Split('.');
            var len = Math.Min(buildVersion.Length, result.gameVersion.Length);
            if (buildVersion.Length != result.gameVersion.Length)
            {
                Debug.LogWarning("version length mismatch");
            }
            for (var i = 0; i < len; i++)
            {
                // Convert.ToInt32 throws FormatException if a version part is not numeric.
                var clientValue = Convert.ToInt32(buildVersion[i]);
                if (clientValue > result.gameVersion[i])
                {
                    break;
                }
                if (clientValue < result.gameVersion[i])
                {
                    ConnectionChecker.thisStatic.OpenVersionUpdateWindow();
                    return;
                }
            }

            // The rerun of StartOnline uses the new token; tooltips are reset and Restore is set
            // as on the Google restore route.
            if (result.transferToken != null)
            {
                Server.token = result.transferToken;
                TooltipSystem.ResetTooltips();
                TooltipSystem.MarkTutorialTooltipsAsShown();
                PlayerPrefs.SetInt("Restore", 1);
                PlayerPrefs.Save();
                StartOnline();
            }
            else
            {
                Sync();
            }
        },
        delegate (RestError authError)
        {
            if (DbConversion.Decide(DbConversionStep.Step_01_Authentication_Error))
            {
                DbConversion.Send(DbConversionStep.Step_01_Authentication_Error);
            }
            // Code 100 falls back to Google restore or registration, and 105 opens the
            // active-session window; other errors are only logged.
            if (authError.code == 100)
            {
                Debug.LogWarning("Invalid token, re-registering");
                RestoreWithGoogleOrRegisterAnew();
            }
            else if (authError.code == 105)
            {
                ConnectionChecker.thisStatic.OpenActiveSessionWindow();
            }
            else
            {
                Debug.Log("Couldn't authorize: " + authError.message);
            }
        }
        );
    }

    /// <summary>
    /// Passes the server token to the Android activity through a static Java call and uses it as
    /// the analytics user id. A successful sync leads to Launch, while an error only reports the
    /// failure step.
    /// </summary>
    private void Sync()
    {
        AndroidJavaClass cls = new AndroidJavaClass("com.talritec.dragonwarlordsandroid.DragonTowersActivity");
        cls.CallStatic("setServerToken", Server.token);
        DevToDevSDK.UserUdid = Server.token;

        if (DbConversion.Decide(DbConversionStep.Step_01_Synchronization_Start))
        {
            DbConversion.Send(DbConversionStep.Step_01_Synchronization_Start);
        }

        SyncCommand cmd = new SyncCommand();

        cmd.Run(
        null,
        delegate (SyncResult a) {
            if (DbConversion.Decide(DbConversionStep.Step_01_Synchronization_Success))
            {
                DbConversion.Send(DbConversionStep.Step_01_Synchronization_Success);
            }

            Launch();

        },
        delegate (RestError a) {
            if (DbConversion.Decide(DbConversionStep.Step_01_Synchronization_Error))
            {
                DbConversion.Send(DbConversionStep.Step_01_Synchronization_Error);
            }
        }
        );
    }

    /// <summary>
    /// Copies stats from each UnitModel into the unit helper and hands the helper to CuteTowers,
    /// then clears the stored PvP time.
    /// </summary>
    private void Launch()
    {
        foreach (int id in unitTypeHelper.UnitsIds)
        {
            UnitModel unitModel = UnitModel.GetById(id);

            unitTypeHelper.SetStatsForId(id, unitModel);
        }
        CuteTowers.unitTypeHelper = unitTypeHelper;
        PlayerPrefs.DeleteKey("Pvp time");
        PlayerPrefs.Save();

        FB.AppEvents.LogEvent("fb_mobile_activate_app");

        // Links the Google account in the background when the player is online, has no linked
        // Google id and a token is available; results are ignored.
        if ((!OfflineTutorial.enabled) && String.IsNullOrEmpty(UserModel.Instance.googleUserId) && !String.IsNullOrEmpty(GoogleGetAuthTokenStatus.GoogleToken))
        {
            GoogleLinkCommand command = new GoogleLinkCommand(GoogleGetAuthTokenStatus.GoogleToken);
            command.Run(null, null, null);
        }
        // After a restore the spell tower grade (building type 6) and the season end time are
        // saved locally, so they count as already seen.
        bool restoreAccount = PlayerPrefs.GetInt("Restore", 0) == 1;
        if (restoreAccount)
        {
            PlayerPrefs.DeleteKey("Restore");
            int spellTowerTypeId = 6;
            BuildingSlot spellTower = UserModel.Instance.GetBuildingWithId(spellTowerTypeId);
            PlayerPrefs.SetInt("Spelltower last checked level", spellTower.grade);
            PlayerPrefs.SetString("lastSeasonEndTime", UserModel.Instance.seasonEndTime.ToString());
            PlayerPrefs.Save();
        }


        // A player whose next campaign is 1 goes straight into a fixed first battle in the Elf
        // scene: unit 1 only, nexus health 60 and economics level 1 on both sides. The enemy
        // wallet and reward come from mission 1. Everyone else loads the town.
        if (UserModel.Instance.progress.nextCampaignId == 1)
        {
            int health = 60;
            models.user.MissionInfo missionInfo = UserModel.Instance.GetMissionInfo(1);
            BattleModel battle = new BattleModel()
            {
                playerUnits = new List<UnitSlot>()
                {
                    UserModel.Instance.GetUnitById(1)
                },
                playerNexusHealth = health,
                economicsLevel = 1,
                enemyEconomicsLevel = 1,
                levelId = 1,
                enemyWalletGold = missionInfo.gold,
                enemyWalletWood = missionInfo.wood,
                enemyWalletStone = missionInfo.stone,
                rewardExp = missionInfo.exp
            };
            CuteTowers.SetCampaign(1);
            // Maps unit id 1 to 15, passed to SetBattle along with the battle model.
            Dictionary<int, int> unitsClicks = new Dictionary<int, int>()
            {
                {
                    1,
                    15
                }
            };
            CuteTowers.SetBattle(battle, unitsClicks);
            ProjectSettingsDbAnalytics.NewEvent_Pretutorial("first_loading_screen");
            ProjectSettingsDbAnalytics.NewEvent_FlurryStatistics("App First start");
            LoadLevel(ProjectSettingsDbScenes.GetName(ProjectSettingsDbScenes.Type.Elf));
        }
        else
        {
            ProjectSettingsDbAnalytics.NewEvent_FlurryStatistics("App start");
            LoadLevel(ProjectSettingsDbScenes.GetName(ProjectSettingsDbScenes.Type.Town));
        }
    }

    /// <summary>
    /// On regaining focus, stored times later than Server.Now are treated as invalid and removed.
    /// Int64.Parse throws if a stored value is not numeric.
    /// </summary>
    private void OnApplicationFocus(bool focus)
    {
        if (focus)
        {
            long now = Server.Now;
            string sPvpTime = PlayerPrefs.GetString("Pvp time", "0");
            long lPvpTime = Int64.Parse(sPvpTime);
            if (lPvpTime > now)
            {
                PlayerPrefs.DeleteKey("Pvp time");
                PlayerPrefs.Save();
            }

            // Example: like time 1,000 with now 50,000,000 is below 1,000 + 86,400,000, so the
            // prompt stays hidden. A stored "0" shows it once now passes the span.
            string sFBLikeTime = PlayerPrefs.GetString("Facebook like time", "0");
            long lFBLikeTime = Int64.Parse(sFBLikeTime);
            if (lFBLikeTime > now)
            {
                PlayerPrefs.DeleteKey("Facebook like time");
                PlayerPrefs.Save();
                DbShowMeHow.social_like_show = false;
            }
            else if (lFBLikeTime + social_like_span > now)
            {
                DbShowMeHow.social_like_show = false;
            }
            else
            {
                DbShowMeHow.social_like_show = true;
            }
        }
    }

    /// <summary>
    /// Sends the scene-loading end event, which follows the start and almost-end events sent by
    /// Load and Update.
    /// </summary>
    private void OnLevelWasLoaded()
    {
        DbConversion.Send_SceneLoading_End();
    }
}
