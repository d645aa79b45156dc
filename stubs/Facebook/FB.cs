// Stand-in for the Facebook SDK's FB: logs each call; nobody is signed in (IsLoggedIn false, Login reports no login, graph calls fail) unless a test sets IsLoggedIn.
using System;
using System.Collections.Generic;
using UnityEngine;

public static class FB
{
    public static bool IsLoggedIn = false;

    public static string AccessToken = null;
    public static string UserId = null;

    public static void Init(Action onInitComplete)
    {
        Debug.Log("FB.Init");
        if (onInitComplete != null) onInitComplete();
    }

    // The login dialog cannot be shown here: the callback hears that nobody logged in.
    public static void Login(string scope, Action<FBResult> callback)
    {
        Debug.Log("FB.Login " + scope);
        if (callback != null) callback(new FBResult(null, IsLoggedIn ? null : "not logged in"));
    }

    // There is no Graph API to reach: every request fails.
    public static void API(string query, Facebook.HttpMethod method, Action<FBResult> callback, Dictionary<string, string> formData = null)
    {
        Debug.Log("FB.API " + method + " " + query);
        if (callback != null) callback(new FBResult(null, IsLoggedIn ? "Graph API not reachable" : "not logged in"));
    }

    public static class AppEventName
    {
        public const string AchievedLevel = "fb_mobile_level_achieved";
    }

    public static class AppEventParameterName
    {
        public const string Level = "fb_level";
    }

    public static class AppEvents
    {
        public static void LogEvent(string logEvent, float? valueToSum = null, Dictionary<string, object> parameters = null)
        {
            Debug.Log("FB.AppEvents.LogEvent " + logEvent + (valueToSum.HasValue ? " " + valueToSum.Value : "") + (parameters != null ? " (" + parameters.Count + " parameters)" : ""));
        }
    }
}

// Stand-in for the Facebook SDK's FBResult: the reply text, or the error.
public class FBResult
{
    public FBResult(string text, string error)
    {
        Text = text;
        Error = error;
    }

    public string Text { get; private set; }
    public string Error { get; private set; }
}
