// Stand-in for the AppsFlyer tracking SDK: logs each event; sends nothing.
using UnityEngine;

public static class AppsFlyer
{
    public static void trackEvent(string eventName, string eventValue)
    {
        Debug.Log("AppsFlyer.trackEvent " + eventName + " " + eventValue);
    }
}
