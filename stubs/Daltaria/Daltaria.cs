// Stand-in for the InsightCenter SDK's Daltaria entry: logs each call and keeps the settings it is given.
using UnityEngine;

namespace InsightCenter
{
    public static class Daltaria
    {
        public static bool notificationsAllowed = true;
        public static bool pushesAllowed = true;

        public static void SetNotificationsAllowed(bool allowed)
        {
            Debug.Log("Daltaria.SetNotificationsAllowed " + allowed);
            notificationsAllowed = allowed;
        }

        public static void SetPushesAllowed(bool allowed)
        {
            Debug.Log("Daltaria.SetPushesAllowed " + allowed);
            pushesAllowed = allowed;
        }
    }
}
