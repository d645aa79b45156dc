// Stand-in for the Google Play Games plugin's PlayGamesPlatform: logs each call; the player is not signed in (sign-in fails, reports are refused) unless a test sets signedIn.
using System;
using UnityEngine;

namespace GooglePlayGames
{
    public class PlayGamesPlatform
    {
        public static bool DebugLogEnabled = false;
        public static bool signedIn = false;

        static PlayGamesPlatform mInstance;

        public static PlayGamesPlatform Instance
        {
            get
            {
                if (mInstance == null) mInstance = new PlayGamesPlatform();
                return mInstance;
            }
        }

        public void Authenticate(Action<bool> callback, bool silent)
        {
            Debug.Log("PlayGamesPlatform.Authenticate" + (silent ? " (silent)" : ""));
            if (callback != null) callback(signedIn);
        }

        public bool IsAuthenticated() { return signedIn; }

        // The signed-in player's id token; none without sign-in.
        public string GetIdToken() { return null; }

        public void ReportScore(long score, string board, Action<bool> callback)
        {
            Debug.Log("PlayGamesPlatform.ReportScore " + score + " " + board);
            if (callback != null) callback(signedIn);
        }

        public void ReportProgress(string achievementID, double progress, Action<bool> callback)
        {
            Debug.Log("PlayGamesPlatform.ReportProgress " + achievementID + " " + progress);
            if (callback != null) callback(signedIn);
        }
    }
}
