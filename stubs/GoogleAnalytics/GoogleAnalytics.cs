// Stand-in for the Google Analytics plugin: logs the start and keeps the tracking id; sends nothing.
using UnityEngine;

public static class GoogleAnalytics
{
    public static string trackingId;
    public static string appVersion;

    public static void Initialize(string trackingId, string appVersion)
    {
        Debug.Log("GoogleAnalytics.Initialize " + trackingId + " " + appVersion);
        GoogleAnalytics.trackingId = trackingId;
        GoogleAnalytics.appVersion = appVersion;
    }
}
