/*
 * Wraps HTTP calls to a game server behind typed callbacks and defines the reply shapes they
 * decode into. RestClient.Get and Post put baseUrl in front of the path, hand the request to
 * Connect.Request, and route both outcomes through ParseResult or ParseError. Those two either
 * deserialize a ResultBase subtype for the success callback or build a RestError for the error
 * callback. The status code picks the branch: 2xx decodes the expected type, while 400 and 418
 * carry server-defined errors. Any other status, and any transport failure, gets code -1 and is
 * also reported to analytics and to the static sendLogcat method of an Android Java class.
 */
using JsonFx.Json;
using System;
using System.Net;
using System.Net.Security;
using System.Collections.Generic;
using models.user;
using models.user.spell;
using models.content.building;
using models.user.queue;
using models.user.building;
using UnityEngine;
using models.content.town;
using models.user.battle;



/**
 * Обработчик ошибки от сервера с полем message, например:
 * {"code":1, "message":"В браузере запрещено писать в localStorage()"}
 */
public class RestError {
	public int code;
	public string message;
	public RestError(){
	}
	public RestError(int code){
		this.code = code;
	}

	/// <summary>
	/// Takes the text from ServerError by code rather than using message. Code -1, which
	/// ParseResult and ParseError give to unexpected statuses and transport failures, shows
	/// nothing.
	/// </summary>
	public void Show() {
		if (code == -1){
			return;
		}
		PopupAlertSystem.thisStatic.ShowAlert(ServerError.GetErrorMessage(code));
	}
}

public class RestClient {
	public delegate void SuccessCallback<T>(T result) where T : ResultBase;
	public delegate void ErrorCallback(RestError error);

	/// <summary>
	/// Joined to each path by plain concatenation, with no separator added.
	/// </summary>
	public string baseUrl;

	/// <summary>
	/// Besides storing the URL, turns cheats off and installs Connect.Validator as the process-wide
	/// ServicePointManager certificate check. That check then applies to every HTTPS request made
	/// through that stack, not only this client's.
	/// </summary>
	public RestClient(string baseUrl) {
		this.baseUrl = baseUrl;
		ProjectSettingsUser.cheats = false;

		ServicePointManager.ServerCertificateValidationCallback = new RemoteCertificateValidationCallback(Connect.Validator);
	}

	/// <summary>
	/// Sends no body and no headers. The two adapters turn Connect's raw status/text and
	/// error-string callbacks into the typed callbacks.
	/// </summary>
	public void Get<T>(string path, SuccessCallback<T> successCallback, ErrorCallback errorCallback) where T : ResultBase
	{
		Connect.SuccessCallback success = delegate(int statusCode, string responseString) {
			ParseResult(statusCode, responseString, successCallback, errorCallback);
		};

		Connect.ErrorCallback error = (error_message) => {
			ParseError(error_message, errorCallback);
		};

		Connect.Request(this.baseUrl + path, null, null, success, error);
	}

	public void Post<T>(string path, object postBody, SuccessCallback<T> successCallback, ErrorCallback errorCallback) where T : ResultBase
	{
		// Serializes with JsonFx, logs the JSON, and encodes it as ASCII. Content-Length is the
		// byte count of that encoded array, so it matches what is sent.
		string postBodyJson = JsonWriter.Serialize(postBody);
		UnityEngine.Debug.Log(postBodyJson);
		var requestBody = System.Text.Encoding.ASCII.GetBytes(postBodyJson);
		var requestHeaders = new Dictionary<string, string> {
			{ "Content-Type", "application/json" },
			{ "Content-Length", requestBody.Length.ToString() }
		};

		Connect.SuccessCallback success = delegate(int statusCode, string responseString) {
			ParseResult(statusCode, responseString, successCallback, errorCallback);
		};

		Connect.ErrorCallback error = (error_message) => {
			ParseError(error_message, errorCallback);
		};

		Connect.Request(this.baseUrl + path, requestBody, requestHeaders, success, error);
	}

	/// <summary>
	/// Called with the raw status and body, and exactly one of the two callbacks fires. The
	/// exception is when 2xx decoding fails: the exception is logged and rethrown, and neither
	/// callback runs.
	/// </summary>
	private static void ParseResult<T>(int statusCode, string responseString, SuccessCallback<T> successCallback, ErrorCallback errorCallback) where T : ResultBase {
		UnityEngine.Debug.Log("Got response");
		UnityEngine.Debug.Log(responseString);

		if (statusCode >= 200 && statusCode < 300) {
			T result;
			try {
				result = JsonReader.Deserialize<T>(responseString);
			} catch (Exception exc) {
				UnityEngine.Debug.LogError(exc.Message);
				throw;
			}
			successCallback(result);
			
		} else if (statusCode == 400) {
			// A 400 body is decoded as a RestError, and its message is then overwritten by the
			// client-side text for its code, so any server wording is dropped.
			RestError error = JsonReader.Deserialize<RestError>(responseString);
			error.message = ServerError.GetErrorMessage(error.code);
			errorCallback(error);
		} else if (statusCode == 418) {
			// A 418 body is decoded as a JSON string, whose text becomes the message as-is under
			// code 418.
			string message = JsonReader.Deserialize<string>(responseString);
			RestError error = new RestError() { code = 418, message = message };
			errorCallback(error);
		} else {
			// Any other status, e.g. 500 with body oops, yields code -1 and message "500 oops".
			// The analytics event and sendLogcat call are queued through NetworkSupport.Run before
			// the callback is invoked.
			RestError error = new RestError() { code = -1, message = statusCode + " " + responseString };
			NetworkSupport.Run(() => {
				ProjectSettingsDbAnalytics.NewEvent_Error(error.message);
				AndroidJavaClass ajc = new AndroidJavaClass("com.talritec.dragonwarlordsandroid.DragonTowersActivity");
				ajc.CallStatic("sendLogcat");
			});
			errorCallback(error);
		}
	}
	
	private static void ParseError(string error_message, ErrorCallback errorCallback) {
		// On a transport-level failure the callback gets code -1 first, and only then is the same
		// analytics and sendLogcat reporting queued.
		errorCallback(new RestError() { code = -1, message = error_message });
		NetworkSupport.Run(() => {
			ProjectSettingsDbAnalytics.NewEvent_Error(error_message);
			AndroidJavaClass ajc = new AndroidJavaClass("com.talritec.dragonwarlordsandroid.DragonTowersActivity");
			ajc.CallStatic("sendLogcat");
		});
	}
}

public class AttackLogResult : GameResultBase {
	public System.Collections.Generic.List<DefenseLogModel> attackLog;
}

public class AttackResult : GameResultBase {
	public BattleModel battle;
	public bool isActive;
	public long? defenseDate;
}

public class AuthResult : ResultBase
{
	public string gameServer;
	public string sessionToken;
	public string transferToken;
	public int[] gameVersion;
}

public class BattleActionsResult : GameResultBase
{
	public bool status;
	public List<EntityCount> unitCounts;
}

public class BattleRevengeResult : GameResultBase {
	public BattleModel battle;
	public bool isActive;
	public long? defenseDate;
}

public class BattleVerifyResult : GameResultBase {
	public int rating;
	public int gotRating;
	public int starsCount;
	public int damagePercent;
	public long tookTime;
	public List<SpellSlotModel> spells;
	public ProgressModel progress;
	public WalletModel wallet;
	public List<EntityCount> unitCounts;
	public MissionInfo missionInfo;
	public long dailyPve;
	/// <summary>
	/// Starts with five zero entries, the same length UserModel gives its own dailyPvp.
	/// </summary>
	public long[] dailyPvp = new long[5];
}

public class BattleWatchResult : GameResultBase {
	public BattleModel battleModel;
}

public class ContentEncryptedResult : GameResultBase {
	public string content;
}

public class ContentResult : GameResultBase
{
	public System.Collections.Generic.List<models.content.UnitModel> units;
	public System.Collections.Generic.List<models.content.SpellModel> spells;
	public System.Collections.Generic.List<models.content.building.BuildingModel> buildings;
	public System.Collections.Generic.List<models.content.level.LevelModel> levels;
	public System.Collections.Generic.List<models.user.ExperienceModel> experience;
	public System.Collections.Generic.List<models.content.AchievementModel> achievements;
	public models.content.town.TownModel town;
	public models.content.EconomicsModel economics;
	public models.content.WavesModel waves;
	public long donateDate;
	public bool fbLikeShow;
	public long replayVersion;
}

public class DefenseLogResult : GameResultBase {
	public long defenseLogCheckTime;
	public System.Collections.Generic.List<DefenseLogModel> defenseLog;
	public WalletModel wallet;
	public int rating;
}

public class FacebookAuthResult : ResultBase {
	public string token;
}

public class FacebookLikeResult : GameResultBase {
	public int crystal;
}

public class FacebookLinkResult : GameResultBase {
	public long userId;
	public string accessToken;
	public int crystal;
}

public class FirstEnemyResult : GameResultBase {
	public BattleModel battle;
}

public class GameFinishResult : GameResultBase {
	public ProgressModel progress;
	public WalletModel wallet;
	public List<BuildingSlot> buildings;
}

/// <summary>
/// Base of the replies that carry game state. The two metric lists start empty, not null, when an
/// instance is constructed.
/// </summary>
public class GameResultBase : ResultBase {
	public long contentVersion;
	public long time;
	public List<SimpleMetric> updatedSimpleMetrics = new List<SimpleMetric>();
	public List<ArrayMetric> updatedArrayMetrics = new List<ArrayMetric>();
}

public class GoogleAuthResult : ResultBase {
	public string token;
}

public class GoogleLinkResult : GameResultBase {
	public string userId;
}

public class LeagueResult : GameResultBase {
	public List<TopPlayersModel> topPlayers;
	public List<TopPlayersModel> bottomPlayers;
}

public class NameResult : GameResultBase {
	public string name;
	public long seasonEndTime;
}

public class NextEnemyResult : GameResultBase {
	public WalletModel wallet;
	public BattleModel battle;
}

public class PreviewResult : GameResultBase {
	public BattleModel battle;
	public bool isActive;
	public long? defenseDate;
}

public class PveStartResult : GameResultBase {
	public long walletHash;
	public WalletModel wallet;
	public BattleModel battle;
	public List<EntityProduction> unitQueue;
	public List<EntityCount> unitCounts;
}

public class PvpStartResult : GameResultBase {
	public WalletModel wallet;
	public BattleModel battle;
	public long defenseDate;
}

public class RegisterResult : ResultBase {
	public string token;
	public List<BuildingSlot> buildings;
	public WalletModel wallet;
	public int[][] seasonRewards;
}

public class SeasonEndResult : GameResultBase {
	public int position;
	public int crystal;
	public int league;
	public int? prevLeague;
	public int crystalTotal;
	public long seasonEndTime;
	public int rating;
	public int[][] seasonRewards;

}

public class TopResult : GameResultBase
{
	public System.Collections.Generic.List<TopPlayersModel> players;
}

public class TutorialBattleEndResult : GameResultBase {
	public ProgressModel progress;
	public WalletModel wallet;
	public int rating;
	public List<EntityCount> unitCounts;
}

public class TwitterAuthResult : ResultBase {
	public string token;
}
