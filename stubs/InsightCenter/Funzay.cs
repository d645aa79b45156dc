// Stand-in for the InsightCenter (Funzay) support/offer SDK: logs each call and keeps the settings and observers it is given; it has no overlay to show.
using System.Collections.Generic;
using UnityEngine;

namespace InsightCenter
{
    public static class Funzay
    {
        public static readonly List<IFzObserver> observers = new List<IFzObserver>();
        public static bool notificationsAllowed = true;
        public static bool pushesAllowed = true;
        public static int playerLevel;

        public static void AddObserver(IFzObserver observer)
        {
            Debug.Log("Funzay.AddObserver");
            if (observer != null && !observers.Contains(observer)) observers.Add(observer);
        }

        public static void SetNotificationsAllowed(bool allowed)
        {
            Debug.Log("Funzay.SetNotificationsAllowed " + allowed);
            notificationsAllowed = allowed;
        }

        public static void SetPushesAllowed(bool allowed)
        {
            Debug.Log("Funzay.SetPushesAllowed " + allowed);
            pushesAllowed = allowed;
        }

        public static void SetPlayerLevel(int level)
        {
            Debug.Log("Funzay.SetPlayerLevel " + level);
            playerLevel = level;
        }

        public static void ShowFunzay() { ShowFunzay(null); }

        public static void ShowFunzay(string page)
        {
            Debug.Log("Funzay.ShowFunzay " + page);
        }
    }
}
