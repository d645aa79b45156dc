/*
 * Wraps Facebook SDK calls that link the player's Facebook account to the game account and publish
 * Open Graph stories. Link initializes the SDK, logs in if needed and then runs LinkAccount, which
 * sends the access token to the server, refreshes the crystal display and, on a first link,
 * reports analytics and shows the social reward hint. When the server answers with error code 156,
 * the player chooses between forcing the link and Restore, which signs in with the Facebook
 * account and restarts from the startup scene.
 */
using DevToDev;
using System;
using System.Collections.Generic;
using models.user;
using UnityEngine;

/// <summary>
/// Обертка для инициализации и работы с Facebook SDK.
/// </summary>
public class FacebookUtil : MonoBehaviour {

    /// <summary>
    /// Тип действия.
    /// https://developers.facebook.com/docs/opengraph/using-actions/
    /// </summary>
    public class ActionType
    {
        public const string Unlock = "unlock";
        public const string Complete = "complete";
        public const string PVP = "pvp";
        public const string Reach = "reach";
        public const string Train = "train";
    }

    /// <summary>
    /// Тип обьекта.
    /// https://developers.facebook.com/docs/opengraph/using-objects/
    /// </summary>
    public class ObjectType
    {
        public const string Achievement = "achievement";
        public const string Mission = "mission";
        public const string EnemyPlayer = "pvpenemy";
        public const string Level = "level";
        public const string Unit = "unit";
    }

    /// <summary>
    /// Тип истории.
    /// </summary>
    public class StoryType
    {
        /// <summary>
        /// Action and object type of a story; the static instances below are ready-made pairs for
        /// OpenGraph.
        /// </summary>
        public string actionType;
        public string objectType;

        public StoryType(string actionType, string objectType)
        {
            this.actionType = actionType;
            this.objectType = objectType;
        }
        
        public static StoryType UnlockAchievement = new StoryType(ActionType.Unlock, ObjectType.Achievement);
        public static StoryType CompleteMission = new StoryType(ActionType.Complete, ObjectType.Mission);
        public static StoryType VictoryPVP = new StoryType(ActionType.PVP, ObjectType.EnemyPlayer);
        public static StoryType ReachLevel = new StoryType(ActionType.Reach, ObjectType.Level);
        public static StoryType TrainUnit = new StoryType(ActionType.Train, ObjectType.Unit);
    }

    /// <summary>
    /// Привязывает аккаунт и получает награду, если еще не получал.
    /// </summary>
    /// <param name="callback"></param>
    public static void Link(Action callback)
    {
        FB.Init(() =>
        {
            Action linkAction = () =>
            {
                LinkAccount(callback, false);
            };
            
            if (FB.IsLoggedIn)
            {
                linkAction();
            }
            else
            {
                // The login result is not inspected; LinkAccount runs after the login call returns
                // either way.
                FB.Login("email,publish_actions", result => linkAction());
            }
        });
    }

    public static void OpenGraph(StoryType type, string title, System.Action callback)
    {
        // The story object is a share page URL on the host from FB_SHARE_HOST, or on a fixed
        // fallback host when that variable is unset, with the object type and title as query
        // parameters; it is posted under the object type's name and the callback runs on any
        // result.
        var url = "http://" + (Environment.GetEnvironmentVariable("FB_SHARE_HOST") ?? "127.0.0.1:8080") + "/share/fb?type=" + type.objectType + "&title=" + title;
        var path = "/me/cutetowers:" + type.actionType;
        FB.API(path, Facebook.HttpMethod.POST, result =>
        {
            if (callback != null)
                callback();
        }, new Dictionary<string, string>
        {
            { type.objectType, url }
        });
    }

    /// <summary>
    /// Привязывает FB аккаунт и получает награду, если это еще не делали.
    /// </summary>
    /// <param name="callback"> Действие, которое будет вызвано после завершения запроса </param>
    public static void LinkAccount(Action callback, bool force)
    {
        // Read before the request, so the reward branch below depends on the metric as it was
        // before linking; for example, a value of 0 counts as a first link.
        bool fbLink = UserModel.Instance.metrics[24].value < 1;

        // An auth request is started in this case; the link command below is sent without waiting
        // for its result.
        if (OfflineTutorial.enabled && string.IsNullOrEmpty(Server.sessionToken))
        {
			var authCommand = new AuthCommand(Server.userSessionToken);
            authCommand.Run(null, result => {
			},error=>{});

		}

        var fbLinkCommand = new FacebookLinkCommand(FB.AccessToken, force);
        fbLinkCommand.Run(
            () => UserModel.Instance.fbUserId == null || UserModel.Instance.fbUserId != Convert.ToInt64(FB.UserId),
            result => {
                /// Обновление кристальной валюты.
                var wallet = UserModel.Instance.wallet;
                /// Завершение анимации награды за привазку аккаунта.
                PlayerTownStructure.thisStatic.crystals.FinishAnimation();
                PlayerTownStructure.thisStatic.ResourceCountUpdate(wallet);
				Debug.Log(UserModel.Instance.fbUserId);
                if (callback != null)
                {
                    callback();
					// Cleared after the call so this closure invokes it only once.
					callback	= null;
                }
                if (fbLink)
                {
					// 2014-11-16 14:17 Нельзя присылать данные, если тестировщик меняет аккаунты.
					if( null == UserModel.Instance || !UserModel.Instance.tester)
					{
						ProjectSettingsDbAnalytics.NewEvent_FlurryStatistics ("FB Connect");
	                    DevToDevSDK.SocialNetworkConnect(DevToDevSocialNetwork.Facebook);
					}
                    // The social reward hint coroutine starts on a first link whether or not
                    // analytics were sent.
                    CoroutineHandler.StartCoroutine_Static( DbShowMeHow.GotCrystalsForSocials( DbShowMeHow.SocialType.FB));
                }
            },
            /// В случае ошибки
            error =>
            {
                // Code 156 stores both choices on AccountRestoreUtil before showing the restore
                // window: Restore, or a repeat of this link with force set to true.
                if (error.code == 156)
                {
					AccountRestoreUtil.restoreAction	= Restore;
					AccountRestoreUtil.forceLinkAction	= () => LinkAccount( callback, true);
                    PlayerTownStructure.thisStatic.progressRestoreWindow.Show();
                }
                else
                {
                    Debug.Log(JsonFx.Json.JsonWriter.Serialize(error));
                    error.Show();
                }
        }
            );
    }

    /// <summary>
    /// Вызывается, когда пользователь решает сбросить прогресс и привязать аккаунт.
    /// </summary>
    private static void Restore()
    {
        var fbAuthCommand = new FacebookAuthCommand(FB.AccessToken);
        fbAuthCommand.Run(
            null,
            result => {
				Debug.Log("logged into fb account " + FB.UserId);

                TooltipSystem.ResetTooltips();
                TooltipSystem.MarkTutorialTooltipsAsShown();
                // выводим экран успешной синхронизации
                PlayerPrefs.SetInt("Restore", 1);
                PlayerPrefs.Save();
                
                // Clears the user model and time state, moves the audio ears back to the audio
                // singleton's own transform and loads the startup scene, so the game starts over
                // with the restored account.
                UserModel.Reset();
				TimeManager.Reset();

                AudioSingleton.instance.earsTransform = AudioSingleton.instance.transform;
                Application.LoadLevel(ProjectSettingsDbScenes.GetName(ProjectSettingsDbScenes.Type.Startup));
            },
            null
        );
    }
}
